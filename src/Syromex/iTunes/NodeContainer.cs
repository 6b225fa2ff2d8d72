/*
 * Reads and writes a node that carries a signature, a header block and a list of child nodes,
 * forming the container layer of a tree parsed from a binary stream. Parse expects the caller to
 * have already read the signature. It reads the header length and size fields, keeps the header
 * bytes, and hands the rest to NodesCollection.Parse, which builds each child through
 * NodeHelper.Parse. Write mirrors this layout but recomputes the size from the current children,
 * so edits to the tree change the written size fields. Adds and removals made through
 * NodesCollection are reported as NodeAdded and NodeRemoved events on the owning container.
 */
namespace Syromex.iTunes
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    public class NodeContainer : INode
    {
        /// <summary>
        /// Bytes taken by the signature, header length and size fields that come before the header
        /// block; Header holds only what follows them.
        /// </summary>
        public const int HEAD_LENGTH = 12;

        private string m_strSignature = null;
        private byte[] m_chHeader = null;
        /// <summary>
        /// Stream position recorded at the start of Parse, which is just after the signature the
        /// caller already consumed.
        /// </summary>
        private long _Offset;

        private NodesCollection m_Children;

        public NodeContainer()
        {
            m_Children = new NodesCollection(this);
        }

        public NodeContainer(string signature, byte[] header)
        {
            this.m_strSignature = signature;
            this.m_chHeader = header;
            m_Children = new NodesCollection(this);
        }

        public bool Parse(BinaryReader reader, long length)
        {
            _Offset = reader.BaseStream.Position;
            // Starts at 4 to count the signature; after the two fields below it reaches 12,
            // matching HEAD_LENGTH.
            int nReadLength = HEAD_LENGTH - 8;
            // The header length on disk includes the 12 fixed bytes, and noSize covers the whole
            // node, including header and children.
            UInt32 nHeaderLength = reader.ReadUInt32();
            nReadLength += 4;
            UInt32 noSize = reader.ReadUInt32();
            nReadLength += 4;
            long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
            // Rejects a header length smaller than the fixed fields, or one whose extra bytes
            // would run past the stream end, before ReadBytes is given that count.
            if (nHeaderLength < nReadLength || (long)nHeaderLength - nReadLength > remaining)
                throw new ItlException("Invalid node header length.");
            // Example: a header length of 144 gives 132 header bytes and leaves nReadLength at
            // 144.
            this.m_chHeader = reader.ReadBytes((int)(nHeaderLength - nReadLength));
            nReadLength += m_chHeader.Length;
            // Children get the smaller of what the caller allows and what the node's own size
            // field leaves; with size 200 and header length 144, that is at most 56 bytes.
            m_Children.Parse(reader, Math.Min(length - nReadLength, (long)noSize - (long)nHeaderLength));
            return true;


        }
        /// <summary>
        /// Emits the same layout Parse reads: signature, header length, total size, header bytes,
        /// then each child in list order.
        /// </summary>
        public bool Write(BinaryWriter writer)
        {
            Util.WriteSignature(writer, this.Signature);
            // Both length fields are recomputed as ints here rather than copied from the values
            // read by Parse.
            writer.Write(NodeContainer.HEAD_LENGTH + m_chHeader.Length);
            writer.Write(Size);
            writer.Write(this.m_chHeader);
            m_Children.Write(writer);

            return true;
        }

        protected virtual void onNodeAdded(INode node)
        {
            if (NodeAdded != null)
                NodeAdded(this, new NodeEventArgs(node));
        }
        protected virtual void onNodeRemoved(INode node)
        {
            if (NodeRemoved != null)
                NodeRemoved(this, new NodeEventArgs(node));
        }

        public String Signature
        {
            get { return this.m_strSignature; }
            internal set { this.m_strSignature = value; }
        }

        public byte[] Header
        {
            get { return m_chHeader; }
            set { this.m_chHeader = value; }
        }

        public long Offset { get { return _Offset; } }

        /// <summary>
        /// Example: a 132-byte header and children of sizes 20 and 30 give 12 + 132 + 50 = 194.
        /// Child containers sum their own children in turn, so each read walks the whole subtree.
        /// </summary>
        public int Size
        {
            get
            {
                int size = HEAD_LENGTH + this.m_chHeader.Length;
                INode node;
                foreach (object o in Children)
                {
                    node = (INode)o;
                    size += node.Size;
                }
                return size;
            }
        }

        public NodesCollection Children
        {
            get { return m_Children; }
        }

        /// <summary>
        /// Ordered child list of a container; it keeps a reference to its parent so Add and Remove
        /// can raise the parent's events.
        /// </summary>
        public class NodesCollection : ICollection
        {
            List<INode> m_lstNodes;
            NodeContainer m_parent;

            internal NodesCollection(NodeContainer parent)
            {
                m_parent = parent;
                m_lstNodes = new List<INode>();
            }

            /// <summary>
            /// Reads children until their summed Size reaches length; a null node or one with Size
            /// of zero or less ends the loop, since it would not advance len.
            /// </summary>
            internal bool Parse(BinaryReader reader, long length)
            {
                int len = 0;
                while (len < length)
                {
                    INode node = NodeHelper.Parse(reader, length);

                    if (node == null || node.Size <= 0)
                        break;

                    // len counts the recomputed Size of each child, not a size field read from the
                    // stream.
                    len += node.Size;
                    m_lstNodes.Add(node);
                }
                return true;
            }

            public bool Write(BinaryWriter writer)
            {
                foreach (INode node in m_lstNodes)
                {
                    NodeHelper.Write(writer, node);
                }
                return true;
            }

            /// <summary>
            /// Always returns true; the list is not checked first, so the same node can be added
            /// twice.
            /// </summary>
            public bool Add(INode value)
            {
                m_lstNodes.Add(value);

                m_parent.onNodeAdded(value);

                return true;
            }

            public bool Contains(INode value)
            {
                return this.m_lstNodes.Contains(value);
            }

            /// <summary>
            /// Drops all children without raising NodeRemoved.
            /// </summary>
            public void Clear()
            {
                m_lstNodes.Clear();
            }

            /// <summary>
            /// NodeRemoved is raised even when value was not in the list; the return value tells
            /// whether anything was removed.
            /// </summary>
            public bool Remove(INode value)
            {
                bool result = m_lstNodes.Remove(value);
                m_parent.onNodeRemoved(value);
                return result;
            }

            /// <summary>
            /// Unlike Remove, raises no event.
            /// </summary>
            public void RemoveAt(int index)
            {
                m_lstNodes.RemoveAt(index);
            }

            public INode this[int index]
            {
                get
                {
                    return (INode)m_lstNodes[index];
                }
            }

            public void CopyTo(Array array, int index)
            {
                ((ICollection)m_lstNodes).CopyTo(array, index);
            }

            public int Count
            {
                get { return m_lstNodes.Count; }
            }

            public bool IsSynchronized
            {
                get { return ((ICollection)m_lstNodes).IsSynchronized; }
            }

            public object SyncRoot
            {
                get { return ((ICollection)m_lstNodes).SyncRoot; }
            }

            public IEnumerator GetEnumerator()
            {
                return m_lstNodes.GetEnumerator();
            }
        };

        public event NodeEventHandler NodeAdded;
        public event NodeEventHandler NodeRemoved;
    }
}
