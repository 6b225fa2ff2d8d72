/*
 * Provides a Stream over a port-forwarded session to a connected Android device, for reading and
 * writing device files, MMS parts and media thumbnails. Each static opener builds a stream, which
 * claims a primary or secondary forward session from the forwarder. The opener then sends an IQ
 * request through the forwarder's Protocol with OnResponse as the handler, waits for the reply,
 * and either returns the stream or disposes it and throws. OnResponse records the file length and
 * connects the session, or zeroes mode on failure, which turns off CanRead, CanWrite and CanSeek.
 * Read and Write then move bytes over session.DataStream, and the shared syncRoot serializes
 * OpenAt and OpenQuery.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    partial class MobileFileStream : Stream
    {
        /// <summary>
        /// Source of forward sessions. Dispose hands the session back to it through RemoveForward.
        /// </summary>
        private AdbPortForwarder forwarder;
        /// <summary>
        /// Port-forward connection whose DataStream carries the file bytes. Its IsConnected gates
        /// CanRead, CanWrite, CanSeek, Read and Write.
        /// </summary>
        private ForwardSession session;
        private string path;
        /// <summary>
        /// Access flags tested bitwise by CanRead and CanWrite. OnResponse sets it to 0 on any
        /// failure, so all three Can* properties then return false.
        /// </summary>
        private FileStreamMode mode;
        private FileOptions options;
        /// <summary>
        /// Set to 0 by the constructor and otherwise untouched in this class.
        /// </summary>
        private int blockIndex;
        private long position;
        /// <summary>
        /// Filled from the device reply in OnResponse or by SetLength. Reads stop at this value,
        /// and Seek clamps to it on read-only streams.
        /// </summary>
        private long length;
        private bool disposed;
        /// <summary>
        /// Latched once the device has accepted a whole-remainder transfer in sequential mode, so
        /// later calls skip the request. OpenCore's read and write branches preset both flags.
        /// </summary>
        private bool readReady;
        private bool writeReady;
        /// <summary>
        /// True when the session came from CreatePrimaryForward rather than CreateSecondaryForward.
        /// </summary>
        private bool primary;
        private int timeout = 60000;
        protected MobileFileStream(AdbPortForwarder forwarder, string path, FileStreamMode mode, FileOptions options, int timeout, bool 
        primary)
        {
            this.forwarder=forwarder;
            this.primary=primary;
            if(primary)
            {
                this.session=forwarder.CreatePrimaryForward;
            }
            else
            {
                this.session=forwarder.CreateSecondaryForward;
            }
            this.path=path;
            this.mode=mode;
            // Keeps only the RandomAccess, DeleteOnClose and SequentialScan flags from the
            // caller's options. Unless SequentialScan was asked for, RandomAccess is added, so
            // FileOptions.None becomes RandomAccess. Read and Write test SequentialScan first, so
            // a stream with both flags behaves sequentially.
            this.options=options&(FileOptions.RandomAccess|FileOptions.DeleteOnClose|FileOptions.SequentialScan);
            this.timeout=timeout;
            blockIndex=0;
            if((options&FileOptions.SequentialScan)!=FileOptions.SequentialScan)
            {
                this.options=this.options|FileOptions.RandomAccess;
            }
        }
          /// <summary>
          /// Shared lock that makes OpenAt and OpenQuery run one at a time across all streams.
          /// </summary>
          private static object syncRoot=new object();
          /// <summary>
          /// Casts the access value straight to FileStreamMode and opens at offset 0.
          /// </summary>
          public static MobileFileStream Open(AdbPortForwarder forwarder, string path, FileStreamAccess access, FileOptions options, int timeout, SyncCompletedHandler callback, object state)
          {
            return MobileFileStream.OpenAt(forwarder, path, (FileStreamMode)access, options, 0L, timeout, callback, state);
          }
          /// <summary>
          /// Holds syncRoot for the whole open so concurrent opens do not interleave their requests
          /// and session setup.
          /// </summary>
          public static MobileFileStream OpenAt(AdbPortForwarder forwarder, string path, FileStreamMode mode, FileOptions options, long offset, int timeout, SyncCompletedHandler callback, object state)
          {
            object @object;
            Monitor.Enter(@object=MobileFileStream.syncRoot);
            try
            {
              return MobileFileStream.OpenCore(forwarder, path, mode, options, offset, timeout, callback, state);
            }
            finally
            {
              Monitor.Exit(@object);
            }
          }
          /// <summary>
          /// Opens on a primary session and sends an initmms query for the given id and offset. It
          /// waits with WaitDone() and no timeout. On success only writeReady is set, so a
          /// sequential write goes straight to the data stream without a further RequestWrite.
          /// </summary>
          public static MobileFileStream InitMms(AdbPortForwarder forwarder, string path, FileStreamMode mode, FileOptions options, FileAction action, long offset, int timeout, int id, SyncCompletedHandler callback, object state)
          {
                 MobileFileStream stream = new MobileFileStream( forwarder, path, mode, options, timeout, true );
              IQPacketType packetType = IQPacketType.get;
            // Any mode other than read is sent as an IQ set rather than a get.
            if(mode!=FileStreamMode.read)
            {
              packetType=IQPacketType.set;
            }
            IIQAsyncResult result;
                      MMSFileStreamQuery query=new MMSFileStreamQuery(FileAction.initmms,offset,id);
            result=forwarder.Protocol.SendAsync(new ZALRELIN.Device.Android.Protocols.Packets.IQPacket(packetType,query), new IQResponseEventHandler(stream.OnResponse),callback,
                            state);
            if(result.WaitDone())
            {
              stream.writeReady=true;
              return stream;
            }

            // The stream is disposed before the throw, so its forward session is released even
            // though the caller never receives it.
            stream.Dispose();

                 // Prefers the device's own error text and code when a response arrived; otherwise
                 // a generic access-denied message is used.
                 if ( (result != null) && (result.Response != null) )
                     throw new AndroidFileStreamException("初始化MMS文件失败:"+ result.Response.ErrorText, result.Response.ErrorCode);

                 throw new AndroidFileStreamException("初始化MMS文件失败:容器拒绝访问。");
          }
          /// <summary>
          /// Opens one MMS part by id on a secondary session with a fixed 20-second wait.
          /// </summary>
          public static MobileFileStream OpenMmsPart(AdbPortForwarder forwarder, int partId)
          {
            MMSFileStreamQuery query=new MMSFileStreamQuery(partId, FileAction.mmspart);
            return MobileFileStream.OpenQuery(forwarder, query, 20000, false);
          }
          /// <summary>
          /// Thumbnail query carrying the item id, path, kind and the requested width and height.
          /// </summary>
          private static MobileFileStream OpenThumbnail(AdbPortForwarder forwarder, int id, string path, ThumbnailType thumbnailType, Size size)
          {
            MediaThumbnailQuery query=new MediaThumbnailQuery(id, path, thumbnailType, size.Width, size.Height);
            return MobileFileStream.OpenQuery(forwarder, query, 20000, false);
          }
          /// <summary>
          /// Maps the public MediaType onto the protocol's ThumbnailType. Any type other than
          /// Audio, Image or Video is sent as none instead of being rejected.
          /// </summary>
          public static MobileFileStream OpenThumbnail(AdbPortForwarder forwarder, int id, string path, MediaType mediaType, Size size)
          {
              ThumbnailType thumbnailType;
            switch(mediaType)
            {
            case ZALRELIN.Device.MediaType.Audio:
              thumbnailType=ThumbnailType.audio;
              break;
            case ZALRELIN.Device.MediaType.Image:
              thumbnailType=ThumbnailType.image;
              break;
            case ZALRELIN.Device.MediaType.Video:
              thumbnailType=ThumbnailType.video;
              break;
            default:
              thumbnailType=ThumbnailType.none;
            break;
            }
                 return MobileFileStream.OpenThumbnail(forwarder, id, path, thumbnailType, size);
         }
         /// <summary>
         /// Shared path for query-based opens. The stream is always read-only and sequential, and
         /// the call runs under syncRoot.
         /// </summary>
         private static MobileFileStream OpenQuery(AdbPortForwarder forwarder, FileStreamQuery query, int timeout, bool primary)
          {
              object @object;
              Monitor.Enter(@object=MobileFileStream.syncRoot);
            try
            {
MobileFileStream stream = new MobileFileStream(forwarder, query.path, FileStreamMode.read, FileOptions.SequentialScan, timeout, primary);
// Puts the new session's local port into the query, which tells the device where to connect for
// the data.
query.port=stream.session.Port;
IIQAsyncResult result=forwarder.Protocol.SendAsync(IQPacketType.get, query, new IQResponseEventHandler(stream.OnResponse), null, null);
            if(result.WaitDone(timeout))
            {
              return stream;
            }
            stream.Dispose();
            if (result != null)
            {
              // On a timed-out wait the request may still be pending, so it is cancelled before
              // the stream is given up.
              if (!result.IsCompleted)
              {
                result.Cancel();
              }
              if (result.Response != null)
              {
                throw new AndroidFileStreamException("打开文件失败:"+ result.Response.ErrorText, result.Response.ErrorCode);
              }
            }
                 throw new AndroidFileStreamException("打开文件失败:容器拒绝访问。");
             }
             finally
             {
              Monitor.Exit(@object);
             }
          }
         /// <summary>
         /// Chooses the request by forwarder.retryOnFailure and mode. The first branch sends one
         /// FileStreamQuery and keeps the constructor's options. A read sends ReceiveFileQuery. Any
         /// other mode first creates the file, then sends SendFileQuery at the given offset.
         /// </summary>
         private static MobileFileStream OpenCore(AdbPortForwarder forwarder, string path, FileStreamMode mode, FileOptions options, long offset, int timeout, SyncCompletedHandler callback, object state)
          {
            MobileFileStream stream = new MobileFileStream( forwarder, path, mode, options, timeout, false );
          IQPacketType packetType=IQPacketType.get;
            if(mode!=FileStreamMode.read)
            {
                    packetType=IQPacketType.set;
            }
            IIQAsyncResult result;
            if(forwarder.retryOnFailure)
            {
              FileStreamQuery query=new FileStreamQuery(path, mode, stream.session.Port, offset);
              result=forwarder.Protocol.SendAsync(new IQPacket(packetType,query), new IQResponseEventHandler(stream.OnResponse), callback, state);
              if (result.WaitDone(timeout))
              {
                return stream;
              }
            }
            else if(mode==FileStreamMode.read)
            {
                    result=forwarder.Protocol.SendAsync(new IQPacket(packetType, new ReceiveFileQuery(path, stream.session.Port)), new IQResponseEventHandler(stream.OnResponse), callback, state);
              // Short-circuit order: if the device never connects to the session, the response is
              // not waited for and the open fails.
              if (stream.session.WaitForConnection() && result.WaitDone(timeout))
              {
                // A receive-file transfer is forced into sequential mode: SequentialScan is added
                // and RandomAccess removed, so CanSeek becomes false. Both ready flags are preset,
                // so Read and Write skip their first RequestRead and RequestWrite.
                stream.options=stream.options|FileOptions.SequentialScan;
                stream.options=stream.options
                &~(FileOptions.RandomAccess);
                stream.writeReady=stream.readReady=true;

                return stream;
              }
            }
            else
            {
                    // The create request has no response handler, so it only has to finish within
                    // the timeout before the send request goes out.
                    result=forwarder.Protocol.SendAsync(new IQPacket(packetType, new CreateFileQuery(path, false)), null, null, state);
              if (result.WaitDone(timeout))
              {
                    result=forwarder.Protocol.SendAsync(new IQPacket(packetType,new SendFileQuery(path, offset,stream.session.Port)), new IQResponseEventHandler(stream.OnResponse), callback, state);
                if (stream.session.WaitForConnection() && result.WaitDone(timeout))
                {
                  stream.options=stream.options|FileOptions.SequentialScan;
                  stream.options=stream.options
                  &~(FileOptions.RandomAccess);
                  stream.writeReady=stream.readReady=true;
                  return stream;
                }
              }
            }

            stream.Dispose();
            // When no response came back, errorCode stays 0, which CreateOpenException sends to
            // its default case.
            string errorText=string.Empty;
            int errorCode=0;
            if (result != null)
            {
              if (result.Response != null)
              {
                errorText=result.Response.ErrorText;
                errorCode=result.Response.ErrorCode;
              }
            }
            throw CreateOpenException(mode, path, errorCode, errorText);
        }
        /// <summary>
        /// Turns a device error code into an exception. For example, 21 gives
        /// MobileNotEnoughSpaceException and 24 gives MobileFileNotFoundException. Any other code,
        /// including 0 and 6, gives a create exception with the path and device text in create
        /// mode, and a not-found exception otherwise.
        /// </summary>
        private static Exception CreateOpenException(FileStreamMode mode, string path, int errorCode, string errorText)
        {

            Exception exception;
            switch((MobileFileStream.MobileErrorCode)errorCode)
            {
                case MobileFileStream.MobileErrorCode.NotEnoughSpace:
                    exception=new MobileNotEnoughSpaceException();
                break;
                case MobileFileStream.MobileErrorCode.FileTooLarge:
                    exception=new MobileFileTooLargeException();
                break;
            case MobileFileStream.MobileErrorCode.FileNotFound:
                    exception=new MobileFileNotFoundException();
                break;
                default:
                    if (mode == FileStreamMode.create)
                    {
                        exception = new MobileFileCreateException(string.Format("文件 {0} 无法创建。", path) + Environment.NewLine + errorText, errorCode);
                }
                    else
                    {
                        exception=new MobileFileNotFoundException();
                    }
                break;
            }
            return exception;
        }
        /// <summary>
        /// Runs for the IQ reply to an open. A reply that is not a normal response, or that carries
        /// no ReceiveFileResponse, sets mode to 0.
        /// </summary>
        private void OnResponse(object sender, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs e)
        {
            if (e.State != IQResponseType.response)
            {
                mode=0;
                return;
            }
            ReceiveFileResponse response =
            e.GetResponse<ReceiveFileResponse>();
            if (response != null)
            {
                // The length is taken from the reply before connecting, so Length is set even if
                // the connect below fails.
                this.length=response.length;
                // When the session cannot be connected, the event is rewritten as an error with
                // its own text, and mode is cleared.
                if (!this.session.Connect(2, 1000))
                {
                    e.State = IQResponseType.error;
                    e.ErrorText = "无法创建连接";
                    mode=0;
                    return;
                }
            }
            else
            {
                mode=0;
            }
        }
          /// <summary>
          /// Only -1 or a value of zero or more is accepted. The stream is then closed through the
          /// base Close.
          /// </summary>
          public void CloseWithTimeout(int timeout)
          {
            if (timeout < -1)
            {
              throw new ArgumentOutOfRangeException("超时时间不能为负数，除非是-1表示无限等待。");
            }
            base.Close();
          }
        /// <summary>
        /// The disposed flag makes repeated calls harmless. ReleaseTransfer runs while the session
        /// is still registered and open. The forward is then removed from the forwarder before the
        /// session is closed and disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this.disposed=true;
                this.ReleaseTransfer();
                this.forwarder.RemoveForward(this.session);

                this.session.Close();
                this.session.Dispose();
            }
            base.Dispose(disposing);
        }
          public override bool CanRead
          {
            get
            {
              return ( this.session.IsConnected &&(this.mode & FileStreamMode.read)==FileStreamMode.read);
            }
          }
          public override bool CanWrite
          {
            get
            {
              return ( this.session.IsConnected &&(this.mode & FileStreamMode.write)==FileStreamMode.write);
            }
          }
          public override bool CanSeek
          {
            get
            {
              // Seeking also needs RandomAccess, which OpenCore's read and write branches and
              // every OpenQuery stream lack.
              return ( this.session.IsConnected && this.mode != 0 && (this.options & FileOptions.RandomAccess) == FileOptions.RandomAccess);
            }
          }
          public override int ReadTimeout
          {
            get
            {
                // The socket timeouts are used while the session has a TcpClient.
                TcpClient tcpClient = this.session.Client;
              if (tcpClient != null)
              {
                return tcpClient.ReceiveTimeout;
              }
              return base.ReadTimeout;
            }
            set
            {
              base.ReadTimeout=value;
                TcpClient tcpClient = this.session.Client;
              if (tcpClient != null)
              {
                tcpClient.ReceiveTimeout=value;
              }
            }
          }
          public override int WriteTimeout
          {
            get
            {
                TcpClient tcpClient = this.session.Client;
              if (tcpClient != null)
              {
                return tcpClient.SendTimeout;
              }
              return base.WriteTimeout;
            }
            set
            {
              base.WriteTimeout=value;
                TcpClient tcpClient = this.session.Client;
              if (tcpClient != null)
              {
                tcpClient.SendTimeout=value;
              }
            }
          }
          public override long Position
          {
            get
            {
              return this.position;
            }
            set
            {
              // Setting Position goes through Seek, so the same clamping and CanSeek check apply.
              this.Seek(value, SeekOrigin.Begin);
            }
          }
          public override long Length
          {
            get
            {
              return this.length;
            }
          }
          public override bool CanTimeout
          {
            get
            {
              return true;
            }
          }
        /// <summary>
        /// The new position is worked out from the origin, then clamped. For example, with length
        /// 100 and position 40, Current -50 gives -10 and becomes 0. End +20 gives 120, which stays
        /// 120 only when the stream is writable and otherwise drops to 100.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
          if (!this.CanSeek)
          {
            throw new InvalidOperationException("文件流不可寻找");
          }
            long newPosition=this.position;
            switch ( origin)
            {
                    case SeekOrigin.Begin:
                        newPosition=offset;
                        break;
                    case SeekOrigin.Current:
                        newPosition=newPosition+offset;
                        break;
                    case SeekOrigin.End:
                        newPosition=this.length+offset;
                        break;
            }
            if (newPosition < 0L)
            {
              newPosition=0L;
            }
            else if (newPosition > this.length && !this.CanWrite)
            {
              newPosition=this.length;
            }
            this.position=newPosition;
            return this.position;
        }
        /// <summary>
        /// Random-access read of one block. The count is first clipped to the bytes left, so length
        /// 100, position 90 and count 32 ask for 10. RequestRead reports how many bytes the device
        /// will send. A value of 0 or less is returned unchanged, a value above the request raises
        /// MobileIOException, and otherwise that many bytes are pulled from the session.
        /// </summary>
        private int ReadRandom(byte[] buffer, int offset, int count)
        {
            count = (int)Math.Min((long)count, this.length-this.position);
            int byteCount = (int) this.RequestRead(count);

            if (byteCount > 0)
            {
                if (byteCount <= count)
                {
                    byteCount = ReadFromSession(buffer, offset, count, byteCount);
                }
                else
                {
                    throw new MobileIOException(string.Format("读取了一个{0}字节的块，结果有{1}个字节读。请减小块大小。", count, byteCount));
                }
            }

            return byteCount;
        }
        /// <summary>
        /// Loops because a single Read on the data stream may return fewer bytes than asked. It
        /// stops early when the stream returns 0 or less. Position advances by toRead, while the
        /// return value is the number of bytes actually copied.
        /// </summary>
        private int ReadFromSession(byte[] buffer, int offset, int bufferCount, int toRead)
        {
            Stream stream = this.session.DataStream;
            int total = 0;
            while (total < toRead)
            {
                int bytesRead = stream.Read(buffer, offset + total, toRead-total);
                if (bytesRead <= 0)
                {
                    break;
                }
                total += bytesRead;
            }
            this.position += toRead;
            return total;
        }
        public override int Read(byte[] buf, int offset, int count)
        {
            // At or past the end this returns 0 before the connection is checked, so end of file
            // reads the same even after the session has dropped.
            if (this.position >= this.length)
            {
                return 0;
            }
            if (!this.session.IsConnected)
            {
                throw new ObjectDisposedException(this.path);
            }
            int bytesRead = 0;
            if ((options & FileOptions.SequentialScan)!=FileOptions.SequentialScan)
            {
                bytesRead=ReadRandom(buf, offset, count);
            }
            else
            {
                // Sequential mode makes one request for everything from the current position to
                // the end. A non-negative answer latches readReady, and each later call reads
                // min(count, remaining) bytes directly.
                if (!readReady)
                {
                    readReady=RequestRead(length-position)>= 0;
                }
                if (readReady)
                {
                    count =(int)Math.Min((long)count, length-position);
                    bytesRead=ReadFromSession(buf, offset, count, count); 
                }
            }
            return bytesRead;
        }
        public override void Flush()
        {
            if (session.IsConnected)
            {
                session.DataStream.Flush();
            }
        }
        /// <summary>
        /// Position is advanced before the flush, so it already counts these bytes if the flush
        /// throws.
        /// </summary>
        public void WriteAndFlush(byte[] buffer, int offset, int count)
        {
              Stream stream= this.session.DataStream;
              stream.Write(buffer, offset, count);
            this.position+=count;
            stream.Flush();
        }
        public override void Write(byte[] buf, int offset, int count)
        {
            // Zero or negative counts return without touching the device or the position.
            if (count <= 0)
            {
              return;
            }
            if (!this.session.IsConnected)
            {
              throw new MobileIOException("firehose容器没有可写的流");
            }
            if ((options & FileOptions.SequentialScan)!=FileOptions.SequentialScan)
            {
                    // Random-access writes need the device's approval for each call's byte count.
                    if (this.RequestWrite(count))
                    {
                       WriteAndFlush(buf, offset, count);
                    }
                    else
                    {
                       throw new MobileIOException("The device refused the write.");
                    }
            }
            else
            {
                // Sequential writes ask once, for the span from the position to the current
                // length. The answer is kept in writeReady, so a refusal is asked again on the
                // next call.
                if (!this.writeReady)
                {
                    this.writeReady=this.RequestWrite(length-this.position);
                }
                if (this.writeReady)
                {
                    WriteAndFlush(buf, offset, count);
                }
                else
                {
                    throw new MobileIOException("The device refused the write.");
                }
            }
        }
        /// <summary>
        /// Only the local length changes; nothing is sent to the device here. The position is
        /// pulled back if it now lies past the end, so shrinking to 50 from position 80 leaves the
        /// position at 50.
        /// </summary>
        public override void SetLength(long value)
        {
            if (!this.CanWrite)
            {
                throw new InvalidOperationException();
            }
            this.length=value;
            if (this.position <= this.length)
            {
                return;
            }
            this.position=this.length;
        }
        /// <summary>
        /// Exposes the wait time given to the constructor, 60000 ms when a derived type passes
        /// nothing else.
        /// </summary>
        public int Timeout
        {
            get
            {
                return this.timeout;
            }
            set
            {
                this.timeout=value;
            }
        }
        /// <summary>
        /// 24-byte fixed layout. blockIndex is at bytes 0–3, kind at 4–7, offset at 8–15 and count
        /// at 16–23. padding shares bytes 16–19 with count, and rawBlock overlays all 24 bytes as
        /// one buffer.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = MobileFileStream.StateBlock.Size)]
        public unsafe struct StateBlock
        {
            public const int Size=24;
            [FieldOffset(0)]
            public int blockIndex;
            [FieldOffset(4)]
            public MobileFileStream.StateKind kind;
            [FieldOffset(8)]
            public long offset;
            [FieldOffset(16)]
            public int padding;
            [FieldOffset(16)]
            public long count;
            [FieldOffset(0)]
            public fixed byte rawBlock[Size];
            public StateBlock(int blockIndex, MobileFileStream.StateKind kind, long count, long offset)
            {
                this.blockIndex=blockIndex;
                this.kind=kind;
                // padding is written before count because the two overlap. Assigning count last
                // leaves its full 64-bit value intact, and reversing the order would zero four of
                // its bytes.
                this.padding=0;
                this.count=count;
                this.offset=offset;
            }
        }
        /// <summary>
        /// Values run from Read=1 upward, so Write is 2 and Close is 3. The next four names
        /// continue from 4 to 7.
        /// </summary>
        public enum StateKind
        {
            Read=1,
            Write,
            Close,
            Fourth,
            Fifth,
            Sixth,
            Seventh
        }
        /// <summary>
        /// Codes that CreateOpenException matches by value. None and Generic have no case of their
        /// own and fall to its default.
        /// </summary>
        public enum MobileErrorCode
        {
            None=0,
            Generic=6,
            NotEnoughSpace=21,
            FileTooLarge=22,
            FileNotFound=24
        }
  }
}
