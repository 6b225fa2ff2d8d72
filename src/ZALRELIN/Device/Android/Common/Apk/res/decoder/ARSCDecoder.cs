using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZALRELIN.Device.Android.Common.Apk.res.data;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
    /// <summary>
    /// Reads resources.arsc: the table's value strings, then each package with its type names,
    /// entry names, type specs and one type chunk per type and configuration.
    /// </summary>
    public static class ARSCDecoder
    {
        private const Int32 RES_TABLE_TYPE = 0x0002;
        private const Int32 RES_TABLE_PACKAGE_TYPE = 0x0200;
        private const Int32 RES_TABLE_TYPE_TYPE = 0x0201;
        private const Int32 RES_TABLE_TYPE_SPEC_TYPE = 0x0202;
        private const Int32 TYPE_FLAG_SPARSE = 0x01;
        private const Int32 TYPE_FLAG_OFFSET16 = 0x02;
        private const Int32 ENTRY_FLAG_COMPLEX = 0x0001;
        private const Int32 ENTRY_FLAG_COMPACT = 0x0008;
        /// <summary>Header size of a package chunk that carries typeIdOffset.</summary>
        private const Int32 PackageHeaderWithTypeIdOffset = 288;

        /// <summary>
        /// The packages in file order. The caller's stream is left open.
        /// </summary>
        public static ResPackage[] Decode(Stream stream, ResTable table, Boolean keepBroken)
        {
            BinaryReader reader = new BinaryReader(stream);
            Int64 start = stream.Position;
            if (reader.ReadUInt16() != RES_TABLE_TYPE)
                throw new AndrolibException("not a resource table");
            Int32 headerSize = reader.ReadUInt16();
            Int64 end = start + reader.ReadUInt32();
            String[] valueStrings = new String[0];
            List<ResPackage> packages = new List<ResPackage>();
            stream.Position = start + headerSize;
            while (stream.Position < end)
            {
                Int64 chunkStart = stream.Position;
                Int32 type = reader.ReadUInt16();
                reader.ReadUInt16();
                Int64 chunkSize = reader.ReadUInt32();
                stream.Position = chunkStart;
                if (type == StringBlock.RES_STRING_POOL_TYPE)
                    valueStrings = StringBlock.Read(reader);
                else if (type == RES_TABLE_PACKAGE_TYPE)
                    packages.Add(ReadPackage(reader, table, valueStrings, keepBroken));
                stream.Position = chunkStart + chunkSize;
            }
            return packages.ToArray();
        }

        private static ResPackage ReadPackage(BinaryReader reader, ResTable table, String[] valueStrings, Boolean keepBroken)
        {
            Stream stream = reader.BaseStream;
            Int64 start = stream.Position;
            reader.ReadUInt16();
            Int32 headerSize = reader.ReadUInt16();
            Int64 end = start + reader.ReadUInt32();
            Int32 id = reader.ReadInt32();
            String name = Encoding.Unicode.GetString(reader.ReadBytes(256));
            if (name.IndexOf('\0') >= 0)
                name = name.Substring(0, name.IndexOf('\0'));
            Int64 typeStrings = start + reader.ReadUInt32();
            reader.ReadUInt32(); // lastPublicType
            Int64 keyStrings = start + reader.ReadUInt32();
            reader.ReadUInt32(); // lastPublicKey
            Int32 typeIdOffset = headerSize >= PackageHeaderWithTypeIdOffset ? reader.ReadInt32() : 0;
            stream.Position = typeStrings;
            String[] typeNames = StringBlock.Read(reader);
            stream.Position = keyStrings;
            String[] keyNames = StringBlock.Read(reader);

            ResPackage package = new ResPackage(table, id, name);
            Dictionary<Int32, ResType> types = new Dictionary<Int32, ResType>();
            stream.Position = start + headerSize;
            while (stream.Position < end)
            {
                Int64 chunkStart = stream.Position;
                Int32 type = reader.ReadUInt16();
                reader.ReadUInt16();
                Int64 chunkSize = reader.ReadUInt32();
                if (type == RES_TABLE_TYPE_SPEC_TYPE || type == RES_TABLE_TYPE_TYPE)
                {
                    Int32 typeId = reader.ReadByte();
                    ResType resType;
                    if (!types.TryGetValue(typeId, out resType))
                    {
                        resType = new ResType(typeNames[typeId - 1 - typeIdOffset]);
                        types.Add(typeId, resType);
                        package.addType(resType);
                    }
                    if (type == RES_TABLE_TYPE_TYPE)
                    {
                        stream.Position = chunkStart;
                        ReadType(reader, package, resType, typeId, keyNames, valueStrings, keepBroken);
                    }
                }
                stream.Position = chunkStart + chunkSize;
            }
            return package;
        }

        /// <summary>
        /// One type chunk: the entries of one type under one configuration.
        /// </summary>
        private static void ReadType(BinaryReader reader, ResPackage package, ResType resType, Int32 typeId,
            String[] keyNames, String[] valueStrings, Boolean keepBroken)
        {
            Stream stream = reader.BaseStream;
            Int64 start = stream.Position;
            reader.ReadUInt16();
            Int32 headerSize = reader.ReadUInt16();
            reader.ReadUInt32();
            reader.ReadByte(); // id
            Int32 flags = reader.ReadByte();
            reader.ReadUInt16();
            Int32 entryCount = reader.ReadInt32();
            Int64 entriesStart = start + reader.ReadUInt32();
            ResConfig config = package.getOrCreateConfig(ReadConfig(reader));

            // Entry index and offset from entriesStart, for the entries present.
            stream.Position = start + headerSize;
            List<KeyValuePair<Int32, Int64>> entries = new List<KeyValuePair<Int32, Int64>>(entryCount);
            for (Int32 i = 0; i < entryCount; i++)
            {
                if ((flags & TYPE_FLAG_SPARSE) != 0)
                {
                    Int32 index = reader.ReadUInt16();
                    entries.Add(new KeyValuePair<Int32, Int64>(index, reader.ReadUInt16() * 4L));
                }
                else if ((flags & TYPE_FLAG_OFFSET16) != 0)
                {
                    Int32 offset = reader.ReadUInt16();
                    if (offset != 0xFFFF)
                        entries.Add(new KeyValuePair<Int32, Int64>(i, offset * 4L));
                }
                else
                {
                    UInt32 offset = reader.ReadUInt32();
                    if (offset != 0xFFFFFFFF)
                        entries.Add(new KeyValuePair<Int32, Int64>(i, offset));
                }
            }

            ResValueFactory factory = package.getValueFactory();
            foreach (KeyValuePair<Int32, Int64> entry in entries)
            {
                stream.Position = entriesStart + entry.Value;
                Int32 size = reader.ReadUInt16();
                Int32 entryFlags = reader.ReadUInt16();
                Int32 key;
                // A bag (style, array, plurals) keeps type -1: its items are not read.
                Int32 dataType = -1;
                Int32 data = 0;
                if ((entryFlags & ENTRY_FLAG_COMPACT) != 0)
                {
                    // Compact entry: the key sits in the size field and the type in the high
                    // byte of the flags.
                    key = size;
                    dataType = entryFlags >> 8;
                    data = reader.ReadInt32();
                }
                else
                {
                    key = reader.ReadInt32();
                    if ((entryFlags & ENTRY_FLAG_COMPLEX) == 0)
                    {
                        reader.ReadUInt16(); // Res_value size
                        reader.ReadByte();   // res0
                        dataType = reader.ReadByte();
                        data = reader.ReadInt32();
                    }
                }
                ResID id = new ResID((package.getId() << 24) | (typeId << 16) | entry.Key);
                ResResSpec spec = package.getResSpec(id);
                if (spec == null)
                {
                    spec = new ResResSpec(id, keyNames[key], package, resType);
                    package.addResSpec(spec);
                    resType.addResSpec(spec);
                }
                String rawValue = dataType == ResValueFactory.TYPE_STRING ? valueStrings[data] : null;
                spec.addResource(new ResResource(config, spec, factory.factory(dataType, data, rawValue)), keepBroken);
            }
        }

        /// <summary>
        /// ResTable_config. Its size comes first; fields past that size read as zero.
        /// </summary>
        private static ResConfigFlags ReadConfig(BinaryReader reader)
        {
            Int32 size = reader.ReadInt32();
            Byte[] config = new Byte[Math.Max(size, 64)];
            reader.ReadBytes(size - 4).CopyTo(config, 4);
            Byte screenLayout = config[28];
            return new ResConfigFlags(
                BitConverter.ToInt16(config, 4),            // mcc
                BitConverter.ToInt16(config, 6),            // mnc
                UnpackLocale(config[8], config[9], 'a'),    // language
                UnpackLocale(config[10], config[11], '0'),  // country
                (Byte)((screenLayout >> 6) & 0x03),         // layout direction
                (Byte)(screenLayout & 0x0F),                // screen size
                BitConverter.ToInt16(config, 14),           // density
                config[13],                                 // touchscreen
                config[16],                                 // keyboard
                config[17],                                 // navigation
                BitConverter.ToInt16(config, 32),           // screenWidthDp
                BitConverter.ToInt16(config, 34),           // screenHeightDp
                BitConverter.ToInt16(config, 30),           // smallestScreenWidthDp
                screenLayout,
                config[48],                                 // screenLayout2
                false);
        }

        /// <summary>
        /// Two letters are stored as they are; a three-letter code is packed into 15 bits with the
        /// top bit set, five bits a letter counted from baseChar.
        /// </summary>
        private static Char[] UnpackLocale(Byte first, Byte second, Char baseChar)
        {
            if ((first & 0x80) == 0)
                return new Char[] { (Char)first, (Char)second };
            return new Char[] {
                (Char)(baseChar + (second & 0x1F)),
                (Char)(baseChar + (((second & 0xE0) >> 5) | ((first & 0x03) << 3))),
                (Char)(baseChar + ((first & 0x7C) >> 2)) };
        }
    }
}
