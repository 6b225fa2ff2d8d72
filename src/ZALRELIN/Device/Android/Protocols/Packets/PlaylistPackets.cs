/*
 * Playlist types: PlaylistQuery sends one PlaylistNode with an action under the playlist
 * namespace, and PlaylistResponse reads repeated playlist elements. Each node holds its id and
 * oldid as attributes, a name, and a members array. MediaRequests.GetPlaylists fetches the list
 * with a plain query under the same namespace.
 */
using System.Xml.Serialization;
using App.Sms;
using System.ComponentModel;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Request
    public class PlaylistQuery : IQQuery
    {
        public MediaAction action;
        [XmlElement("playlist")]
        public PlaylistResponse.PlaylistNode item;
        public PlaylistQuery(MediaAction action, PlaylistResponse.PlaylistNode item)
            : base(EmbeddedStrings.DecodeString(5547))
        {
            this.action = action;
            this.item = item;
        }
    }
    #endregion

    #region Response
    public class PlaylistResponse : IQResponse
    {
        //当值为 query, get, del, modify 时返回
        [XmlElement("playlist")]
        public PlaylistNode[] items;
        /// <summary>
        /// 返回的播放列表
        /// </summary>
        public class PlaylistNode
        {
            [XmlAttribute]
            public int id;
            /// <summary>
            /// An attribute with zero declared as its serialization default.
            /// </summary>
            [DefaultValue(0), XmlAttribute]
            public int oldid;
            public string name;
            /// <summary>
            /// XmlArrayItem wraps the entries in a members element with one item element each; for
            /// example, an item with order attribute 1 and text 42 reads as order 1, mediaid 42.
            /// </summary>
            [XmlArrayItem(ElementName = "item")]
            public PlaylistItemNode[] members;
        }
    }
    #endregion

    #region Data
    public class PlaylistItemNode : DataSubNode
    {
        [XmlAttribute]
        public int order;
        /// <summary>
        /// XmlText takes the media id from the item's body.
        /// </summary>
        [XmlText]
        public int mediaid;
    }
    #endregion
}
