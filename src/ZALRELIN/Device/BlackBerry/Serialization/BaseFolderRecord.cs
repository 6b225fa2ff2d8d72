/*
 * Serializable folder records: a base with title, category and attributes, and a media folder
 * adding a 64-bit id and a path.
 */
using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.BlackBerry.Serialization {

    internal class BaseFolderRecord:DataRecord {

		public string Title;

		public MediaFolderCategory Category;
        
        [XmlIgnore]
        public MediaAttributes Attributes;
    }

    internal class MediaFolderRecord:BaseFolderRecord {

		public Int64 Id;

		public string Path;
	}
}
