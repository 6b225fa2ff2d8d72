/*
 * Provides the 8-byte header shared by all records: a 32-bit total length at offset 0 and a
 * signature at offset 4, both in the record's endian. Parse captures the header and then passes
 * the stream to the virtual MyParse. Write refreshes the length from DataLength, emits the header
 * and then calls MyWrite, so subclasses only handle what follows the header.
 */
using System.IO;
using System;

namespace Syromex.iTunes
{
    public abstract class DotBase: IDot
    {
        long dataOffset;
        String signature;
        protected Endian endian;
        /// <summary>
        /// Created by the signature constructor or by Parse. With the endian-only constructor,
        /// header accessors need Parse to run first.
        /// </summary>
        byte[] HeaderBuffer;        

        public DotBase(Endian endian)
        {
            this.endian = endian;
        }

        public DotBase(String signature, Endian endian): this(endian)
        {
            HeaderBuffer = new byte [8];
            Signature = signature;
        }

        public bool Parse(BinaryReader reader)
        {
            // Taken before any bytes are read, so Offset is the start of the header.
            dataOffset = reader.BaseStream.Position;

            HeaderBuffer = reader.ReadBytes(8);                        
            signature = Util.ReadSignature(HeaderBuffer, 4, endian);            
            
            return MyParse(reader);
        }

        protected virtual bool MyParse(BinaryReader reader)
        {
            return (true);
        }

        public bool Write(BinaryWriter writer)
        {
            // A record with no payload stores 0 as its length rather than its header size.
            int length = DataLength;
            if (length > 0)
            {
                length += HeaderLength;
            }
            else
                length = 0;

            EndianAwareBinaryWriter.WriteInt(HeaderBuffer, 0, length, endian);

            writer.Write(HeaderBuffer);
            return MyWrite(writer);  
        }

        protected virtual bool MyWrite(BinaryWriter writer)
        {
            return (true);
        }

        public long Offset
        {
            get
            {
                return dataOffset;
            }
        }

        public String Signature 
        {
            get
            {
                return signature;
            }

            internal set
            {                
                signature = value;
                Util.WriteSignature(HeaderBuffer, 4, signature, endian);
            }
        }       

        public virtual int HeaderLength
        {
            get
            {
                return 8;
            }
        }

        /// <summary>
        /// Converts the stored total to payload size by subtracting HeaderLength, which subclasses
        /// may enlarge. A stored 0 stays 0 instead of turning negative.
        /// </summary>
        public virtual int DataLength
        {
            get
            {
                int val = EndianAwareBinaryReader.ReadInt32(HeaderBuffer, 0, endian);
                if (val == 0)
                    return (0);
                else
                    return val - HeaderLength;
            }

            protected set 
            {
                // This is the reverse of the getter: a payload of 100 under an 8-byte header
                // stores 108.
                if (value == 0)
                    EndianAwareBinaryWriter.WriteInt(HeaderBuffer, 0, 0, endian);
                else
                    EndianAwareBinaryWriter.WriteInt(HeaderBuffer, 0, value + HeaderLength, endian);
            }
        }

        /// <summary>
        /// The raw stored total, header included. Subclasses use it to size what they read.
        /// </summary>
        protected int length
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(HeaderBuffer, 0, endian);
            }
        }
    }
}
