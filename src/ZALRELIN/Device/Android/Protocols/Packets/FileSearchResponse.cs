/*
 * Response for a file search that reads every file element into a SearchFileNode struct carrying
 * only a path and a directory flag.
 */
using ZALRELIN.Device;


namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Response
    public class FileSearchResponse : IQResponse
    {
        [System.Xml.Serialization.XmlElement("file")]
        public SearchFileNode[] items;
    
        public struct SearchFileNode
        {
            //isdir为0时表示播放的媒体
            public bool isdir;
            public string path;
        }
    }
    #endregion
}
