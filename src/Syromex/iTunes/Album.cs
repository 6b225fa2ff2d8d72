/*
 * Gives typed access to one album record held in a NodeContainer with the album node signature.
 * Fixed fields sit at byte offsets in the container's header and are read and written through the
 * endian-aware reader and writer in the stored byte order. The name, artist and feed URL strings
 * are child properties reached through a PropertyCollection built over the same container. An
 * Album either wraps a node already parsed from a library or builds a zero-filled header and fills
 * its fields. In both paths the byte order and the container must be set before the property
 * collection or any field setter is used.
 */
using System;

namespace Syromex.iTunes
{
    /// <summary>
    /// Album类，表示专栏数据
    /// Libarary.hohm数据的最直接轮样
    /// </summary>
    public class Album : IItem
    {
        // 存放该类的所有数据
        private NodeContainer _hohm;

        /// <summary>
        /// Byte order applied to every multi-byte header field; the single-byte fields at offsets
        /// 16, 17, 28 and 29 don't use it.
        /// </summary>
        private Endian _endian;

        // 存放该结点的属性,包含name,artist等
        private PropertyCollection _properties;

        /// <summary>
        /// Wraps an existing node: ConvertNodeContainer turns it into a container under the album
        /// signature, and the property collection is built over that same container, so header
        /// fields and strings live in one object.
        /// </summary>
        internal Album(INode node, Endian endian, int headlength)
        {
            _endian = endian;
            _hohm = iTunesLibrary.ConvertNodeContainer(node, iTunesString.ALBUMNODE);
            _properties = new PropertyCollection(this._hohm, _endian);
        }

        /// <summary>
        /// 默认的Album构造函数，用于创建Album数据
        /// </summary>
        /// <param name="albumId">专栏播放列表Id</param>
        /// <param name="persistentId">8Bytes数字形式的id</param>
        /// <param name="albumName">专栏名称</param>
        internal Album(
            int albumId, 
            ulong persistentId, 
            ulong trackPid,
            string albumName,
            Endian endian,
            string artist,
            string artist2,
            string feedURL, 
            int headLength)
        {
            _endian = endian;
            // A zero-filled buffer of headLength bytes is handed to the new container; the
            // accessors below read up to byte 29 of the header, so the header must hold at least
            // 30 bytes.
            byte[] data = new byte[headLength];
            _hohm = new NodeContainer(iTunesString.ALBUMNODE, data);
            _properties = new PropertyCollection(this._hohm, _endian);
            // Field setters run only after _properties exists, because Name, Artist, Artist2 and
            // FeedURL write through it, while Id, PId and TrackPid go straight into the header.
            Id = albumId;
            Name = albumName;
            PId = persistentId;
            TrackPid = trackPid;
            Artist = artist;
            Artist2 = artist2;
            FeedURL = feedURL;
        }

        /// <summary>
        /// 子数量（对于Album固定为1）
        /// </summary>
        public int ChildCount
        {
            get
            {
                // Header layout used by this class: int at 0, int Id at 4, 8-byte PId at 8, single
                // bytes at 16 and 17, a short at 18, 8-byte TrackPid at 20, Rating at 28 and Type
                // at 29.
                return EndianAwareBinaryReader.ReadInt32(
                    this._hohm.Header,
                    0,
                    _endian);
            }

            private set
            {
                EndianAwareBinaryWriter.WriteInt(
                    this._hohm.Header,
                    0,
                    value,
                    _endian);
            }
        }

        /// <summary>
        /// 专栏播放列表Id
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
        /// 8Bytes字符串形式的id
        /// </summary>
        public string PersistentID
        {
            get
            {
                // Formats the 8-byte PId with FORMAT_HEXADECIMEL; the string is rebuilt on each
                // call and has no setter of its own.
                ulong pid = PId;
                return pid.ToString(iTunesString.FORMAT_HEXADECIMEL);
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
                    _endian);
            }

            private set
            {
                EndianAwareBinaryWriter.Write(
                    this._hohm.Header,
                    8,
                    value,
                    _endian);
            }
        }

        public AlbumKind Kind
        {
            get
            {
                // Only bytes 2, 3 and 6 map to named kinds, so a stored 6 gives
                // iTunesUSubscription; any other byte, including 0 in a freshly built header,
                // reads as Unknown.
                switch (this._hohm.Header[16])
                {
                    case 2:
                        return AlbumKind.Normal;
                    case 3:
                        return AlbumKind.PodcastSubscription;
                    case 6:
                        return AlbumKind.iTunesUSubscription;
                    default:
                        return AlbumKind.Unknown;
                }
            }

            set
            {
                // Stores the enum's numeric value, so setting Unknown writes 0; every AlbumKind
                // value fits in a byte.
                this._hohm.Header[16] = (byte)value;
            }
        }

        /// <summary>
        /// 未知，对于Normal Album，等于1：
        /// 对于Podcast，等于3,
        /// 对于订阅的iTunes U，等于6
        /// </summary>
        public byte Unknown0x1F
        {
            get
            {
                // Raw byte at offset 17, returned and stored with no interpretation or check.
                return this._hohm.Header[17];
            }

            set
            {
                this._hohm.Header[17] = value;
            }
        }

        public short Unknown0x20
        {
            get
            {
                // Two-byte value at offset 18, read in the stored byte order.
                return EndianAwareBinaryReader.ReadInt16(this._hohm.Header, 18, _endian);
            }

            set
            {
                EndianAwareBinaryWriter.Write(this._hohm.Header, 18, value, _endian);
            }
        }

        public ulong TrackPid
        {
            get
            {
                // Eight-byte value covering header bytes 20 through 27, just below Rating at 28.
                return EndianAwareBinaryReader.ReadUInt64(this._hohm.Header, 20, _endian);
            }

            set
            {
                EndianAwareBinaryWriter.Write(this._hohm.Header, 20, value, _endian);
            }
        }

        /// <summary>
        /// 专辑评分:0-5（根据前期用CEi测试得出，不对，需扩大十倍）
        /// </summary>
        public byte Rating
        {
            get
            {
                // Returns the raw byte at offset 28 unscaled, and the setter accepts any byte
                // value without a range check.
                return this._hohm.Header[28];
            }

            set
            {
                this._hohm.Header[28] = value;
            }
        }
 
        // <summary>
        // 0数字专辑，1CD专辑
        // </summary>
        public byte Type
        {
            get
            {
                // Byte 29 is the highest header offset this class touches.
                return this._hohm.Header[29];
            }

            set
            {
                this._hohm.Header[29] = value;
            }
        }

        /// <summary>
        /// 专栏Dots容器
        /// </summary>
        public INode Data
        {
            get 
            { 
                // Exposes the container itself, so changes made through it or through this Album's
                // setters are seen by both.
                return _hohm; 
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
        /// 专栏名
        /// </summary>
        public string Name
        {
            get
            {
                // Strings are looked up by HohmKind code; the album properties use AlbumName 300,
                // AlbumNodeArtist 301, AlbumNodeArtist2 302 and AlbumFeedURL 305.
                return _properties.GetStringValue(HohmKind.AlbumName);
            }

            set
            {
                _properties.SafeSetStringValue(HohmKind.AlbumName, value);
            }
        }

        /// <summary>
        /// 专辑创建者1
        /// </summary>
        public string Artist
        {
            get
            {
                return _properties.GetStringValue(HohmKind.AlbumNodeArtist);
            }

            set
            {
                _properties.SafeSetStringValue(HohmKind.AlbumNodeArtist, value);
            }
        }

        /// <summary>
        /// 专辑创建者2
        /// </summary>
        public string Artist2
        {
            get
            {
                return _properties.GetStringValue(HohmKind.AlbumNodeArtist2);
            }

            set
            {
                _properties.SafeSetStringValue(HohmKind.AlbumNodeArtist2, value);
            }
        }
        
        /// <summary>
        /// 专辑播客url
        /// </summary>
        public string FeedURL
        {
            get
            {
                return _properties.GetStringValue(HohmKind.AlbumFeedURL);
            }

            set
            {
                _properties.SafeSetStringValue(HohmKind.AlbumFeedURL, value);
            }
        }
    }
}
