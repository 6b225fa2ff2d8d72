/*
 * Holds a span of bytes that NodeHelper could not match to a known signature and writes them back
 * unchanged, unless a WriteEvent handler takes over.
 */
namespace Syromex.iTunes
{
    using System.IO;

    public class UnknownNode : INode
    {
        private byte[] _data = null;
        private long _Offset;

        public UnknownNode()
        {
        }
        public UnknownNode(byte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Clamps length to the range from zero to the bytes left in the stream, so a short stream
        /// yields a shorter Data.
        /// </summary>
        public bool Parse(BinaryReader reader, long length)
        {
            _Offset = reader.BaseStream.Position;
            long realLength = reader.BaseStream.Length - _Offset;
            if (length > realLength) length = realLength;
            if (length < 0) length = 0;
            _data = reader.ReadBytes((int)length);
            return true;
        }

        public bool Write(BinaryWriter writer)
        {
            onWriting(new WriteEventArgs(writer));
            return true;
        }

        /// <summary>
        /// A subscribed handler replaces the stored bytes entirely: Data is written only when
        /// WriteEvent has no handlers.
        /// </summary>
        protected virtual void onWriting(WriteEventArgs e)
        {
            if (this.WriteEvent != null)
                this.WriteEvent(this, e);
            else if (null != _data)
                e.Writer.Write(_data);
        }



        public long Offset { get { return _Offset; } }
        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Zero when there is no data, which makes NodesCollection.Parse stop reading children.
        /// </summary>
        public int Size
        {
            get
            {
                if (null != _data)
                    return _data.Length;
                else
                    return 0;
            }
        }

        public event WriteEventHandler WriteEvent;
    }
}
