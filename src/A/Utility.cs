/*
 * Collects extension helpers for handles, sockets and streams. A Socket is built from a raw handle
 * by packing its address family, socket type, protocol, bound flag and handle into bytes through
 * EndianBitConverter.Serialize, which walks a format string, converts each value in WriteFormat
 * and appends the bytes to a per-call SerializeWriter. Exact-length socket sends go from
 * FixSizeSend to the looping Send. Exact-length receives go through FixSizeReceive, which repeats
 * single Receive or Read calls in chunks of at most SOCKET_SEND_RECV_SIZE bytes until the
 * requested count is filled. Stream helpers report a buffering level and attach progress handlers
 * only when the stream implements IBufferedStream.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using ZALRELIN.Common;

#region AssemblyInfo
namespace A
{
    /// <summary>
    /// Attribute that takes a string and keeps nothing, since its constructor discards the
    /// argument.
    /// </summary>
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) {}
    }
}
#endregion
namespace System.Runtime.InteropServices
{
    /// <summary>
    /// SafeHandle简易操作
    /// </summary>
    public static class SafeHandleHelper
    {
        /// <summary>
        /// True only when the handle is non-null and neither invalid nor closed; a null receiver
        /// returns false instead of throwing, which works because extension methods can be invoked
        /// on null.
        /// </summary>
        public static bool IsValid(this SafeHandle This)
        {
            return This != null && !This.IsInvalid && !This.IsClosed;
        }
        /// <summary>
        /// Null receivers are ignored, so this can run in cleanup paths where the handle may never
        /// have been created.
        /// </summary>
        public static void SafeClose(this SafeHandle This)
        {
            if (This != null)
                This.Close();
        }
        /// <summary>
        /// Returns defaultValue only for a null handle; a non-null handle that is closed or invalid
        /// still yields its raw value, and IsValid is the check that covers those states.
        /// </summary>
        public static IntPtr SafeGetHandle(this SafeHandle This, IntPtr defaultValue)
        {
            return This == null ? defaultValue : This.DangerousGetHandle();
        }
    }
}
namespace ZALRELIN.Common
{
    public static partial class SocketHelper
    {
        /// <summary>
        /// 收发socket用到的大小
        /// </summary>
        public const int SOCKET_SEND_RECV_SIZE = 65536;
        /// <summary>
        /// 收发socket最大使用的字节
        /// </summary>
        public const int SOCKET_SEND_RECV_MAX_SIZE = 67108864 * 4;
        /// <summary>
        /// 像其他Net的一样，通过句柄实例化
        /// </summary>
        /// <param name="socket"></param>
        /// <param name="addressFamily"></param>
        /// <param name="socketType"></param>
        /// <param name="protocolType"></param>
        /// <param name="isBound"></param>
        /// <returns></returns>
        public static System.Net.Sockets.Socket SocketFromHandle(System.IntPtr socket, System.Net.Sockets.AddressFamily addressFamily, System.Net.Sockets.SocketType socketType, System.Net.Sockets.ProtocolType protocolType, bool isBound)
        {
            // Starts from an empty SocketInformation; only Options and ProtocolInformation are
            // filled before it is handed to the Socket constructor.
            SocketInformation socketInformation = default(SocketInformation);
            // The Connected option marks the described socket as already connected when the
            // constructor rebuilds it.
            socketInformation.Options = SocketInformationOptions.Connected;

            // Enums are cast to int and the handle widened to long so WriteFormat's Convert calls
            // receive plain numbers; isBound becomes 1 or 0.
            object[] data = new object[] { (int)addressFamily, (int)socketType, (int)protocolType, isBound ? 1 : 0, (long)socket };

            // data binds directly as the params array, so its five elements are consumed in order,
            // one per format step of the looked-up format string, and packed through the converter
            // held in BigEndianInstance.
            socketInformation.ProtocolInformation = EndianBitConverter.Serialize(PublicCode.Generality.cs[2148], data);
            // 创建
            return new System.Net.Sockets.Socket(socketInformation);
        }
        #region Socket[bool uintBit = false]
        /// <summary>
        /// 扩展Socket发送实施固定大小发送流程
        /// </summary>
        /// <param name="This"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int FixSizeSend(this System.Net.Sockets.Socket This, byte[] buffer, int offset, int count)
        {
            #region Send
            // Validation runs before the socket is touched; for example offset 8 with count 4 on a
            // 10-byte buffer fails because 4 > 10 - 8.
            if (buffer == null)
                throw new ArgumentNullException(PublicCode.Generality.cs[2159]);
            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[118]);
            if (count < 0 || count > buffer.Length - offset)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[2172]);
            // A zero count returns 0 without calling Send; otherwise Send either transmits every
            // byte or throws IOException, so a normal return always equals count.
            if (count > 0)
            {
                Send(This, buffer, offset, count);
                return count;
            }
            #endregion
            return 0;
        }
        /// <summary>
        /// 扩展Socket接收实施固定大小接受流程
        /// </summary>
        /// <param name="This"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int FixSizeReceive(this System.Net.Sockets.Socket This, byte[] buffer, int offset, int count)
        {
            #region Receive
            if (buffer == null)
                throw new ArgumentNullException(PublicCode.Generality.cs[2159]);
            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[118]);
            if (count < 0 || count > buffer.Length - offset)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[2172]);
            if (count > 0)
            {
                // sizef caps each single Receive at SOCKET_SEND_RECV_SIZE (65536) bytes; for count
                // 100000 the first request asks for 65536 and, if that arrives in full, the second
                // asks for Math.Min(65536, 34464) = 34464.
                int sizef = count;
                if (count > SOCKET_SEND_RECV_SIZE)
                    sizef = SOCKET_SEND_RECV_SIZE;
                int good = 0;
                while (true)
                {
                    // Each request is limited to the bytes still missing, so good can never pass
                    // count; a short read simply loops with a smaller remainder.
                    var result = Receive(This, buffer, offset + good, Math.Min(sizef, count - good));
                    if (result > 0)
                    {
                        good += result;
                        if (good >= count)
                            break;
                        continue;
                    }
                    // A non-positive result, which Socket.Receive gives as 0 when the peer has
                    // shut down, replaces the running total, so the method returns either count or
                    // that value and never a partial count.
                    good = result;
                    break;
                }
                return good;
            }
            #endregion
            return 0;
        }
        /// <summary>
        /// 扩展Socket的发送
        /// </summary>
        /// <param name="This"></param>
        /// <param name="buffer">发送字节</param>
        /// <param name="offset">偏移</param>
        /// <param name="size">大小</param>
        public static void Send(this System.Net.Sockets.Socket This, byte[] buffer, int offset, int size)
        {
            // The null-socket check comes after the buffer checks and throws IOException rather
            // than ArgumentNullException, the same exception type used for transfer failures.
            var target = This;
            if (buffer == null)
                throw new ArgumentNullException(PublicCode.Generality.cs[2159]);
            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[2183]);
            if (size < 0 || size > buffer.Length - offset)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[2250]);
            if (target == null)
                throw new IOException(PublicCode.Generality.cs[2327]);

            try
            {
                int num = 0;
                // Socket.Send may accept fewer bytes than asked, so num tracks how many have gone
                // out and each call retries the remainder; size 10 with a first send of 6 leads to
                // a second call for 4 bytes at offset + 6.
                while (size - num > 0)
                    num += target.Send(buffer, offset + num, size - num, SocketFlags.None);
            }
            catch (Exception innerException)
            {
                // Any failure, including socket errors and a disposed socket, is rethrown as
                // IOException with the original kept as InnerException.
                throw new IOException(PublicCode.Generality.cs[2362], innerException);
            }
        }
        /// <summary>
        /// 扩展Socket的接收
        /// </summary>
        /// <param name="This"></param>
        /// <param name="buffer">接收字节</param>
        /// <param name="offset">偏移</param>
        /// <param name="size">大小</param>
        /// <returns></returns>
        public static int Receive(this System.Net.Sockets.Socket This, [In, Out] byte[] buffer, int offset, int size)
        {
            #region 变量声明
            if (buffer == null)
                throw new ArgumentNullException(PublicCode.Generality.cs[2389]);
            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[2183]);
            // Checks offset + size against the buffer length, the same bound the other methods
            // write as count > buffer.Length - offset.
            if (size < 0 || offset + size > buffer.Length)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[2250]);
            int num;
            var target = This;
            if (target == null)
                throw new IOException(PublicCode.Generality.cs[2327]);
            #endregion
            try
            {
                // One call only: the result may be fewer than size bytes, and 0 once the peer has
                // closed the connection; FixSizeReceive adds the looping.
                num = target.Receive(buffer, offset, size, SocketFlags.None);
            }
            catch (Exception innerException)
            {
                throw new IOException(PublicCode.Generality.cs[2418], innerException);
            }
            return num;
        }
        /// <summary>
        /// 扩展socket传递uint值
        /// </summary>
        /// <param name="This"></param>
        /// <param name="value"></param>
        public static bool Send(this System.Net.Sockets.Socket This, uint value)
        {
            // BEBitConverter supplies the bytes for the uint; FixSizeSend returns buffer.Length
            // for any non-empty buffer or throws, so a failed send surfaces as IOException from
            // Send rather than as false.
            var buffer = BEBitConverter.GetBytes(value);
            return This.FixSizeSend(buffer, 0, buffer.Length) == buffer.Length;
        }
        #endregion
        #region NetworkStream[bool uintBit = false]
        /// <summary>
        /// 扩展NetworkStream接收实施固定大小接受流程
        /// </summary>
        /// <param name="This"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int FixSizeReceive(this System.Net.Sockets.NetworkStream This, byte[] buffer, int offset, int count)
        {
            #region Receive
            if (buffer == null)
                throw new ArgumentNullException(PublicCode.Generality.cs[2159]);
            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[118]);
            if (count < 0 || count > buffer.Length - offset)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[2172]);
            if (count > 0)
            {
                // Same chunked loop as the Socket overload, but it calls NetworkStream.Read
                // directly, so exceptions from Read reach the caller unwrapped.
                int sizef = count;
                if (count > SOCKET_SEND_RECV_SIZE)
                    sizef = SOCKET_SEND_RECV_SIZE;
                int good = 0;
                while (true)
                {
                    var result = This.Read(buffer, offset + good, Math.Min(sizef, count - good));
                    if (result > 0)
                    {
                        good += result;
                        if (good >= count)
                            break;
                        continue;
                    }
                    // Read returns 0 at end of stream; that 0 replaces the total, so callers see
                    // either count or 0.
                    good = result;
                    break;
                }
                return good;
            }
            #endregion
            return 0;
        }
        /// <summary>
        /// 扩展NetworkStream发送实施固定大小发送流程
        /// </summary>
        /// <param name="This"></param>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static int FixSizeSend(this System.Net.Sockets.NetworkStream This, byte[] buffer, int offset, int count)
        {
            #region Send
            if (buffer == null)
                throw new ArgumentNullException(PublicCode.Generality.cs[2159]);
            if (offset < 0 || offset > buffer.Length)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[118]);
            if (count < 0 || count > buffer.Length - offset)
                throw new ArgumentOutOfRangeException(PublicCode.Generality.cs[2172]);
            if (count > 0)
            {
                // NetworkStream.Write sends the whole block in one call or throws, so no retry
                // loop is needed and count is returned as is.
                This.Write(buffer, offset, count);
                return count;
            }
            #endregion
            return 0;
        }
        #endregion
        /// <summary>
        /// Byte 排列順序。
        /// </summary>
        abstract partial class EndianBitConverter
        {
            /// <summary>
            /// 從 byte 數組讀取 int
            /// </summary>
            public abstract int ToInt32(byte[] value, int startIndex);
            /// <summary>
            /// 從 byte 數組讀取 long
            /// </summary>
            public abstract long ToInt64(byte[] value, int startIndex);
            /// <summary>
            /// 把 int 寫入 byte 數組
            /// </summary>
            public abstract void SetBytes(byte[] buffer, int startIndex, int value);
            /// <summary>
            /// 把 long 寫入 byte 數組
            /// </summary>
            public abstract void SetBytes(byte[] buffer, int startIndex, long value);

            /// <summary>
            /// 大端排列順序
            /// </summary>
            static readonly EndianBitConverter BigEndianInstance = new BigEndianConverter();
            /// <summary>
            /// CPU 的 Byte 順序是否為小端順序。
            /// </summary>
            public static readonly bool SystemIsLittleEndian = BitConverter.IsLittleEndian;
            /// <summary>
            /// 小端排列順序
            /// </summary>
            static readonly EndianBitConverter LittleEndianInstance = new LittleEndianConverter();
            /// <summary>
            /// <para>CPU 預設的 Byte 排列。</para>
            /// <para>如果 CPU 為小端，就是小端排列順序。</para>
            /// <para>如果 CPU 為大端，就是大端排列順序。</para>
            /// </summary>
            public static EndianBitConverter SystemBitConverter
            {
                // SystemIsLittleEndian is read once from BitConverter.IsLittleEndian at type
                // initialization, so the chosen instance is fixed for the process.
                get { return SystemIsLittleEndian ? LittleEndianInstance : BigEndianInstance; }
            }
            /// <summary>
            /// <para>資料序列化時，使用不具排列順序的 Byte 排列。</para>
            /// <para>如果 CPU 為小端，就是大端排列順序。</para>
            /// <para>如果 CPU 為大端，就是小端排列順序。</para>
            /// </summary>
            public static EndianBitConverter NonSystemWithSerializeOrder
            {
                // Always the opposite instance of SystemBitConverter.
                get { return SystemIsLittleEndian ? BigEndianInstance : LittleEndianInstance; }
            }
            /// <summary>
            /// 永遠使用大端排列順序
            /// </summary>
            public static EndianBitConverter BigEndianBitConverter
            {
                get { return BigEndianInstance; }
            }
            /// <summary>
            /// 把長度向上對齊到指定大小的整數倍
            /// </summary>
            /// <param name="toLength"></param>
            /// <param name="fromLength"></param>
            /// <returns></returns>
            static int ModifyFromLength(int toLength, int fromLength)
            {
                // Rounds toLength up to the next multiple of fromLength by integer division: (10 +
                // 4 - 1) / 4 * 4 = 12, while 12 stays 12; a fromLength of 0 throws
                // DivideByZeroException.
                return (toLength + fromLength - 1) / fromLength * fromLength;
            }
            /// <summary>
            /// 防止業務邏輯異常
            /// </summary>
            /// <param name="value"></param>
            /// <param name="startIndex"></param>
            /// <param name="length"></param>
            internal void CheckValidParameters(byte[] value, int startIndex, int length)
            {
                // value must be non-null and startIndex must leave length bytes: for a 6-byte
                // array and length 4, startIndex 0 to 2 pass while 3 or any negative index throws
                // ArgumentException.
                if (value == null)
                    throw new ArgumentNullException(PublicCode.Generality.cs[2443]);
                if (startIndex < 0 || startIndex > value.Length - length)
                    throw new ArgumentException(PublicCode.Generality.cs[2452]);
            }
            /// <summary>
            /// 返回byte數組
            /// </summary>
            public byte[] GetBytes(int value) { byte[] buffer = new byte[4]; SetBytes(buffer, 0, value); return buffer; }
            /// <summary>
            /// 返回byte数组
            /// </summary>
            /// <param name="value"></param>
            /// <returns></returns>
            public byte[] GetBytes(long value) { byte[] buffer = new byte[8]; SetBytes(buffer, 0, value); return buffer; }
            /// <summary>
            /// 转换数据Object数据为Byte
            /// </summary>
            /// <param name="String">格式</param>
            /// <param name="Object">数据</param>
            /// <returns>byte数组</returns>
            public static byte[] Serialize(string String, params object[] Object)
            {
                // index walks the value array while charf.index walks the format string; they can
                // move apart because a format character may repeat. A null format throws
                // NullReferenceException at String.Length, and a null value array does so at
                // Object.Length once the format is non-empty.
                var index = 0;
                SerializeWriter charf = new SerializeWriter
                {
                    converter = BigEndianInstance,
                    format = String,
                    index = 0
                };
                while (charf.index < String.Length)
                {
                    object objectf;
                    // When values run out and no repeat is pending, null is written, which Convert
                    // turns into 0, so each remaining format character still emits bytes;
                    // Serialize("iil", 5) writes 5, a zero int and a zero long, 16 bytes in all.
                    // With a repeat pending the loop stops instead.
                    if (index < Object.Length)
                        objectf = Object[index];
                    else if (charf.count != 0) // 超出长度结束
                        break;
                    else
                        objectf = null;
                    // The position is saved before writing so a repeat can return to the same
                    // format character.
                    var indexf = charf.index;   // 尝试存储index
                    if (WriteFormat(charf, objectf))
                    {
                        index++;
                        // A positive count acts as a repeat counter: it is decremented after each
                        // value and, while still positive, the same format character is reused for
                        // the next value; otherwise the format advances.
                        if (charf.count > 0 && (--charf.count) > 0)
                            charf.index = indexf; // 重设序号
                        else charf.index++;
                    }
                    else charf.index++;
                }
                // ToArray trims the spare capacity SerializeWriter keeps after growing.
                return charf.ToArray();
            }
            /// <summary>
            /// 转换数据Object数据为Byte
            /// </summary>
            /// <param name="String">格式</param>
            /// <param name="enumerable">数据</param>
            /// <returns>byte数组</returns>
            public static byte[] Serialize(string String, IEnumerable enumerable)
            {
                // Same walk as the array overload with an enumerator as the value source; hasValue
                // replaces the index test, and a null enumerable throws at GetEnumerator.
                SerializeWriter charf = new SerializeWriter
                {
                    converter = BigEndianInstance,
                    format = String
                };
                var enumerator = enumerable.GetEnumerator();
                var hasValue = enumerator.MoveNext();
                charf.index = 0;
                while (charf.index < String.Length)
                {
                    object objectf;
                    if (hasValue)
                        objectf = enumerator.Current;
                    else if (charf.count != 0) // 超出长度结束
                        break;
                    else
                        objectf = null;
                    var indexf = charf.index;   // 尝试存储index
                    if (WriteFormat(charf, objectf))
                    {
                        // The enumerator advances only after a write, so each value is consumed
                        // once per format step.
                        hasValue = enumerator.MoveNext();
                        if (charf.count > 0 && (--charf.count) > 0)
                            charf.index = indexf; // 重设序号
                        else charf.index++;
                    }
                    else charf.index++;
                }
                return charf.ToArray();
            }
            /// <summary>
            /// 格式识别
            /// </summary>
            /// <param name="charf"></param>
            /// <param name="objectf"></param>
            /// <returns></returns>
            static bool WriteFormat(SerializeWriter charf, object objectf)
            {
                // Dispatches on the current format character; each branch converts with Convert,
                // which throws for values that do not fit or cannot be converted.
                switch (charf.format[charf.index])
                {
                    case 'i': // Convert.ToInt32
                        charf.Write(charf.converter.GetBytes(Convert.ToInt32(objectf)));
                        break;
                    case 'l': // Convert.ToInt64
                        charf.Write(charf.converter.GetBytes(Convert.ToInt64(objectf)));
                        break;
                    case 's': // Convert.ToInt16
                        // 's' range-checks the value as a 16-bit number but casts it to int, so it
                        // still writes the 4 bytes of GetBytes(int); 40000 throws
                        // OverflowException while 7 writes four bytes.
                        charf.Write(charf.converter.GetBytes((int)Convert.ToInt16(objectf)));
                        break;
                    // Any other character, separators included, throws ArgumentException with a
                    // message formatted around that character, so the format may hold only i, l
                    // and s.
                    default: throw new ArgumentException(string.Format(PublicCode.Generality.cs[2467], charf.format[charf.index]));
                }
                // Returns true on every path that does not throw.
                return true;
            }
            /// <summary>
            /// 精确的修改
            /// </summary>
            /// <param name="value"></param>
            /// <param name="destinationOffset"></param>
            /// <param name="count"></param>
            /// <param name="fromLength"></param>
            /// <returns></returns>
            static bool AlignOffset(byte[] value, ref int destinationOffset, int count, ref bool fromLength)
            {
                // When fromLength is set, destinationOffset is first rounded up to a multiple of
                // count and the flag is cleared so the rounding happens once.
                if (fromLength)
                {
                    destinationOffset = ModifyFromLength(destinationOffset, count);
                    fromLength = false;
                }

                // If count bytes no longer fit, the offset moves to the end and false is returned:
                // with a 16-byte array, offset 13, count 4 and fromLength set, 13 rounds to 16, 16
                // + 4 > 16, so the offset becomes 16 and the result is false.
                if (destinationOffset + count > value.Length)
                {
                    destinationOffset = value.Length;
                    return false;
                }
                return true;
            }
            /// <summary>
            /// 大端排列
            /// </summary>
            private partial class BigEndianConverter : EndianBitConverter
            {
            }
            /// <summary>
            /// 序列化时的byte缓存
            /// </summary>
            private class SerializeWriter
            {
                /// <summary>
                /// align acts on the next append after the first: 0 means none, -1 pads to a
                /// multiple of the incoming value's size, any other value pads to a multiple of
                /// itself; it resets to 0 after one use.
                /// </summary>
                public int align;
                /// <summary>
                /// buffer may be larger than the data; length counts the bytes actually written and
                /// ToArray cuts to it.
                /// </summary>
                public byte[] buffer;
                public EndianBitConverter converter;
                public string format;
                /// <summary>
                /// Current position in format, moved by Serialize.
                /// </summary>
                public int index;
                private int length;
                /// <summary>
                /// Repeat counter that Serialize decrements per value.
                /// </summary>
                public int count;
                /// <summary>
                /// 追加字节
                /// </summary>
                /// <param name="bytes"></param>
                public void Write(byte[] bytes)
                {
                    // The first write keeps the passed array itself as the buffer, with length
                    // equal to its size, and does not apply align.
                    if (buffer == null)
                    {
                        buffer = bytes;
                        length = bytes.Length;
                    }
                    else
                    {
                        if (align != 0)
                        {
                            // Padding example: with length 6 and align -1, writing 4 bytes moves
                            // length to ModifyFromLength(6, 4) = 8, leaving a two-byte gap before
                            // the new value.
                            if (align == -1)
                                length = ModifyFromLength(length, bytes.Length);
                            else
                                length = ModifyFromLength(length, align);
                            align = 0;
                        }
                        if (length + bytes.Length > buffer.Length)
                        {
                            // Growth allocates twice the current length, at least 32, plus the new
                            // bytes: after a first 4-byte write, a second 4-byte write allocates
                            // Math.Max(4, 16) * 2 + 4 = 36 bytes and length becomes 8.
                            byte[] newBuffer = new byte[Math.Max(length, 16) * 2 + bytes.Length];
                            // The whole old buffer is copied, then the new bytes land at length,
                            // which may sit past the old data when padding was applied.
                            Array.Copy(buffer, newBuffer, buffer.Length);
                            Array.Copy(bytes, 0, newBuffer, length, bytes.Length);
                            length += bytes.Length;
                            buffer = newBuffer;
                        }
                        else
                        {
                            Array.Copy(bytes, 0, buffer, length, bytes.Length);
                            length += bytes.Length;
                        }
                    }
                }
                /// <summary>
                /// 返回已写入的字节
                /// </summary>
                /// <returns></returns>
                public byte[] ToArray()
                {
                    // With nothing written an empty array is returned; an exactly full buffer is
                    // returned without copying, otherwise the first length bytes are copied out,
                    // for example 16 of 36.
                    if (buffer == null)
                        return new byte[0];
                    if (buffer.Length != length)
                    {
                        byte[] result = new byte[length];
                        Array.Copy(buffer, result, length);
                        return result;
                    }
                    return buffer;
                }
            }
            /// <summary>
            /// 小端排列
            /// </summary>
            private partial class LittleEndianConverter : EndianBitConverter
            {
            }
        }
    }
    /// <summary>
    /// Extension methods that read buffering state or subscribe to buffering progress, working only
    /// through IBufferedStream apart from the fixed in-memory and file cases.
    /// </summary>
    public static class BufferedStreamHelper
    {
        /// <summary>
        /// 读取Stream的缓冲信息.
        /// </summary>
        /// <param name="This"></param>
        /// <returns></returns>
        public static StreamBufferedLevel GetBufferedLevel(this Stream This)
        {
            // Memory, file and unmanaged memory streams report NoNeed before the IBufferedStream
            // check, so they win even if a subclass implements the interface; null and all other
            // streams report None.
            if (This != null)
            {
                if (This is MemoryStream || This is FileStream || This is UnmanagedMemoryStream)
                    return StreamBufferedLevel.NoNeed;
                var stream = This as IBufferedStream;
                if (stream != null)
                    return stream.BufferedLevel;
            }
            return StreamBufferedLevel.None;
        }
        /// <summary>
        /// 绑定Stream的进度事件.
        /// </summary>
        /// <param name="This"></param>
        public static void AddBufferedProgressHandler(this Stream This, ProgressChangedEventHandler value)
        {
            // Null streams and streams without IBufferedStream are skipped without error, so the
            // handler is attached only where the progress event exists.
            if (This != null)
            {
                var stream = This as IBufferedStream;
                if (stream != null)
                    stream.BufferedProgressChanged += value;
            }
        }
        /// <summary>
        /// 解绑Stream的进度事件.
        /// </summary>
        /// <param name="This"></param>
        public static void RemoveBufferedProgressHandler(this Stream This, ProgressChangedEventHandler value)
        {
            // Skips the same null and non-IBufferedStream cases as AddBufferedProgressHandler, so
            // add and remove calls can be paired without type checks.
            if (This != null)
            {
                var stream = This as IBufferedStream;
                if (stream != null)
                    stream.BufferedProgressChanged -= value;
            }
        }
    }
    /// <summary>
    /// 带缓冲类题的Stream对象
    /// </summary>
    public interface IBufferedStream
    {
        /// <summary>
        /// 缓冲信息
        /// </summary>
        StreamBufferedLevel BufferedLevel { get; }
        /// <summary>
        /// 缓冲进度
        /// </summary>
        event ProgressChangedEventHandler BufferedProgressChanged;
    }
    /// <summary>
    /// 流的缓存级别
    /// </summary>
    public enum StreamBufferedLevel { None, Block, Full, NoNeed, Mapping }
}
