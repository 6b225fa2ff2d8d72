/*
 * Represents a record with only the 8-byte header, whose body is a run of nested records parsed
 * and written through DotsCollection. Its length is summed from the children whenever it is needed
 * rather than kept on its own.
 */
using System;
using System.IO;

namespace Syromex.iTunes
{
    public class DotContainer : DotBase, IDotContainer
    {
        DotsCollection _Children;

        public DotContainer(String signature, Endian endian): base (signature, endian)
        {
            _Children = new DotsCollection(this);    
        }

        public DotContainer(Endian endian): base (endian)
        {
            _Children = new DotsCollection(this);
        }

        protected override bool MyParse(BinaryReader reader)
        {
            bool res = base.MyParse(reader);
            if (!res)
                return (false);

            // Children occupy the stored total minus the 8 header bytes.
            return _Children.Parse(reader, length - HeaderLength, endian);
        }

        protected override bool MyWrite(BinaryWriter writer)
        {
            bool res = base.MyWrite(writer);
            if (!res)
                return (false);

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
        /// No header field here tracks the child count, so add and remove notifications do nothing.
        /// </summary>
        void IDotContainer.OnDotRemoved(IDot dot)
        {            
        }

        void IDotContainer.OnDotAdd(IDot dot)
        {            
        }

        /// <summary>
        /// Each child adds its header plus payload, and DotBase.Write stores this sum as the
        /// length.
        /// </summary>
        public override int DataLength
        {
            get
            {
                int count = 0;

                foreach (IDot dot in Children)
                    count += dot.HeaderLength + dot.DataLength;

                return count;
            }
        }
    }
}
