using System;
using System.IO;
using System.Text;
using System.Xml;
using ZALRELIN.Serialization;

namespace App.BinaryPlist
{
    /// <summary>
    /// Reads a property list whose format is binary or not known. A stream that does not start
    /// with the binary header is read as an XML property list.
    /// </summary>
    internal class BinaryPropertyListParser
    {
        private static readonly byte[] Header = Encoding.ASCII.GetBytes("bplist00");
        private readonly byte[] data;
        private long[] offsets;
        private int objectRefSize;
        private NSPropertyList result;

        public BinaryPropertyListParser(Stream stream)
        {
            using (MemoryStream buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                data = buffer.ToArray();
            }
            if (!IsBinary())
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(XmlReader.Create(new MemoryStream(data), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }));
                result = new NSPropertyList(doc);
                return;
            }
            // The trailer holds the offset size, the reference size, the object count, the top
            // object and the offset table position.
            int trailer = data.Length - 32;
            int offsetIntSize = data[trailer + 6];
            objectRefSize = data[trailer + 7];
            long objectCount = ReadUInt(trailer + 8, 8);
            long topObject = ReadUInt(trailer + 16, 8);
            long tableOffset = ReadUInt(trailer + 24, 8);
            offsets = new long[objectCount];
            for (long i = 0; i < objectCount; i++)
                offsets[i] = ReadUInt((int)(tableOffset + i * offsetIntSize), offsetIntSize);
            result = new NSPropertyList(ReadObject(topObject));
        }

        public NSPropertyList Result
        {
            get { return result; }
        }

        private bool IsBinary()
        {
            if (data.Length < Header.Length + 32)
                return false;
            for (int i = 0; i < Header.Length; i++)
                if (data[i] != Header[i])
                    return false;
            return true;
        }

        private long ReadUInt(int position, int size)
        {
            long value = 0;
            for (int i = 0; i < size; i++)
                value = (value << 8) | data[position + i];
            return value;
        }

        /// <summary>
        /// The length in the marker's low nibble, or, when it is 15, the integer object after it.
        /// </summary>
        private int ReadLength(ref int position)
        {
            int length = data[position] & 0x0F;
            position++;
            if (length == 0x0F)
            {
                int size = 1 << (data[position] & 0x0F);
                length = (int)ReadUInt(position + 1, size);
                position += 1 + size;
            }
            return length;
        }

        private object ReadObject(long index)
        {
            int position = (int)offsets[index];
            byte marker = data[position];
            int low = marker & 0x0F;
            switch ((ByteCode)(marker & 0xF0))
            {
                case ByteCode.Code0:
                    if (marker == 0x08)
                        return false;
                    if (marker == 0x09)
                        return true;
                    return null;
                case ByteCode.Code16:
                    {
                        int size = 1 << low;
                        long integer = ReadUInt(position + 1, size);
                        if (size == 1)
                            integer = (byte)integer;
                        else if (size == 2)
                            integer = (ushort)integer;
                        else if (size == 4)
                            integer = (uint)integer;
                        if (integer >= int.MinValue && integer <= int.MaxValue)
                            return (int)integer;
                        return integer;
                    }
                case ByteCode.Code32:
                    return ReadReal(position + 1, 1 << low);
                case ByteCode.Code48:
                    return ReadReal(position + 1, 8).DateTimeFrom2001();
                case ByteCode.Code64:
                    {
                        int length = ReadLength(ref position);
                        byte[] bytes = new byte[length];
                        Array.Copy(data, position, bytes, 0, length);
                        return bytes;
                    }
                case ByteCode.Code80:
                    {
                        int length = ReadLength(ref position);
                        return Encoding.ASCII.GetString(data, position, length);
                    }
                case ByteCode.Code96:
                    {
                        int length = ReadLength(ref position);
                        return Encoding.BigEndianUnicode.GetString(data, position, length * 2);
                    }
                case ByteCode.Code128:
                    return (int)ReadUInt(position + 1, low + 1);
                case ByteCode.Code160:
                    {
                        int count = ReadLength(ref position);
                        NSArray array = new NSArray(count);
                        for (int i = 0; i < count; i++)
                            array.Add(ReadObject(ReadUInt(position + i * objectRefSize, objectRefSize)));
                        return array;
                    }
                case ByteCode.Code208:
                    {
                        int count = ReadLength(ref position);
                        NSDictionary dictionary = new NSDictionary(count);
                        int values = position + count * objectRefSize;
                        for (int i = 0; i < count; i++)
                        {
                            string key = Convert.ToString(ReadObject(ReadUInt(position + i * objectRefSize, objectRefSize)));
                            dictionary[key] = ReadObject(ReadUInt(values + i * objectRefSize, objectRefSize));
                        }
                        return dictionary;
                    }
                default:
                    throw new FormatException("Unknown binary property list object marker 0x" + marker.ToString("X2"));
            }
        }

        private double ReadReal(int position, int size)
        {
            byte[] bytes = new byte[size];
            Array.Copy(data, position, bytes, 0, size);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return size == 4 ? BitConverter.ToSingle(bytes, 0) : BitConverter.ToDouble(bytes, 0);
        }
    }
}
