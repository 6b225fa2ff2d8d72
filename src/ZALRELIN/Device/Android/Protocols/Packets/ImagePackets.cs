/*
 * Image types: ImageQuery sends one ImageNode with an action under the image namespace, and
 * ImageResponse reads repeated image elements into an array. The same namespace is used by
 * MediaRequests.GetImagePage, and ImageNode serves both directions.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using App.Sms;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Request
    public class ImageQuery : IQQuery
    {
        public MediaAction action;
        /// <summary>
        /// Written as an image element, the same name ImageResponse reads.
        /// </summary>
        [XmlElement("image")]
        public ImageNode item;

        public ImageQuery(MediaAction action, ImageNode item)
            : base(EmbeddedStrings.DecodeString(5632))
        {
            this.action = action;
            this.item = item;

        }
    }
    #endregion

    #region Response
    public class ImageResponse : IQResponse
    {
        [XmlElement("image")]
        public ImageNode[] items;
    }
    #endregion

    #region Data		
    [XmlRoot("image")]
    public class ImageNode
    {
        [XmlAttribute("id")]
        public int id;
        public string path;
        public string name;
        [DefaultValue(0)]
        public long size;
        /// <summary>
        /// Uses MediaFolderNode, so the folder id is an attribute and its name the element text.
        /// </summary>
        public MediaFolderNode folder;
        public ImageOrientation orientation;
        /// <summary>
        /// XmlIgnore keeps storeMedia out of the XML in both directions, so a response never fills
        /// it.
        /// </summary>
        [XmlIgnore]
        public StoreMedium storeMedia;
        /// <summary>
        /// Zero is declared as the serialization default, as for size and lastmodified.
        /// </summary>
        [XmlElement("addtime"), DefaultValue(0)]
        public long addtime;
        [DefaultValue(0)]
        public long lastmodified;
        public string mimetype;
    }
    #endregion
}
