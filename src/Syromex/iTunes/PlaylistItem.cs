/*
 * Wraps one playlist-item node and exposes its fixed-size binary header as typed properties, while
 * its title lives in a property collection built over the same node container. Every header
 * accessor reads or writes the container's Header bytes at a fixed offset, using the byte order
 * stored at construction. An item comes either from an existing node or from a fresh, zero-filled
 * 72-byte header whose fields are then written through the setters. Data hands back the underlying
 * container, so changes made here are visible to whoever holds that node.
 */
namespace Syromex.iTunes
{
    using System;
    using System.Xml.Serialization;
    using ICSharpCode.SharpZipLib.Zip;

    public class PlaylistItem
    {
        /// <summary>
        /// Holds the Header bytes that every accessor and the property collection work on.
        /// </summary>
        private NodeContainer _NodeContainer;

        private PropertyCollection _PropertyCollection;

        /// <summary>
        /// Byte order passed to each header read and write; it must be set before any accessor
        /// runs.
        /// </summary>
        private Endian _Endian;

        public PlaylistItem(INode node, Endian endian)
        {
            _Endian = endian;
            // The container comes from iTunesLibrary.ConvertNodeContainer with the playlist-item
            // node name, and the title collection is built over it.
            _NodeContainer = iTunesLibrary.ConvertNodeContainer(node, iTunesString.PLAYLISTITEMNODE);
            _PropertyCollection = new PropertyCollection(_NodeContainer, endian);
        }

        public PlaylistItem(int id, UInt64 pid, int trackId, int order, string name, Endian endian)
        {
            _Endian = endian;
            // The 72 bytes cover the whole layout: int fields at 0 to 24, 28 hex bytes at 28 to
            // 55, the UInt64 at 56, and ints at 64 and 68, which end at 72. Fields the constructor
            // never sets, such as ChildCount and ParentId, stay 0.
            byte[] item0RawData = new byte[72];
            _NodeContainer = new NodeContainer(iTunesString.PLAYLISTITEMNODE, item0RawData);

            // The collection must exist before Name is assigned below.
            _PropertyCollection = new PropertyCollection(_NodeContainer, endian);

            this.Id = id;

            this.Pid = pid;
            this.TrackId = trackId;
            this.Order = order;
            // Name is set last. A non-empty name also writes PlaylistType, so that field ends up
            // set as a side effect.
            this.Name = name;
        }
        private string GetHex(int offset, int length)
        {
            return Util.BytesToHexString(_NodeContainer.Header, offset, length);
        }

        /// <summary>
        /// The decoded byte count must equal length, for example 28 for Item1. Otherwise it throws
        /// InvalidOperationException before anything is copied, so the header is never partly
        /// overwritten.
        /// </summary>
        private void SetHex(int offset, int length, string hex)
        {
            byte[] values = Util.StringToHexBytes(hex);
            if (values.Length != length)
            {
                throw new InvalidOperationException();
            }
            Array.Copy(values, 0, _NodeContainer.Header, offset, length);
        }
        /// <summary>
        /// The setter is private, so outside code can read this count but cannot change it.
        /// </summary>
        public int ChildCount
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(_NodeContainer.Header, 0, _Endian);
            }
            private set
            {
                EndianAwareBinaryWriter.WriteInt(_NodeContainer.Header, 0, value, _Endian);
            }
        }
        public int Id
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(_NodeContainer.Header, 4, _Endian);
            }
            set
            {
                EndianAwareBinaryWriter.WriteInt(_NodeContainer.Header, 4, value, _Endian);
            }
        }
        public int ParentId
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(_NodeContainer.Header, 8, _Endian);
            }
            set
            {
                EndianAwareBinaryWriter.WriteInt(_NodeContainer.Header, 8, value, _Endian);
            }
        }
        public int TrackId
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(_NodeContainer.Header, 12, _Endian);
            }
            set
            {
                EndianAwareBinaryWriter.WriteInt(_NodeContainer.Header, 12, value, _Endian);
            }
        }
        internal int PlaylistType
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(_NodeContainer.Header, 16, _Endian);
            }
            set
            {
                EndianAwareBinaryWriter.WriteInt(_NodeContainer.Header, 16, value, _Endian);
            }
        }
        public int Order
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(_NodeContainer.Header, 20, _Endian);
            }
            set
            {
                EndianAwareBinaryWriter.WriteInt(_NodeContainer.Header, 20, value, _Endian);
            }
        }
        internal int Bit0
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(_NodeContainer.Header, 24, _Endian);
            }
            set
            {
                EndianAwareBinaryWriter.WriteInt(_NodeContainer.Header, 24, value, _Endian);
            }
        }
        internal string Item1
        {
            get
            {
                return GetHex(28, 28);
            }
            set
            {
                SetHex(28, 28, value);
            }
        }
        /// <summary>
        /// This 8-byte value at offset 56 is read and written with the same byte order as the int
        /// fields.
        /// </summary>
        public UInt64 Pid
        {
            get
            {
                return EndianAwareBinaryReader.ReadUInt64(_NodeContainer.Header, 56, _Endian);
            }
            set
            {
                EndianAwareBinaryWriter.Write(_NodeContainer.Header, 56, value, _Endian);
            }
        }
        internal int Item2
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(_NodeContainer.Header, 64, _Endian);
            }
            set
            {
                EndianAwareBinaryWriter.WriteInt(_NodeContainer.Header, 64, value, _Endian);
            }
        }
        internal int Item3
        {
            get
            {
                return EndianAwareBinaryReader.ReadInt32(_NodeContainer.Header, 68, _Endian);
            }
            set
            {
                EndianAwareBinaryWriter.WriteInt(_NodeContainer.Header, 68, value, _Endian);
            }
        }
        /// <summary>
        /// Returns the live container itself, so edits made through this object show up in it.
        /// </summary>
        public INode Data
        {
            get
            {
                return _NodeContainer;
            }
        }
        public string Name
        {
            get
            {
                return _PropertyCollection.GetStringValue(HohmKind.PlaylistItemTitle);
            }
            set
            {
                // A null or empty name leaves PlaylistType as it was and still goes to
                // SafeSetStringValue.
                if (!string.IsNullOrEmpty(value))
                {
                    this.PlaylistType = 0x01000000;
                }
                _PropertyCollection.SafeSetStringValue(HohmKind.PlaylistItemTitle, value);
            }
        }
        public PropertyCollection Properties
        {
            get
            {
                return _PropertyCollection;
            }
        }
    }
}
