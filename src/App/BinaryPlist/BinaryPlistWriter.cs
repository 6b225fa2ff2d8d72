/*
 * Serializes an NSPropertyList into a binary property list, either to a path or to a stream. The
 * constructor does all the work by calling Write. Write emits a header, then every object through
 * AddObject, which recurses into arrays and dictionaries. It then emits an offset table and a
 * fixed trailer. Arrays and dictionaries reserve room for their child references, write the
 * children after it, then seek back and fill the references in, so writing needs a seekable
 * stream. A non-seekable output is therefore written to a MemoryStream first and copied across at
 * the end.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Serialization;
using ZALRELIN.Common;

namespace App.BinaryPlist
{
internal class BinaryPlistWriter
{
    private NSPropertyList propertyList;
    private BEBinaryWriter writer;
    private Stream stream;
    /// <summary>
    /// Stream position at which the header starts; every offset in the table is relative to it.
    /// </summary>
    private long startPosition;
    private long byteCount;
    /// <summary>
    /// Byte width of each object reference, chosen before writing from an upper-bound object count.
    /// </summary>
    private int objectRefSize;
    /// <summary>
    /// Index the next newly written object receives; it equals offsets.Count as objects are added.
    /// </summary>
    private uint nextObjectIndex;
    private bool deduplicateObjects = true;
    private bool sortDictionaryKeys = true;
    /// <summary>
    /// Start offset of each written object, indexed by object index; becomes the offset table.
    /// </summary>
    private List<uint> offsets = new List<uint>();
    /// <summary>
    /// Maps already-written scalar values to their object index so repeats can point at one copy.
    /// </summary>
    private Dictionary<object, uint> objectIndexes = new Dictionary<object, uint>(new PlistValueComparer<object>());

    /// <summary>
    /// Creates the file and passes closeOutput as true, so the file is closed once writing ends.
    /// </summary>
    public BinaryPlistWriter(NSPropertyList propertyList, string path)
        : this(propertyList, File.Create(path), true)
    {
    }

    public BinaryPlistWriter(NSPropertyList propertyList, Stream output)
        : this(propertyList, output, false)
    {
    }

    /// <summary>
    /// Writing happens entirely here; ByteCount is valid as soon as the constructor returns.
    /// </summary>
    public BinaryPlistWriter(NSPropertyList propertyList, Stream output, bool closeOutput)
    {
        MemoryStream buffer = null;
        this.propertyList = propertyList;
        try
        {
            // Back-patching child references needs seeking, so only seekable outputs are written
            // directly.
            if (output.CanSeek)
            {
                writer = new BEBinaryWriter(CreateOutputStream(output, closeOutput), Encoding.Default);
            }
            else
            {
                buffer = new MemoryStream();
                writer = new BEBinaryWriter(buffer, Encoding.Default);
            }
            stream = writer.BaseStream;
            Write();
        }
        finally
        {
            // The finally block runs even if Write throws, so any partial buffered output is still
            // copied to output.
            if (buffer != null)
            {
                buffer.Position = 0L;
                StreamHelper.CopyTo(buffer, output);
            }
            // Closes the writer before the optional close of output, then drops the working state
            // so the instance only keeps byteCount.
            writer.Close();
            if (closeOutput)
            {
                output.Close();
            }
            propertyList = null;
            writer = null;
            stream = null;
            objectIndexes = null;
            offsets = null;
        }
    }

    /// <summary>
    /// Read by AddObject while the constructor writes.
    /// </summary>
    public bool DeduplicateObjects
    {
        get { return deduplicateObjects; }
        set { deduplicateObjects = value; }
    }

    public bool SortDictionaryKeys
    {
        get { return sortDictionaryKeys; }
        set { sortDictionaryKeys = value; }
    }

    /// <summary>
    /// Total bytes written from the header through the trailer.
    /// </summary>
    public long ByteCount
    {
        get { return byteCount; }
    }

    /// <summary>
    /// Wraps output with NoCloseStream, passing closeOutput along, and adds a 4096-byte
    /// BufferedStream unless output is already a memory or buffered stream type.
    /// </summary>
    private static Stream CreateOutputStream(Stream output, bool closeOutput)
    {
        NoCloseStream noCloseStream = NoCloseStream.GetNoCloseStream(output, closeOutput);
        bool needsBuffer = !(output is MemoryStream || output is UnmanagedMemoryStream || output is BufferedStream || output is FullBufferedStream);
        if (needsBuffer)
        {
            return new BufferedStream(noCloseStream, 4096);
        }
        return noCloseStream;
    }

    private void Write()
    {
        // Offsets are measured from here, so output that already holds data before this point
        // still gets correct relative offsets.
        startPosition = stream.Position;
        byte[] header = Encoding.UTF8.GetBytes(StringTable.ReadString(334));
        writer.Write(header);
        // Counting before writing fixes objectRefSize; deduplication can only lower the real
        // count, so refs never overflow this width.
        int objectCount = CountObjects(propertyList);
        objectRefSize = GetIntSize(objectCount);
        uint topObject = AddObject(propertyList.ContentObject);
        // Replaces the estimate with the number of objects actually written after deduplication.
        objectCount = offsets.Count;
        long offsetTableOffset = stream.Position - startPosition;
        // The offset size is chosen from the table's own start offset, the largest value any entry
        // can hold.
        int offsetIntSize = GetIntSize(offsetTableOffset);
        foreach (uint offset in offsets)
        {
            writer.Write(BEBitConverter.GetBytes(offset, offsetIntSize));
        }
        // Trailer: 6 zero bytes, offset size byte, ref size byte, then object count, top object
        // index and offset table offset as 8-byte values, 32 bytes in all.
        writer.Write(0u);
        writer.Write((ushort)0);
        writer.Write((byte)offsetIntSize);
        writer.Write((byte)objectRefSize);
        writer.Write((long)objectCount);
        writer.Write((long)topObject);
        writer.Write(offsetTableOffset);
        writer.Flush();
        byteCount = stream.Position - startPosition;
    }

    /// <summary>
    /// Smallest byte width for value; negatives and values above 32 bits take 8. Example: 70000
    /// exceeds 65535, so 4; 300 gives 2; 200 gives 1.
    /// </summary>
    private static int GetIntSize(long value)
    {
        if (value > 4294967295L || value < 0L)
        {
            return 8;
        }
        if (value > 65535L)
        {
            return 4;
        }
        if (value > 255L)
        {
            return 2;
        }
        return 1;
    }

    /// <summary>
    /// Same thresholds for int; negatives give 8 and nothing larger than 4 is possible otherwise.
    /// </summary>
    private static int GetIntSize(int value)
    {
        if (value < 0)
        {
            return 8;
        }
        if (value > 65535)
        {
            return 4;
        }
        if (value > 255)
        {
            return 2;
        }
        return 1;
    }

    private static int CountObjects(NSPropertyList propertyList)
    {
        return CountObjects(propertyList.ContentObject);
    }

    /// <summary>
    /// Counts value plus everything reachable beneath it; scalars count as 1.
    /// </summary>
    private static int CountObjects(object value)
    {
        switch (NSPropertyList.GetDataType(value))
        {
            case NSDataType.Array:
                return CountObjects((NSArray)value);
            case NSDataType.Dict:
                return CountObjects((NSDictionary)value);
            default:
                return 1;
        }
    }

    private static int CountObjects(NSArray array)
    {
        int count = 1;
        foreach (object item in array)
        {
            count += CountObjects(item);
        }
        return count;
    }

    /// <summary>
    /// Adds one per key on top of the values, because keys are written as separate objects.
    /// Example: a dictionary with a string value and a 3-item array value gives 1 + 1 + (1+3) + 2 =
    /// 8.
    /// </summary>
    private static int CountObjects(NSDictionary dictionary)
    {
        int count = 1;
        foreach (object value in dictionary.Values)
        {
            count += CountObjects(value);
        }
        count += dictionary.Count;
        return count;
    }

    private void WriteObjectContent(object value, NSDataType type)
    {
        switch (type)
        {
            case NSDataType.Boolean:
                WriteBoolean(value);
                break;
            case NSDataType.Integer:
                WriteInteger(value);
                break;
            case NSDataType.String:
                WriteString(value);
                break;
            case NSDataType.Real:
                WriteReal(value);
                break;
            case NSDataType.Date:
                WriteDate(value);
                break;
            case NSDataType.Data:
                WriteData(value);
                break;
            case NSDataType.Array:
                WriteArray(value);
                break;
            case NSDataType.Dict:
                WriteDictionary(value);
                break;
            case NSDataType.UID:
                WriteUid(value);
                break;
            case NSDataType.Null:
                WriteNull(value);
                break;
        }
    }

    /// <summary>
    /// Returns the object index of value, writing it at the current position unless an equal scalar
    /// was already written.
    /// </summary>
    private uint AddObject(object value)
    {
        NSDataType type = NSPropertyList.GetDataType(value);
        uint index = 0u;
        // Only integers, reals, dates, strings and data are shared; arrays, dictionaries,
        // booleans, UIDs and null always get a fresh index.
        bool canDeduplicate = deduplicateObjects && (type == NSDataType.Integer || type == NSDataType.Real || type == NSDataType.Date || type == NSDataType.String || type == NSDataType.Data);
        if (canDeduplicate)
        {
            objectIndexes.TryGetValue(value, out index);
        }
        // A lookup miss leaves index at 0, so 0 means "write a new object".
        if (index != 0u)
        {
            return index;
        }
        // The offset is recorded and the index reserved before the content is written, because
        // writing an array or dictionary adds its children with later indexes.
        uint offset = (uint)(stream.Position - startPosition);
        uint newIndex = nextObjectIndex;
        offsets.Add(offset);
        nextObjectIndex++;
        if (canDeduplicate)
        {
            objectIndexes.Add(value, newIndex);
        }
        WriteObjectContent(value, type);
        return newIndex;
    }

    /// <summary>
    /// Packs a length below 15 into the marker's low nibble, e.g. 5 gives one byte marker|5. Longer
    /// or negative lengths set the nibble to 15 and follow with an integer object: 20 gives
    /// marker|15, Code16, then byte 20.
    /// </summary>
    private void WriteMarker(ByteCode marker, int length)
    {
        if (length >= 0 && length < 15)
        {
            marker = (ByteCode)(byte)((byte)marker | (byte)length);
            writer.Write((byte)marker);
        }
        else
        {
            marker = (ByteCode)(byte)((byte)marker | 15);
            writer.Write((byte)marker);
            WriteLength(length);
        }
    }

    private void WriteNull(object value)
    {
        ByteCode marker = ByteCode.Code0;
        writer.Write((byte)marker);
    }

    private void WriteBoolean(object value)
    {
        ByteCode marker = (bool)value ? ByteCode.Code9 : ByteCode.Code8;
        writer.Write((byte)marker);
    }

    /// <summary>
    /// Writes a length as an integer object: the Code16 marker with low nibble 0, 1 or 2 for a 1-,
    /// 2- or 4-byte value.
    /// </summary>
    private void WriteLength(int value)
    {
        ByteCode marker = ByteCode.Code16;
        switch (GetIntSize(value))
        {
            case 1:
                writer.Write((byte)marker);
                writer.Write((byte)value);
                break;
            case 2:
                marker = (ByteCode)(byte)((byte)marker | 1);
                writer.Write((byte)marker);
                writer.Write((short)value);
                break;
            case 4:
                marker = (ByteCode)(byte)((byte)marker | 2);
                writer.Write((byte)marker);
                writer.Write(value);
                break;
        }
    }

    /// <summary>
    /// The marker's low nibble is log2 of the value's byte width (0 to 4); a negative value gets
    /// width 8 and is written as a signed long.
    /// </summary>
    private void WriteSizedInteger(long value, ByteCode marker)
    {
        switch (GetIntSize(value))
        {
            case 1:
                writer.Write((byte)marker);
                writer.Write(Convert.ToByte(value));
                break;
            case 2:
                marker = (ByteCode)(byte)((byte)marker | 1);
                writer.Write((byte)marker);
                writer.Write(Convert.ToUInt16(value));
                break;
            case 4:
                marker = (ByteCode)(byte)((byte)marker | 2);
                writer.Write((byte)marker);
                writer.Write(Convert.ToUInt32(value));
                break;
            case 8:
                marker = (ByteCode)(byte)((byte)marker | 3);
                writer.Write((byte)marker);
                writer.Write(Convert.ToInt64(value));
                break;
            // The 16-byte form is 8 zero bytes followed by the 8-byte value.
            case 16:
                marker = (ByteCode)(byte)((byte)marker | 4);
                writer.Write((byte)marker);
                writer.Write(0ul);
                writer.Write(Convert.ToInt64(value));
                break;
            default:
                throw new InvalidDataException(StringTable.ReadString(351));
        }
    }

    /// <summary>
    /// Integers and UIDs share the sized encoding and differ only in the marker.
    /// </summary>
    private void WriteInteger(object value)
    {
        WriteSizedInteger(Convert.ToInt64(value), ByteCode.Code16);
    }

    private void WriteUid(object value)
    {
        WriteSizedInteger(Convert.ToInt64(value), ByteCode.Code128);
    }

    /// <summary>
    /// Single values are written as 4-byte floats, Double and Decimal as 8-byte doubles; any other
    /// type code writes nothing.
    /// </summary>
    private void WriteReal(object value)
    {
        ByteCode marker;
        switch (Type.GetTypeCode(value.GetType()))
        {
            case TypeCode.Single:
                marker = (ByteCode)0x22;
                writer.Write((byte)marker);
                writer.Write(Convert.ToSingle(value));
                break;
            case TypeCode.Double:
            case TypeCode.Decimal:
                marker = (ByteCode)0x23;
                writer.Write((byte)marker);
                writer.Write(Convert.ToDouble(value));
                break;
        }
    }

    /// <summary>
    /// Pure ASCII strings are written as UTF-8 bytes with their byte count; any char above 127
    /// switches the whole string to big-endian UTF-16.
    /// </summary>
    private void WriteString(object value)
    {
        string text = (string)value;
        if (IsUnicode(text))
        {
            byte[] bytes = Encoding.BigEndianUnicode.GetBytes(text);
            // The length is in 16-bit code units rather than bytes: "é" becomes 2 bytes and is
            // written with length 1.
            WriteMarker(ByteCode.Code96, bytes.Length / 2 + bytes.Length % 2);
            writer.Write(bytes);
        }
        else
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            WriteMarker(ByteCode.Code80, bytes.Length);
            writer.Write(bytes);
        }
    }

    private bool IsUnicode(string text)
    {
        foreach (char c in text)
        {
            if (c > 127)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The date is stored as a marker plus an 8-byte double of seconds from
    /// DateTimeUtils.ToEpoch2001.
    /// </summary>
    private void WriteDate(object value)
    {
        double seconds = DateTimeUtils.ToEpoch2001(Convert.ToDateTime(value));
        ByteCode marker = (ByteCode)(byte)((byte)ByteCode.Code48 | 3);
        writer.Write((byte)marker);
        writer.Write(seconds);
    }

    private void WriteData(object value)
    {
        byte[] data = (byte[])value;
        WriteMarker(ByteCode.Code64, data.Length);
        writer.Write(data);
    }

    /// <summary>
    /// Layout is marker, then Count references of objectRefSize bytes each, then the children.
    /// </summary>
    private void WriteArray(object value)
    {
        NSArray array = (NSArray)value;
        WriteMarker((ByteCode)0xA0, array.Count);
        long refsPosition = stream.Position;
        byte[] refs = new byte[array.Count * objectRefSize];
        // Skips over the reference block so children are written after it; the block is filled
        // once their indexes are known.
        stream.Position = refsPosition + refs.Length;
        int i = 0;
        foreach (object item in array)
        {
            uint index = AddObject(item);
            BEBitConverter.GetBytes(index, refs, i * objectRefSize, objectRefSize);
            i++;
        }
        // Seeks back to fill in the references, then returns to the end so the next object follows
        // the last child.
        long endPosition = stream.Position;
        stream.Position = refsPosition;
        writer.Write(refs);
        stream.Position = endPosition;
    }

    /// <summary>
    /// Layout is marker, then all key references, then all value references in the same order, then
    /// the key and value objects.
    /// </summary>
    private void WriteDictionary(object value)
    {
        NSDictionary dictionary = (NSDictionary)value;
        int count = dictionary.Count;
        WriteMarker(ByteCode.Code208, count);
        long refsPosition = stream.Position;
        byte[] keyRefs = new byte[count * objectRefSize];
        byte[] valueRefs = new byte[count * objectRefSize];
        stream.Position = refsPosition + keyRefs.Length + valueRefs.Length;
        // Sorting a copy keeps key i and value i paired while leaving the dictionary itself
        // unchanged.
        KeyValuePair<string, object>[] entries = CollectionHelper.ToArray<KeyValuePair<string, object>>((ICollection)dictionary);
        if (sortDictionaryKeys)
        {
            Array.Sort(entries, new NSDictionary.KeyComparer());
        }
        int i = 0;
        // Every key is added before any value, so keys get consecutive indexes ahead of the
        // values.
        foreach (KeyValuePair<string, object> entry in entries)
        {
            uint index = AddObject(entry.Key);
            BEBitConverter.GetBytes(index, keyRefs, i * objectRefSize, objectRefSize);
            i++;
        }
        i = 0;
        foreach (KeyValuePair<string, object> entry in entries)
        {
            uint index = AddObject(entry.Value);
            BEBitConverter.GetBytes(index, valueRefs, i * objectRefSize, objectRefSize);
            i++;
        }
        long endPosition = stream.Position;
        stream.Position = refsPosition;
        writer.Write(keyRefs);
        writer.Write(valueRefs);
        stream.Position = endPosition;
    }

    /// <summary>
    /// Equality used for deduplication: values of different plist types never match, so integer 1
    /// and real 1.0 stay separate objects.
    /// </summary>
    private class PlistValueComparer<T> : System.Collections.Generic.EqualityComparer<T>
    {
        public PlistValueComparer()
        {
        }

        public override bool Equals(T x, T y)
        {
            NSDataType xType = NSPropertyList.GetDataType(x);
            NSDataType yType = NSPropertyList.GetDataType(y);
            if (xType == yType)
            {
                switch (xType)
                {
                    // Byte arrays are compared by content rather than by reference.
                    case NSDataType.Data:
                        return ByteArrayHelper.ContentEquals(x as byte[], y as byte[]);
                    default:
                        return object.Equals(x, y);
                }
            }
            return false;
        }

        public override int GetHashCode(T obj)
        {
            return obj.GetHashCode();
        }
    }
}
}
