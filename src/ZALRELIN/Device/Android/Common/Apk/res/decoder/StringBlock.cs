using System;
using System.IO;
using System.Text;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
    /// <summary>
    /// Reads one string pool chunk (ResStringPool_header and its strings, UTF-8 or UTF-16) of a
    /// binary XML document or a resource table. Styles are not read.
    /// </summary>
    internal static class StringBlock
    {
        internal const Int32 RES_STRING_POOL_TYPE = 0x0001;
        private const Int32 UTF8_FLAG = 0x0100;

        /// <summary>
        /// The reader stands at the chunk's start and is left at its end.
        /// </summary>
        internal static String[] Read(BinaryReader reader)
        {
            Stream stream = reader.BaseStream;
            Int64 start = stream.Position;
            if (reader.ReadUInt16() != RES_STRING_POOL_TYPE)
                throw new InvalidDataException("string pool expected");
            Int32 headerSize = reader.ReadUInt16();
            Int64 size = reader.ReadUInt32();
            Int32 stringCount = reader.ReadInt32();
            reader.ReadInt32(); // styleCount
            Boolean utf8 = (reader.ReadInt32() & UTF8_FLAG) != 0;
            Int64 stringsStart = start + reader.ReadUInt32();
            stream.Position = start + headerSize;
            UInt32[] offsets = new UInt32[stringCount];
            for (Int32 i = 0; i < stringCount; i++)
                offsets[i] = reader.ReadUInt32();
            String[] strings = new String[stringCount];
            for (Int32 i = 0; i < stringCount; i++)
            {
                stream.Position = stringsStart + offsets[i];
                if (utf8)
                {
                    // The length in UTF-16 units comes first, then the length in bytes.
                    ReadLength8(reader);
                    strings[i] = Encoding.UTF8.GetString(reader.ReadBytes(ReadLength8(reader)));
                }
                else
                {
                    strings[i] = Encoding.Unicode.GetString(reader.ReadBytes(ReadLength16(reader) * 2));
                }
            }
            stream.Position = start + size;
            return strings;
        }

        /// <summary>
        /// One byte, or two when the first has its top bit set.
        /// </summary>
        private static Int32 ReadLength8(BinaryReader reader)
        {
            Int32 length = reader.ReadByte();
            if ((length & 0x80) != 0)
                length = ((length & 0x7F) << 8) | reader.ReadByte();
            return length;
        }

        /// <summary>
        /// One 16-bit unit, or two when the first has its top bit set.
        /// </summary>
        private static Int32 ReadLength16(BinaryReader reader)
        {
            Int32 length = reader.ReadUInt16();
            if ((length & 0x8000) != 0)
                length = ((length & 0x7FFF) << 16) | reader.ReadUInt16();
            return length;
        }
    }
}
