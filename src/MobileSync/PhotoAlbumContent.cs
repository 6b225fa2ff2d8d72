using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using ZALRELIN.Device;

namespace MobileSync
{
    class FolderCollection
    {
        public PhotoFolder2[] Folders;
    }
    /// <summary>
    /// A photo folder that also keeps its photos in the Items array.
    /// </summary>
    class PhotoFolder2 : PathMediaFolder
    {
        public Photo[] Items;

    }
    class Photo : CategorizedMediaFile
    {
        public long Id;
        /// <summary>
        /// Each DefaultValue makes PListSerializer omit that field when it holds the default, such as
        /// no orientation or 0,0 coordinates.
        /// </summary>
        [DefaultValue(PhotoOrientation.Up)]
        public PhotoOrientation Orientation;
        [DefaultValue(0d)]
        public double Longitude;
        [DefaultValue(0d)]
        public double Latitude;
        [DefaultValue(typeof(Size), "")]
        public Size Resolution;
    }
}
