/*
 * Media and folder records. BaseMediaRecord, FileMediaRecord, MediaRecord and PlayableMediaRecord
 * each add fields to the one before, and the folder records follow the same pattern.
 */
using System;
using ZALRELIN.Device;
using System.Xml.Serialization;

namespace ZALRELIN.Device.WinPhone.Serialization
{
    internal class BaseMediaRecord : DataRecord
    {
        public string Title;
        public MediaType MediaType;
        public long Size;
        public DateTime AddedTime;
        public DateTime ModifiedTime;
        public StoreMedium StoreMedium;

        /// <summary>
        /// XmlIgnore keeps XmlSerializer from writing or reading these flags.
        /// </summary>
        [XmlIgnore]
        public MediaAttributes Attributes;
    }

    internal class FileMediaRecord : BaseMediaRecord
    {
        public string FileName;
        public string Extension;
        public string Path;
        public string MimeType;
        public byte[] Thumbnail;
    }

    internal class MediaRecord : FileMediaRecord
    {
        public MediaCategoryType Category;
    }

    /// <summary>
    /// Adds an Id, duration and tag fields for media that can be played.
    /// </summary>
    internal class PlayableMediaRecord : MediaRecord
    {
        public long Id;
        public double Duration;
        public string Artist;
        public string Album;
        public string Genre;
        public int Year;
    }

    internal class BaseFolderRecord : DataRecord
    {
        public string Title;
        public MediaFolderCategory Category;
        /// <summary>
        /// Like the media records, the folder flags are left out of XML.
        /// </summary>
        [XmlIgnore]
        public MediaAttributes Attributes;
    }

    internal class MediaFolderRecord : BaseFolderRecord
    {
        public long Id;
        public string Path;
    }
}
