using System.Collections;
using System.Collections.Generic;

namespace Syromex.iTunes
{
    /// <summary>
    /// A playlist record. Its "hohm" children hold the title and the smart criteria, and its
    /// playlist item children are the entries. The header keeps the property count at offset 0,
    /// the 64-bit Id at 8, the master flag byte at 16 and the distinguished kind at 20.
    /// </summary>
    public class Playlist : IItem
    {
        private NodeContainer _data;
        private Endian _endian;
        private PropertyCollection _properties;
        private PlaylistItemCollection _items;

        internal Playlist(INode node, Endian endian, int headLength)
        {
            _endian = endian;
            _data = iTunesLibrary.ConvertNodeContainer(node, iTunesString.PLAYLISTNODE);
            _properties = new PropertyCollection(_data, endian);
            _items = new PlaylistItemCollection(_data, endian);
        }

        /// <summary>
        /// Builds a new, empty playlist on a zeroed header of headLength bytes.
        /// </summary>
        internal Playlist(ulong id, string name, Endian endian, int headLength)
        {
            _endian = endian;
            _data = new NodeContainer(iTunesString.PLAYLISTNODE, new byte[headLength]);
            _properties = new PropertyCollection(_data, endian);
            _items = new PlaylistItemCollection(_data, endian);
            Id = id;
            Name = name;
        }

        public ulong Id
        {
            get { return EndianAwareBinaryReader.ReadUInt64(_data.Header, 8, _endian); }
            private set { EndianAwareBinaryWriter.Write(_data.Header, 8, value, _endian); }
        }

        public string Name
        {
            get { return _properties.GetStringValue(HohmKind.PlaylistTitle); }
            private set { _properties.SafeSetStringValue(HohmKind.PlaylistTitle, value); }
        }

        public bool IsMaster
        {
            get { return _data.Header[16] != 0; }
        }

        /// <summary>
        /// 0 for a playlist that is not built in; otherwise a PlaylistKind from Music on.
        /// </summary>
        public int DistinguishedKind
        {
            get { return EndianAwareBinaryReader.ReadInt32(_data.Header, 20, _endian); }
        }

        /// <summary>
        /// Master for the master playlist, the distinguished kind of a built-in playlist, Smart for
        /// one with smart criteria, and Common for the rest.
        /// </summary>
        public PlaylistKind Kind
        {
            get
            {
                if (IsMaster)
                    return PlaylistKind.Master;
                if (DistinguishedKind != 0)
                    return (PlaylistKind)DistinguishedKind;
                if (_properties.Contains(HohmKind.SmartCriteria))
                    return PlaylistKind.Smart;
                return PlaylistKind.Common;
            }
        }

        public PlaylistItemCollection Items
        {
            get { return _items; }
        }

        public INode Data
        {
            get { return _data; }
        }
    }

    /// <summary>
    /// The entries of one playlist, in the order of its children. Removing an entry also removes
    /// its record from the playlist, so a saved library no longer holds it.
    /// </summary>
    public class PlaylistItemCollection : IEnumerable
    {
        private NodeContainer _container;
        private List<PlaylistItem> _list = new List<PlaylistItem>();

        internal PlaylistItemCollection(NodeContainer container, Endian endian)
        {
            _container = container;
            foreach (INode node in container.Children)
            {
                NodeContainer child = node as NodeContainer;
                if (child != null && child.Signature == iTunesString.PLAYLISTITEMNODE)
                    _list.Add(new PlaylistItem(child, endian));
            }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public PlaylistItem this[int index]
        {
            get { return _list[index]; }
        }

        public bool Remove(PlaylistItem item)
        {
            _container.Children.Remove(item.Data);
            return _list.Remove(item);
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }
}
