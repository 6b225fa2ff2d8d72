/*
 * Handles records with a 20-byte header: DotBase's 8-byte length-and-signature header followed by
 * a 12-byte block of three 32-bit values kept in the dot's endian. Parsing and writing chain
 * through the base class, so the 8-byte header is handled before each subclass deals with its own
 * bytes. ContentDot follows the block with raw payload sized from the stored length.
 * ContentDotContainer follows it with nested records read through DotsCollection, and keeps its
 * second value equal to its child count.
 */
using System.IO;
using System;

namespace Syromex.iTunes
{
	public abstract class ContentDotBase: DotBase, IContent
	{
        const int SIZEOF_CONTENT_HEADER = 20;
        /// <summary>
        /// Backing store for Unknown1, Unknown2 and Unknown3 at offsets 0, 4 and 8. MyParse
        /// replaces the whole array, so values set before parsing are lost.
        /// </summary>
        byte[] ContainerHeader;

        public ContentDotBase(Endian endian): base (endian)
        {
            ContainerHeader = new byte[12];
        }

        public ContentDotBase(String signature, int unknown1, int unknown2, int unknown3, Endian endian)
            : base(signature, endian)
        {
            ContainerHeader = new byte[12];

            Unknown1 = unknown1;
            Unknown2 = unknown2;
            Unknown3 = unknown3;
        }

        protected override bool MyParse(BinaryReader reader)
		{
            bool res = base.MyParse(reader);
            if (!res)
                return (false);

            // Runs after base.MyParse, so the stream is already past the 8-byte header.
            ContainerHeader = reader.ReadBytes(12);

            return (true);
		}

        protected override bool MyWrite(BinaryWriter writer)
        {
            bool res = base.MyWrite(writer);
            if (!res)
                return (false);

            // Order mirrors MyParse: the base header first, then this block, then whatever a
            // subclass writes.
            writer.Write(ContainerHeader);
                        
            return (true);
        }

        public int Unknown1
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(ContainerHeader, 0, endian);
            }

            set
            {                
                EndianAwareBinaryWriter.WriteInt(ContainerHeader, 0, value, endian);                
            }
        }

        public int Unknown2
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(ContainerHeader, 4, endian);
            }

            set
            {                
                EndianAwareBinaryWriter.WriteInt(ContainerHeader, 4, value, endian);
            }
        }

        public int Unknown3
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(ContainerHeader, 8, endian);
            }

            set
            {
                EndianAwareBinaryWriter.WriteInt(ContainerHeader, 8, value, endian);
            }
        }

        /// <summary>
        /// DotBase.DataLength subtracts this size, so a stored total of 120 gives a DataLength of
        /// 100.
        /// </summary>
        public override int HeaderLength
        {
            get
            {
                return SIZEOF_CONTENT_HEADER;
            }
        }
    }

    public class ContentDot: ContentDotBase
    {
        /// <summary>
        /// Payload after the 20-byte header. It is an empty array after parsing a record whose
        /// total is 20 or less.
        /// </summary>
        byte [] dataSegment;

        public ContentDot(Endian endian) : base(endian)
        {
        }

        public ContentDot(String signature, int unknown1, int unknown2, int unknown3, byte [] data, Endian endian)
            : base(signature, unknown1, unknown2, unknown3, endian)
        {
            Data = data;
        }

        protected override bool MyParse(BinaryReader reader)
        {
            bool res = base.MyParse(reader);
            if (!res)
                return false;

            if (length > HeaderLength)
            {
                long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
                // Compares against the bytes left in the stream, so a length past the end throws
                // InvalidDataException instead of producing a short read.
                if ((long)length - HeaderLength > remaining)
                    throw new InvalidDataException(
                        $"Chunk length [{length}] at [0x{Offset:x6}] exceeds the remaining data"
                    );

                dataSegment = reader.ReadBytes(length - HeaderLength);
            }
            else
                dataSegment = new byte[0];
            
            return (true);
        }

        protected override bool MyWrite(BinaryWriter writer)
        {
            bool res = base.MyWrite(writer);
            if (!res)
                return false;

            // The payload size already went into the header through DataLength when DotBase.Write
            // ran.
            if (dataSegment != null && dataSegment.Length > 0)
                writer.Write(dataSegment);

            return (true);
        }

        public byte[] Data
        {
            get
            {
                return dataSegment;
            }

            set
            {
                // Assigning an array also sets the stored total: 100 bytes store 120, and an empty
                // array stores 0. Assigning null leaves the stored length unchanged.
                dataSegment = value;

                if (value != null)
                    DataLength = dataSegment.Length;                    
            }
        }

        public override int DataLength
        {
            get
            {
                return base.DataLength;
            }

            protected set
            {
                base.DataLength = value;
            }
        }
    }    

    public class ContentDotContainer : ContentDotBase, IDotContainer
    {
        DotsCollection _Children;

        public ContentDotContainer(Endian endian)
            : base(endian)
        {
            _Children = new DotsCollection(this);
        }

        /// <summary>
        /// Unknown2 starts at 0 and then follows the child count through OnDotAdd and OnDotRemoved.
        /// </summary>
        public ContentDotContainer(String signature, int unknown1, int unknown3, Endian endian)
            : base(signature, unknown1, 0, unknown3, endian)
        {
            _Children = new DotsCollection(this);
        }

        protected override bool MyParse(BinaryReader reader)
        {
            bool res = base.MyParse(reader);
            if (!res)
                return false;

            // Children fill the stored total minus the 20-byte header, so a total of 220 leaves
            // 200 bytes.
            return _Children.Parse(reader, length - HeaderLength, endian);
        }

        protected override bool MyWrite(BinaryWriter writer)
        {
            bool res = base.MyWrite(writer);
            if (!res)
                return false;

            return _Children.Write(writer);
        }

        public DotsCollection Children
        {
            get
            {
                return _Children;
            }
        }

        /// <summary>
        /// Called after the list changes, so Count already reflects the removal.
        /// </summary>
        void IDotContainer.OnDotRemoved(IDot dot)
        {
            Unknown2 = _Children.Count;
        }

        void IDotContainer.OnDotAdd(IDot dot)
        {
            Unknown2 = _Children.Count;
        }

        /// <summary>
        /// Recomputed from the children on each call, and DotBase.Write uses it for the stored
        /// length. Children of 28 and 40 bytes give 68.
        /// </summary>
        public override int DataLength
        {
            get
            {
                int len = 0;

                foreach (IDot item in _Children)
                {
                    len += item.HeaderLength + item.DataLength;
                }

                return len;
            }
        }
    }
}
