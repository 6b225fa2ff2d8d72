/*
 * Video types: VideoQuery sends one VideoNode with an action under the video namespace, and
 * VideoResponse reads repeated video elements into an array. VideoNode serves both directions, and
 * MediaRequests.GetVideoPage uses the same namespace.
 */
using System.Xml.Serialization;
using App.Sms;
using System.ComponentModel;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Request
    public class VideoQuery : IQQuery
    {
        public MediaAction action;
        [XmlElement("video")]
        public VideoNode item;
        public VideoQuery(MediaAction action, VideoNode item)
            : base(EmbeddedStrings.DecodeString(5347))
        {
            this.action = action;
            this.item = item;
        }
    }
    #endregion

    #region Response
    /// <summary>
    /// XmlRoot names the response root video, and each item is also a video element.
    /// </summary>
    [XmlRoot("video")]
    public class VideoResponse : IQResponse
    {
        [XmlElement("video")]
        public VideoNode[] items;
    }
    #endregion

    #region Data
    public class VideoNode
    {
        [XmlAttribute("id")]
        public int id;
        public string name;
        public string path;
        /// <summary>
        /// Zero is declared as the serialization default, as for addtime, lastmodified and size.
        /// </summary>
        [DefaultValue(0d)]
        public double duration;
        [XmlElement("addtime"), DefaultValue(0)]
        public long addtime;
        [DefaultValue(0)]
        public long lastmodified;
        /// <summary>
        /// Uses MediaFolderNode, so the folder id is an attribute and its name the element text.
        /// </summary>
        public MediaFolderNode folder;
        public string resolution;
        [DefaultValue(0)]
        public long size;

        public string mimetype;
    }
    #endregion
}
