/*
 * Media record hierarchy. BaseMediaRecord holds title, type, size, times and storage medium;
 * FileMediaRecord adds file name, extension, path, MIME type and thumbnail; MediaRecord adds a
 * category; PlayableMediaRecord adds a 64-bit id, a duration and artist, album, genre and year
 * tags.
 */
using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.BlackBerry.Serialization {
    internal class BaseMediaRecord: DataRecord {

        public string Title;

        public MediaType MediaType;

        public long Size;

        public DateTime AddedTime;

        public DateTime ModifiedTime;


        public StoreMedium StoreMedium;
       
        /// <summary>
        /// XmlIgnore makes XmlSerializer leave Attributes out of the serialized form.
        /// </summary>
        [XmlIgnore]
        public MediaAttributes Attributes;
    }

    internal class FileMediaRecord:BaseMediaRecord {
        public string FileName;

        public string Extension;

        public string Path;
        
        public string MimeType;
       
        public byte[] Thumbnail;        
    }

    internal class MediaRecord : FileMediaRecord {

        public MediaCategoryType Category;
    }

    internal class PlayableMediaRecord:MediaRecord {

        public Int64 Id;

        public double Duration;
        
        public string Artist;

        public string Album;

        public string Genre;

        public int Year;
    }
}
