/*
 * Gives typed access to one artist record stored in a NodeContainer with the artist node
 * signature. Its header holds a count at offset 0, the Id at 4, the 8-byte PId at 8 and a type
 * byte at 16, all read and written in the stored byte order. The name is a child property reached
 * through a PropertyCollection over the same container. The public constructor wraps an already
 * parsed node, and the internal one builds a zero-filled header, fills Id, PId and name, and sets
 * the type byte to 2.
 */
using System;

namespace Syromex.iTunes
{
    /// <summary>
    /// 艺术家数据
    /// </summary>
    public class Artist : IItem
    {
        private NodeContainer _hohm;
        private Endian _endian;
        private PropertyCollection _properties;

        public Artist(INode node, Endian endian, int headlength)
        {
            _endian = endian;
            // ConvertNodeContainer yields the container under the artist signature; the byte order
            // is stored first and the property collection is then built over that container.
            _hohm = iTunesLibrary.ConvertNodeContainer(node, iTunesString.ARTISTNODE);
            _properties = new PropertyCollection(this._hohm, endian);
        }

        internal Artist(int artistId, ulong persistentId, string artistName, Endian endian, int headLength)
        {
            _endian = endian;
            // Fresh zero-filled buffer handed to the new container as its data.
            byte[] data = new byte[headLength];
            _hohm = new NodeContainer(iTunesString.ARTISTNODE, data);
            _properties = new PropertyCollection(this._hohm, _endian);
            Id = artistId;
            PId = persistentId;
            // Name is set only after _properties is built, since it writes through the collection.
            Name = artistName;
            // Every artist built by this constructor gets type byte 2, and because the setter is
            // private, outside callers can't change it.
            Type = 2;
        }

        /// <summary>
        /// 子数量（对于Artist固定为1）
        /// </summary>
        public int ChildCount
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(
                    this._hohm.Header,
                    0,
                    this._endian);
            }

            private set
            {
                EndianAwareBinaryWriter.WriteInt(
                    this._hohm.Header,
                    0,
                    value,
                    this._endian);
            }
        }

        /// <summary>
        /// 艺术家Id
        /// </summary>
        public int Id
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(
                    this._hohm.Header,
                    4,
                    this._endian);
            }

            private set
            {
                EndianAwareBinaryWriter.WriteInt(
                    this._hohm.Header,
                    4,
                    value,
                    this._endian);
            }
        }

        /// <summary>
        /// 8Bytes数字形式的id
        /// </summary>
        public ulong PId
        {
            get
            {
                return EndianAwareBinaryReader.ReadUInt64(
                    this._hohm.Header,
                    8,
                    this._endian);
            }

            private set
            {
                EndianAwareBinaryWriter.Write(
                    this._hohm.Header,
                    8,
                    value,
                    this._endian);
            }
        }

        /// <summary>
        /// 8Bytes字符串形式的id
        /// </summary>
        public string PersistentID
        {
            get
            {
                ulong pid = PId;
                // Hexadecimal text of PId, recomputed on each call.
                return pid.ToString(iTunesString.FORMAT_HEXADECIMEL);
            }
        }

        // <summary>
        // 类型（固定为2）
        // </summary>
        public byte Type
        {
            get
            {
                return this._hohm.Header[16];
            }

            private set
            {
                this._hohm.Header[16] = value;
            }
        }

        /// <summary>
        /// 艺术家Dots容器
        /// </summary>
        public INode Data
        {
            get 
            { 
                return this._hohm; 
            }
        }

        /// <summary>
        /// 节点列表
        /// </summary>
        public PropertyCollection Properties
        {
            get 
            { 
                return _properties; 
            }
        }

        /// <summary>
        /// 艺术家名
        /// </summary>
        public string Name
        {
            get
            {
                // The name is the property keyed by HohmKind.ArtisName, code 400.
                return this._properties.GetStringValue(HohmKind.ArtisName);
            }

            set
            {
                this._properties.SafeSetStringValue(HohmKind.ArtisName, value);
            }
        }
    }
}
