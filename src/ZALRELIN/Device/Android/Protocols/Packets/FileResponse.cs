/*
 * Response listing file elements, each read into a FileNode with name, size, timestamps, directory
 * and permission flags, whether it has children, and a shortcut path.
 */
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Response
    public class FileResponse : IQResponse
    {
        [System.Xml.Serialization.XmlElement("file")]
        public FileNode[] items;
        /// <summary>
        /// FileNode is a struct, so changing a copy taken from items leaves the array entry itself
        /// unchanged.
        /// </summary>
        public struct FileNode
        {
            public string name;
            public long length;
            public long addtime;
            public long lastmodified;
            public bool isdir;
            // 链接文件也算在其中
            public bool canread;
            // 链接文件也算在其中
            public bool canwrite;
            // 链接文件也算在其中
            public bool isexists;
            /// <summary>
            /// Tells whether the entry has children.
            /// </summary>
            public bool haschild;
            public string shortcutpath;

        }
    }
    #endregion
}
