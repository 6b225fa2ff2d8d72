/*
 * Two element shapes with the id as an attribute and the name as the text: categories for album,
 * artist and genre, and folders for images and videos.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Data
    public class MediaCategoryNode
    {
        [XmlAttribute("id")]
        public int id;
        /// <summary>
        /// XmlText puts the name in the element body rather than in a child element.
        /// </summary>
        [XmlText]
        public string name;
    }

    public class MediaFolderNode
    {
        [XmlAttribute("id")]
        public int id;
        [XmlText]
        public string name;
    }
    #endregion
}
