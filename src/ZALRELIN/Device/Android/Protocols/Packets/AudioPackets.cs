/*
 * XML-serialized audio types: AudioQuery sends one AudioNode with an action under the audio
 * namespace, and AudioResponse reads repeated audio elements into an array.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using App.Sms;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Request
    public class AudioQuery : IQQuery
    {
        public MediaAction action;
        /// <summary>
        /// Written as an audio element, the same name AudioResponse reads, so AudioNode serves both
        /// directions.
        /// </summary>
        [XmlElement("audio")]
        public AudioNode items;
        public AudioQuery(MediaAction action, AudioNode items)
            : base(EmbeddedStrings.DecodeString(5564))
        {
            this.action = action;
            this.items = items;
        }
    }
    #endregion

    #region Response
    public class AudioResponse : IQResponse
    {
        [XmlElement("audio")]
        public AudioNode[] items;
    }
    #endregion

    #region Data
    [XmlRoot("audio")]
    public class AudioNode
    {
        /// <summary>
        /// Serialized as an id attribute rather than as a child element.
        /// </summary>
        [XmlAttribute("id")]
        public int id;
        public string name;
        public string path;
        /// <summary>
        /// Zero is declared as the serialization default for size; filesize beside it has no such
        /// attribute.
        /// </summary>
        [DefaultValue(0)]
        public long size;
        public long filesize;
        [DefaultValue(0d)]
        public double duration;
        [DefaultValue(0), XmlElement("addtime")]
        public long addtime;
        [DefaultValue(0)]
        public long lastmodified;
        /// <summary>
        /// Category nodes hold their id as an attribute and their name as the element text.
        /// </summary>
        public MediaCategoryNode album;
        public MediaCategoryNode artist;
        public MediaCategoryNode genre;
        [DefaultValue(0)]
        public int year;

        public string mimetype;
    }
    #endregion
}
