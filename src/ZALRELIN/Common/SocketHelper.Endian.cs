using System;

namespace ZALRELIN.Common
{
    public static partial class SocketHelper
    {
        abstract partial class EndianBitConverter
        {
            private partial class BigEndianConverter
            {
                public override int ToInt32(byte[] value, int startIndex)
                {
                    return (value[startIndex] << 24) | (value[startIndex + 1] << 16) | (value[startIndex + 2] << 8) | value[startIndex + 3];
                }
                public override long ToInt64(byte[] value, int startIndex)
                {
                    return ((long)(uint)ToInt32(value, startIndex) << 32) | (uint)ToInt32(value, startIndex + 4);
                }
                public override void SetBytes(byte[] buffer, int startIndex, int value)
                {
                    for (int i = 3; i >= 0; i--, value >>= 8)
                        buffer[startIndex + i] = (byte)value;
                }
                public override void SetBytes(byte[] buffer, int startIndex, long value)
                {
                    for (int i = 7; i >= 0; i--, value >>= 8)
                        buffer[startIndex + i] = (byte)value;
                }
            }
            private partial class LittleEndianConverter
            {
                public override int ToInt32(byte[] value, int startIndex)
                {
                    return value[startIndex] | (value[startIndex + 1] << 8) | (value[startIndex + 2] << 16) | (value[startIndex + 3] << 24);
                }
                public override long ToInt64(byte[] value, int startIndex)
                {
                    return (uint)ToInt32(value, startIndex) | ((long)(uint)ToInt32(value, startIndex + 4) << 32);
                }
                public override void SetBytes(byte[] buffer, int startIndex, int value)
                {
                    for (int i = 0; i < 4; i++, value >>= 8)
                        buffer[startIndex + i] = (byte)value;
                }
                public override void SetBytes(byte[] buffer, int startIndex, long value)
                {
                    for (int i = 0; i < 8; i++, value >>= 8)
                        buffer[startIndex + i] = (byte)value;
                }
            }
        }
    }
}
