/*
 * Response holding one file element for a single path, with name, permissions, size, timestamps as
 * longs, existence and directory flags, and a shortcut path.
 */
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Response
    public class FilePropResponse : IQResponse
    {
        /// <summary>
        /// A single element, whereas FileResponse reads an array of file elements.
        /// </summary>
        [System.Xml.Serialization.XmlElement("file")]
        public FilePropNode item;
        public class FilePropNode
        {
            public string name;
            public string path;
            public bool canread;
            public bool canwrite;
            public long length;
            public long addtime;
            public long lastmodified;
            public bool isexists;
            public bool isdir;
            public string shortcutpath;
        }
    }
    #endregion
}
