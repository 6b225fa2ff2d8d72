using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ZALRELIN.Device;

namespace MobileSync
{
    /// <summary>
    /// Base record for all media; the Attributes field is marked XmlIgnore, so it is never saved
    /// and comes back as its default after restore.
    /// </summary>
    class MediaItem : DataRecord
    {
        public string Title;
        public MediaType MediaType;
        public long Size;
        /// <summary>
        /// Dates use DefaultValue so that value is left out of the stored list.
        /// </summary>
        [DefaultValue(typeof(DateTime), "")]
        public DateTime AddedTime;
        [DefaultValue(typeof(DateTime), "")]
        public DateTime ModifiedTime;
        public StoreMedium StoreMedium;
        [XmlIgnore]
        public MediaAttributes Attributes;
    }

    /// <summary>
    /// Thumbnail bytes are stored inside the list file itself, which grows the file.
    /// </summary>
    class MediaFile : MediaItem
    {
        public string FileName;
        public string Extension;
        public string Path;
        public string MimeType;

        public byte[] Thumbnail;
    }

    class CategorizedMediaFile : MediaFile
    {
        public MediaCategoryType Category;
    }

    /// <summary>
    /// Year has DefaultValue 0, so an unknown year writes no key.
    /// </summary>
    class AudioFile : CategorizedMediaFile
    {
        public long Id;
        public double Duration;        
        public string Artist;
        public string Album;
        public string Genre;
        [DefaultValue(0)]
        public int Year;
    }

    /// <summary>
    /// Base for media folders; Attributes is XmlIgnore here as well.
    /// </summary>
    class MediaFolder2 : DataRecord
    {
        public string Title;
        public MediaFolderCategory Category;
        [XmlIgnore]
        public MediaAttributes Attributes;
    }

    class PathMediaFolder : MediaFolder2
    {
        public long Id;
        public string Path;
    }

}
