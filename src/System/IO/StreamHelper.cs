/*
 * Stream extension methods for copying, hashing, UTF-8 detection and chunked socket-style reads
 * and writes. The public copy overloads check their arguments, then either run a plain synchronous
 * read/write loop or build and return a task object that does the copy: AsyncCopyStreamTask for
 * stream targets, or AsyncCopyStreamToStorage over a FileStorage for a file path. The hash methods
 * run SHA1 or MD5 over the stream, and their string overloads turn the hash bytes into hex text.
 * FixSizeRead and FixSizeWrite split a transfer into pieces of at most 64 KB, and FixSizeWrite
 * also rejects requests larger than 256 MB.
 */
using System;
using ZALRELIN.Common;

namespace System.IO
{
    /// <summary>
    /// Stream类型的扩展方法类
    /// </summary>
    public static class StreamHelper
    {

        #region 复制流

        /// <summary>
        /// 流复制使用的默认流大小缓存.
        /// </summary>
        public const int DefaultBufferSize = 81920;

        /// <summary>
        /// Socket发送时的流大小缓存,依次为64KB,由于效率 64KB 最好
        /// </summary>
        public const int SOCKET_SEND_RECV_SIZE = 65536;

        /// <summary>
        /// Socket发送时的最大流大小缓存,依次为256MB
        /// </summary>
        public const int SOCKET_SEND_RECV_MAX_SIZE = 268435456;



        /// <summary>
        /// 复制流到指定流（使用默认流大小缓存）
        /// </summary>
        /// <param name="This">被复制的流.</param>
        /// <param name="destination">指定流.</param>
        public static void CopyTo(this Stream This, Stream destination)
        {
            // Delegates with DefaultBufferSize (81920 bytes).
            CopyTo(This, destination, StreamHelper.DefaultBufferSize);
        }

        /// <summary>
        /// 复制流到指定的文件流（使用默认流大小缓存）
        /// </summary>
        /// <param name="This">被复制的流.</param>
        /// <param name="destinationPath">指定文件路径.</param>
        /// <param name="bufferSize">流大小缓存（由于效率 64KB 最好）.</param>
        public static void CopyTo(this Stream This, string destinationPath, int bufferSize)
        {
            // File.Create creates the file or truncates an existing one, and the using block
            // closes it even if the copy throws.
            using (Stream destination = File.Create(destinationPath))
            {
                CopyTo(This, destination);
            }
        }

        /// <summary>
        /// 复制流到指定流
        /// </summary>
        /// <param name="This">被复制的流.</param>
        /// <param name="destination">指定流.</param>
        /// <param name="bufferSize">流大小缓存（由于效率 64KB 最好）.</param>
        public static void CopyTo(this Stream This, Stream destination, int bufferSize)
        {
            // Checks run before any byte is read, so a bad argument leaves both streams untouched.
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", "bufferSize必须为正数,不能为负数或零");

            if (destination == null)
                throw new ArgumentNullException("destination");

            // A stream that can neither read nor write is taken to be closed, so the closed case
            // is reported before the unsupported-direction cases below.
            if (!This.CanRead && !This.CanWrite)
                throw new ObjectDisposedException("This", "This已关闭");
            if (!destination.CanRead && !destination.CanWrite)
                throw new ObjectDisposedException("destination", "destination已关闭");
            if (!This.CanRead)
                throw new NotSupportedException("不支持此This流操作");
            if (!destination.CanWrite)
                throw new NotSupportedException("不支持此destination流操作");


            // By this point the source is readable and the destination writable.
            CopyToInternal(This, destination, bufferSize);
        }

        /// <summary>
        /// 同步复制流
        /// </summary>
        /// <param name="source">源流</param>
        /// <param name="destination">目标流</param>
        /// <param name="bufferSize">流大小</param>
        private static void CopyToInternal(Stream source, Stream destination, int bufferSize)
        {
            int read;
            // One buffer of the requested size is reused for every chunk.
            byte[] buffer = new byte[bufferSize];
            // Read returns 0 only at end of stream, which ends the loop. Example: a 100000-byte
            // source with an 81920 buffer reads 81920, then 18080, then 0.
            while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                // Only the bytes just read are written, so the shorter last chunk does not repeat
                // stale buffer contents.
                destination.Write(buffer, 0, read);
            }
        }

        #endregion


        #region 异步复制流

        /// <summary>
        /// 异步复制流到指定流
        /// </summary>
        /// <param name="This">源流.</param>
        /// <param name="destination">目标流.</param>
        /// <returns>AsyncTask.</returns>
        public static ZALRELIN.Device.AsyncTask CopyToAsync(this Stream This, Stream destination)
        {
            // Uses DefaultBufferSize with no completion callback or user state.
            return CopyToAsync(This, destination, DefaultBufferSize);
        }

        /// <summary>
        /// 异步复制流到指定路径参考
        /// </summary>
        /// <param name="This">源流.</param>
        /// <param name="destinationPath">指定文件路径.</param>
        /// <param name="bufferSize">流大小缓存（由于效率 64KB 最好）.</param>
        public static ZALRELIN.Device.AsyncTask CopyToAsync(this Stream This, string destinationPath, int bufferSize)
        {
            return CopyToAsync(This, destinationPath, bufferSize, null, null);
        }

        /// <summary>
        /// 异步复制流到指定路径参考
        /// </summary>
        /// <param name="This">被复制的流.</param>
        /// <param name="destinationPath">指定文件路径.</param>
        /// <param name="bufferSize">流大小缓存（由于效率 64KB 最好）.</param>
        /// <param name="complted">使用AsyncTask时建议填写</param>
        /// <param name="userState">异步任务时的用户数据，用于侦听取消任务</param>
        public static ZALRELIN.Device.AsyncTask CopyToAsync(this Stream This, string destinationPath, int bufferSize, ZALRELIN.Device.SyncCompletedHandler complted, object userState)
        {
            // The path overload checks only the source stream and the path string here; the file
            // itself is not opened in this method.
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", "bufferSize必须为正数,不能为负数或零");

            if (destinationPath == null)
                throw new ArgumentNullException("destinationPath");

            // A source that can neither read nor write counts as closed; a source that is only
            // writable fails the next check instead.
            if (!This.CanRead)
            {
                if (!This.CanWrite)
                    throw new ObjectDisposedException("This", "This已关闭");
            }
            if (!This.CanRead)
                throw new NotSupportedException("不支持此This流操作");


            // The file target is wrapped in a FileStorage, and the returned object is typed only
            // as AsyncTask.
            AsyncCopyStreamToStorage task = new AsyncCopyStreamToStorage(This, new ZALRELIN.Device.FileStorage(destinationPath), bufferSize, complted, userState);


            return task;
        }


        /// <summary>
        /// 异步复制流到指定流
        /// </summary>
        /// <param name="This">源流.</param>
        /// <param name="destination">目标流.</param>
        /// <param name="complted">使用AsyncTask时建议填写</param>
        /// <param name="userState">异步任务时的用户数据，用于侦听取消任务</param>
        /// <returns>ZALRELIN.Device.AsyncTask.</returns>
        public static ZALRELIN.Device.AsyncTask CopyToAsync(this Stream This, Stream destination, ZALRELIN.Device.SyncCompletedHandler complted, object userState)
        {
            // Fills in DefaultBufferSize and passes the callback and user state through.
            return CopyToAsync(This, destination, DefaultBufferSize, complted, userState);
        }

        /// <summary>
        /// 异步复制流到指定流
        /// </summary>
        /// <param name="This">源流.</param>
        /// <param name="destination">目标流.</param>
        /// <param name="bufferSize">流大小缓存（由于效率 64KB 最好）.</param>
        public static ZALRELIN.Device.AsyncTask CopyToAsync(this Stream This, Stream destination, int bufferSize)
        {
            // No callback or user state is passed.
            return CopyToAsync(This, destination, bufferSize, null, null);
        }

        /// <summary>
        /// 异步复制流到指定流
        /// </summary>
        /// <param name="This">源流.</param>
        /// <param name="destination">目标流.</param>
        /// <param name="bufferSize">流大小缓存（由于效率 64KB 最好）.</param>
        /// <param name="complted">使用AsyncTask时建议填写</param>
        /// <param name="userState">异步任务时的用户数据，用于侦听取消任务</param>
        /// <returns>ZALRELIN.Device.AsyncTask.</returns>
        public static ZALRELIN.Device.AsyncTask CopyToAsync(this Stream This, Stream destination, int bufferSize, ZALRELIN.Device.SyncCompletedHandler complted, object userState)
        {
            // Same checks in the same order as the synchronous CopyTo, so both paths reject the
            // same inputs with the same exceptions.
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", "bufferSize必须为正数,不能为负数或零");

            if (destination == null)
                throw new ArgumentNullException("destination");

            if (!This.CanRead && !This.CanWrite)
                throw new ObjectDisposedException("This", "This已关闭");
            if (!destination.CanRead && !destination.CanWrite)
                throw new ObjectDisposedException("destination", "destination已关闭");
            if (!This.CanRead)
                throw new NotSupportedException("不支持此This流操作");
            if (!destination.CanWrite)
                throw new NotSupportedException("不支持此destination流操作");


            // The returned task keeps the bufferSize as given; AsyncCopyStreamTask clamps it only
            // when it runs.
            return new AsyncCopyStreamTask(This, destination, bufferSize, complted, userState);
        }


        #endregion

        /// <summary>
        /// 是否UTF8编码
        /// </summary>
        /// <param name="inputStream">输入流.</param>
        /// <returns></returns>
        public static bool IsUTF8Encoding(this Stream inputStream)
        {
            /*
                0000 0000-0000 007F | 0xxxxxxx
                0000 0080-0000 07FF | 110xxxxx 10xxxxxx
                0000 0800-0000 FFFF | 1110xxxx 10xxxxxx 10xxxxxx
                0001 0000-0010 FFFF | 11110xxx 10xxxxxx 10xxxxxx 10xxxxxx 
                0200 0000-7FFF FFFF | 111110xx 10xxxxxx 10xxxxxx 10xxxxxx 10xxxxxx
             */

            bool containsNonUtf8 = false;

            // The caller's position is saved so the finally block can restore it after a full
            // scan, an early return or an exception; the stream has to support seeking.
            long pos = inputStream.Position;
            try
            {
                // The scan always starts at the first byte, whatever the current position is.
                inputStream.Position = 0;

                int charByteCounter = 0; // 计算当前正分析的字符应还有的字节数

                // The stream is read one byte per pass, and the loop runs Length times.
                byte[] buf = new byte[1];
                for (int i = 0; i < inputStream.Length; i++)
                {
                    inputStream.Read(buf, 0, 1);
                    byte curbyte = buf[0];
                    // Any byte with the high bit set marks non-ASCII content; without one the
                    // method returns false even for valid text.
                    if ((curbyte & 0x80) == 0x80)
                    {
                        containsNonUtf8 = true;
                    }

                    // charByteCounter is the number of continuation bytes still expected for the
                    // current character; zero means the next byte must start a new one.
                    if (charByteCounter == 0) // 判断当前是否为新的字符的第一个字节
                    {
                        if ((curbyte & 0x80) == 0)
                        {
                            // 单字节字符 0xxxxxxx
                            continue;
                        }
                        else if (((curbyte >= 0xC0) & (curbyte <= 0xDF)))
                        {
                            // 1100 0000-1101 1111 110xxxxx 10xxxxxx
                            charByteCounter = 1; // 计算当前正分析的字符应还有的字节数

                            // In 0xC0-0xDF bit 5 is always 0, so after the two-bit shift the top
                            // bit is clear, the loop does not run and the counter stays 1.
                            // Example: 0xC3 = 11000011 becomes 00001100.
                            curbyte <<= 2; // 去掉前2个1
                            while ((curbyte & 0x80) == 0x80)
                            {
                                curbyte <<= 1;
                                charByteCounter++; // 计算在UTF8编码中，国际通用字符占用的字节数.
                            }
                        }
                        else if (((curbyte >= 0xE0) & (curbyte <= 0xEF)))
                        {
                            // 1110 0000-1110 1111 1110xxxx 10xxxxxx 10xxxxxx
                            charByteCounter = 2;
                        }
                        else if (((curbyte >= 0xF0) & (curbyte <= 0xF7)))
                        {
                            // 1111 0000-1111 0111 11110xxx 10xxxxxx 10xxxxxx 10xxxxxx
                            charByteCounter = 3;
                        }
                        else
                        {
                            // Lead bytes 0x80-0xBF (a stray continuation byte) and 0xF8-0xFF reach
                            // this branch; these reject the whole stream.
                            return false;
                        }
                    }
                    else
                    {
                        // 判断当前字节是否为10xxxxxx
                        if ((curbyte >= 0x80) & (curbyte <= 0xBF))
                        {
                            // Each 10xxxxxx byte uses up one expected continuation.
                            charByteCounter--;
                        }
                        else
                        {
                            // Any other byte where a continuation is expected breaks the sequence,
                            // so the stream is rejected at once.
                            return false;
                        }
                    }
                }
                // Example: a stream ending in a lone 0xE4 leaves the counter at 2 and is rejected.
                if (charByteCounter != 0)
                    return false;
            }
            finally
            {
                // Restores the saved position on every exit path.
                inputStream.Position = pos;
            }


            // Example: "A" (0x41) returns false; "é" as 0xC3 0xA9 returns true.
            return containsNonUtf8;
        }

        /// <summary>
        /// 返回bool值：b是否在blow和bup之间，包括blow和bup。
        /// </summary>
        /// <param name="b">用于比较的数字。</param>
        /// <param name="blow">起始范围。</param>
        /// <param name="bup">结束范围。</param>
        /// <returns></returns>
        private static bool shuffixValue(byte b, byte blow, byte bup)
        {
            // Both bounds are inclusive; for example, 0x80 and 0xBF both lie in the range
            // 0x80..0xBF.
            return b >= blow && b <= bup;
        }



        /// <summary>
        /// 返回文件流的 SHA1 哈希值（使用SHA1算法产生160 位的哈希值）
        /// </summary>
        /// <param name="This">文件流.</param>
        /// <returns>System.Byte[].</returns>
        public static byte[] ComputeSHA1(this Stream This)
        {
            // The hash object is disposed when the block exits.
            using (System.Security.Cryptography.SHA1Managed hashGenerator = new System.Security.Cryptography.SHA1Managed())
            {
                // ComputeHash reads from the current position to the end of the stream, so the
                // position is left at the end and a hash of the whole stream needs the position at
                // 0 beforehand.
                return hashGenerator.ComputeHash(This);
            }
        }

        /// <summary>
        /// 返回文件流的 SHA1 哈希值（使用SHA1算法产生160 位的哈希值）
        /// </summary>
        /// <param name="This">文件流.</param>
        /// <param name="upperCase">是否返回大写</param>
        /// <returns>System.String.</returns>
        public static string ComputeSHA1(this Stream This, bool upperCase)
        {
            // Produces the 20-byte SHA1 hash, which is then turned into hex text with the chosen
            // letter case.
            byte[] hashBytes = ComputeSHA1(This);

            return ByteArrayHelper.ToHexString(hashBytes, upperCase);
        }

        /// <summary>
        /// 返回文件流的 MD5 哈希值（使用MD5算法产生128 位的哈希值）
        /// </summary>
        /// <param name="This">文件流.</param>
        /// <returns>System.Byte[].</returns>
        public static byte[] ComputeMD5(this Stream This)
        {
            // MD5.Create returns the platform's default MD5 implementation, which is disposed
            // after use.
            using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                // Reads from the current position to the end of the stream and yields 16 bytes.
                return md5.ComputeHash(This);
            }
        }

        /// <summary>
        /// 返回文件流的 MD5 哈希值（使用MD5算法产生128 位的哈希值）
        /// </summary>
        /// <param name="This">文件流.</param>
        /// <param name="upperCase">是否返回大写</param>
        /// <returns>System.String.</returns>
        public static string ComputeMD5(this Stream This, bool upperCase)
        {
            // Produces the 16-byte MD5 hash, which is then turned into hex text with the chosen
            // letter case.
            byte[] hashBytes = ComputeMD5(This);

            return ByteArrayHelper.ToHexString(hashBytes, upperCase);
        }


        #region 大数据圈


        /// <summary>
        /// 定长读取流数据，防止socket无法收取接受的缓冲区超过64KB限制，可能导致丢包现象
        /// </summary>
        /// <param name="This"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns>返回len,异常返回-1</returns>
        public static int FixSizeRead(this Stream This, byte[] buffer, int offset, int count)
        {
            // 一次接受的数据量
            int per_recv_size = count;//初始为总大小，发送消息时可以很快拿到

            // Requests up to 64 KB go out in a single Read request; larger ones are split.
            // Example: count 150000 reads in pieces of 65536, 65536 and 18928.
            if (count > StreamHelper.SOCKET_SEND_RECV_SIZE)
            {
                per_recv_size = StreamHelper.SOCKET_SEND_RECV_SIZE;//64KB
            }

            //已读字节数
            int recvLen = 0;
            if (This != null)
            {
                // Each Read asks for the smaller of the piece size and the bytes still missing, so
                // nothing is written into the buffer past offset + count.
                int readed = 0;//本次读取字节数
                //循环读取
                while ((readed = This.Read(buffer, offset + recvLen, Math.Min(per_recv_size, count - recvLen))) > 0)
                {

                    // The loop also stops when Read returns 0, so at end of stream the result can
                    // be less than count.
                    recvLen += readed;
                    if (recvLen >= count)
                        break;
                }
            }
            else
            {
                // A null stream yields -1, and no read is tried.
                recvLen = -1;
            }

            // Returns the number of bytes actually read, from 0 to count.
            return recvLen;
        }


        /// <summary>
        /// 定长写入流数据，防止socket无法从发送缓存区发送接受的缓冲区超过64KB限制，可能导致丢包现象
        /// </summary>
        /// <param name="This"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns>返回len,异常返回-1</returns>
        public static int FixSizeWrite(this Stream This, byte[] buffer, int offset, int count)
        {
            //有限制，实验证明64KB发送效率很快，但是不能超过一定范围，否者发送失败
            //暂时定义为256mb
            if (count > StreamHelper.SOCKET_SEND_RECV_MAX_SIZE)
            {
                // Requests over 268435456 bytes are rejected before anything is written.
                return -1;
            }

            // 一次发送的数据量
            int per_recv_size = count;//初始为总大小，发送消息时可以很快拿到

            // Example: count 70000 is written as 65536 and then 4464.
            if (count > StreamHelper.SOCKET_SEND_RECV_SIZE)
            {
                per_recv_size = StreamHelper.SOCKET_SEND_RECV_SIZE;//64KB
            }

            //已写字节数
            int recvLen = 0;
            if (This != null)
            {
                //循环写入

                int readed = 0;//本次写入字节数
                // The piece size is the smaller of 64 KB and the bytes still to write; a count of
                // 0 skips the loop and returns 0.
                while ((readed = Math.Min(per_recv_size, count - recvLen)) > 0)
                {
                    // Each piece is written from offset + recvLen, so the pieces are written in
                    // order.
                    This.Write(buffer, offset + recvLen, readed);

                    recvLen += readed;
                    if (recvLen >= count)
                        break;
                }
            }

            // When the stream is not null and count is at most 256 MB, this equals count, because
            // Write either takes the whole piece or throws.
            return recvLen;
        }


        #endregion


    }
}
