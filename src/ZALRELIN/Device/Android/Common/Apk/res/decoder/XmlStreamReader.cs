using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
    /// <summary>
    /// Pull reader of Android's binary XML, such as the AndroidManifest.xml of an APK. Next() steps
    /// to the next element start, element end or text; ToXml() writes the rest of the document as
    /// text XML with the namespace prefixes that the document declares.
    /// </summary>
    public class XmlStreamReader
    {
        public const Int32 END_DOCUMENT = 1;
        public const Int32 START_TAG = 2;
        public const Int32 END_TAG = 3;
        public const Int32 TEXT = 4;

        private const Int32 RES_XML_TYPE = 0x0003;
        private const Int32 RES_XML_START_NAMESPACE_TYPE = 0x0100;
        private const Int32 RES_XML_START_ELEMENT_TYPE = 0x0102;
        private const Int32 RES_XML_END_ELEMENT_TYPE = 0x0103;
        private const Int32 RES_XML_CDATA_TYPE = 0x0104;

        // Res_value data types.
        private const Int32 TYPE_REFERENCE = 0x01;
        private const Int32 TYPE_ATTRIBUTE = 0x02;
        private const Int32 TYPE_STRING = 0x03;
        private const Int32 TYPE_FLOAT = 0x04;
        private const Int32 TYPE_DIMENSION = 0x05;
        private const Int32 TYPE_FRACTION = 0x06;
        private const Int32 TYPE_INT_DEC = 0x10;
        private const Int32 TYPE_INT_HEX = 0x11;
        private const Int32 TYPE_INT_BOOLEAN = 0x12;
        private const Int32 TYPE_FIRST_COLOR_INT = 0x1c;
        private const Int32 TYPE_LAST_INT = 0x1f;

        private static readonly String[] DimensionUnits = { "px", "dip", "sp", "pt", "in", "mm" };
        private static readonly String[] FractionUnits = { "%", "%p" };
        private static readonly Int32[] RadixShifts = { 0, 7, 15, 23 };

        /// <summary>
        /// Each attribute is held as namespace, name, raw value, data type and data.
        /// </summary>
        private const Int32 AttributeFields = 5;

        private BinaryReader reader;
        private Int64 end;
        private String[] strings = new String[0];
        /// <summary>Prefix by namespace URI.</summary>
        private Dictionary<String, String> prefixes = new Dictionary<String, String>();
        private Int32 namespaceIndex = -1;
        private Int32 nameIndex = -1;
        private Int32[] attributes = new Int32[0];
        private String text;
        private ResAttrDecoder attributeDecoder;

        public XmlStreamReader(Stream stream)
        {
            reader = new BinaryReader(stream);
            Int64 start = stream.Position;
            if (reader.ReadUInt16() != RES_XML_TYPE)
                throw new InvalidDataException("not an Android binary XML document");
            Int32 headerSize = reader.ReadUInt16();
            end = start + reader.ReadUInt32();
            stream.Position = start + headerSize;
        }

        /// <summary>
        /// Resolves reference values by name; without it they read as "@" and the id in hex.
        /// </summary>
        public void setAttributeDecoder(ResAttrDecoder decoder)
        {
            attributeDecoder = decoder;
        }

        /// <summary>
        /// START_TAG, END_TAG, TEXT, or END_DOCUMENT past the last chunk. String pools and
        /// namespace declarations are taken in on the way.
        /// </summary>
        public Int32 Next()
        {
            Stream stream = reader.BaseStream;
            while (stream.Position < end)
            {
                Int64 start = stream.Position;
                Int32 type = reader.ReadUInt16();
                Int32 headerSize = reader.ReadUInt16();
                Int64 size = reader.ReadUInt32();
                Int32 eventType = -1;
                if (type == StringBlock.RES_STRING_POOL_TYPE)
                {
                    stream.Position = start;
                    strings = StringBlock.Read(reader);
                }
                else if (type >= RES_XML_START_NAMESPACE_TYPE && type <= RES_XML_CDATA_TYPE)
                {
                    // The node header (line number, comment) is passed over.
                    Int64 extension = start + headerSize;
                    stream.Position = extension;
                    Int32 first = reader.ReadInt32();
                    Int32 second = reader.ReadInt32();
                    if (type == RES_XML_START_NAMESPACE_TYPE)
                    {
                        prefixes[GetString(second)] = GetString(first);
                    }
                    else if (type == RES_XML_START_ELEMENT_TYPE)
                    {
                        namespaceIndex = first;
                        nameIndex = second;
                        Int32 attributeStart = reader.ReadUInt16();
                        Int32 attributeSize = reader.ReadUInt16();
                        Int32 count = reader.ReadUInt16();
                        attributes = new Int32[count * AttributeFields];
                        for (Int32 i = 0; i < count; i++)
                        {
                            stream.Position = extension + attributeStart + i * attributeSize;
                            Int32 offset = i * AttributeFields;
                            attributes[offset] = reader.ReadInt32();
                            attributes[offset + 1] = reader.ReadInt32();
                            attributes[offset + 2] = reader.ReadInt32();
                            reader.ReadUInt16(); // Res_value size
                            reader.ReadByte();   // res0
                            attributes[offset + 3] = reader.ReadByte();
                            attributes[offset + 4] = reader.ReadInt32();
                        }
                        eventType = START_TAG;
                    }
                    else if (type == RES_XML_END_ELEMENT_TYPE)
                    {
                        namespaceIndex = first;
                        nameIndex = second;
                        eventType = END_TAG;
                    }
                    else if (type == RES_XML_CDATA_TYPE)
                    {
                        text = GetString(first);
                        eventType = TEXT;
                    }
                }
                stream.Position = start + size;
                if (eventType >= 0)
                    return eventType;
            }
            return END_DOCUMENT;
        }

        /// <summary>
        /// The string pool index of the current element's namespace URI, -1 for none.
        /// </summary>
        public Int32 GetNamespace()
        {
            return namespaceIndex;
        }

        public String GetName()
        {
            return GetString(nameIndex);
        }

        public Int32 GetAttributeCount()
        {
            return attributes.Length / AttributeFields;
        }

        /// <summary>
        /// The attribute's namespace URI, empty for none.
        /// </summary>
        public String GetAttributeNamespace(Int32 index)
        {
            return GetString(attributes[index * AttributeFields]);
        }

        public String GetAttributeName(Int32 index)
        {
            return GetString(attributes[index * AttributeFields + 1]);
        }

        /// <summary>
        /// The prefix declared for a namespace URI, empty for none.
        /// </summary>
        public String GetNamespacePrefix(String uri)
        {
            String prefix;
            return prefixes.TryGetValue(uri, out prefix) ? prefix : String.Empty;
        }

        /// <summary>
        /// The attribute's value as text, written as aapt's typed values read back.
        /// </summary>
        public String GetAttributeValue(Int32 index)
        {
            Int32 type = attributes[index * AttributeFields + 3];
            Int32 data = attributes[index * AttributeFields + 4];
            switch (type)
            {
                case TYPE_STRING:
                    return GetString(data);
                case TYPE_REFERENCE:
                    String reference = attributeDecoder == null ? null : attributeDecoder.DecodeReference(data);
                    return reference ?? String.Format("@{0:X8}", data);
                case TYPE_ATTRIBUTE:
                    return String.Format("?{0:X8}", data);
                case TYPE_FLOAT:
                    return BitConverter.ToSingle(BitConverter.GetBytes(data), 0).ToString(CultureInfo.InvariantCulture);
                case TYPE_DIMENSION:
                    return ComplexToSingle(data).ToString(CultureInfo.InvariantCulture) + Unit(DimensionUnits, data);
                case TYPE_FRACTION:
                    return (ComplexToSingle(data) * 100).ToString(CultureInfo.InvariantCulture) + Unit(FractionUnits, data);
                case TYPE_INT_HEX:
                    return String.Format("0x{0:X8}", data);
                case TYPE_INT_BOOLEAN:
                    return data != 0 ? "true" : "false";
            }
            if (type >= TYPE_FIRST_COLOR_INT && type <= TYPE_LAST_INT)
                return String.Format("#{0:X8}", data);
            if (type >= TYPE_INT_DEC && type <= TYPE_LAST_INT)
                return data.ToString(CultureInfo.InvariantCulture);
            return String.Format("<0x{0:X}, type 0x{1:X2}>", data, type);
        }

        /// <summary>
        /// Writes the rest of the document as text XML.
        /// </summary>
        public String ToXml()
        {
            StringBuilder xml = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(xml, settings))
            {
                Int32 eventType;
                while ((eventType = Next()) != END_DOCUMENT)
                {
                    if (eventType == START_TAG)
                    {
                        String uri = GetString(namespaceIndex);
                        writer.WriteStartElement(GetNamespacePrefix(uri), GetName(), uri);
                        for (Int32 i = 0; i < GetAttributeCount(); i++)
                        {
                            String attributeUri = GetAttributeNamespace(i);
                            writer.WriteAttributeString(GetNamespacePrefix(attributeUri), GetAttributeName(i), attributeUri, GetAttributeValue(i));
                        }
                    }
                    else if (eventType == END_TAG)
                    {
                        writer.WriteEndElement();
                    }
                    else
                    {
                        writer.WriteString(text);
                    }
                }
            }
            return xml.ToString();
        }

        /// <summary>
        /// An index of -1 (none) or past the pool reads as empty.
        /// </summary>
        private String GetString(Int32 index)
        {
            return index >= 0 && index < strings.Length ? strings[index] : String.Empty;
        }

        /// <summary>
        /// A complex value: a 24-bit signed mantissa over a radix chosen by bits 4 and 5.
        /// </summary>
        private static Single ComplexToSingle(Int32 data)
        {
            return (data >> 8) / (Single)(1 << RadixShifts[(data >> 4) & 0x03]);
        }

        private static String Unit(String[] units, Int32 data)
        {
            Int32 unit = data & 0x0F;
            return unit < units.Length ? units[unit] : String.Empty;
        }
    }
}
