/*
 * Request and reply for scanning one path into the media library. MediaScanerQuery wraps the path
 * in a mediascanner element. MediaScanResponse reads back a mediascanner element with the scanned
 * item's id, type, size, timestamps, duration, resolution, year and category nodes.
 * MediaRequests.ScanMedia sends the query as a get packet.
 */
using App.Sms;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class MediaScanerQuery : IQQuery
    {
        public Mediascanner mediascanner;
        public MediaScanerQuery(string path)
            : base(EmbeddedStrings.DecodeString(6669))
        {
            // Mediascanner is a struct, so the field already exists and its path can be set
            // without creating it first.
            mediascanner.path = path;
        }
        public struct Mediascanner
        {
            public string path;
        }
    }
    /// <summary>
    /// 扫描媒体库成功后返回的数据包
    /// </summary>
    public class MediaScanResponse : IQResponse
    {
        /// <summary>
        /// Same element name as the query field, but read into a class holding the full media
        /// record.
        /// </summary>
        public MediaNode mediascanner;
        public class MediaNode
        {
            public int id;
            public string name;
            public string path;
            public string mediatype;
            public long size;
            [System.Xml.Serialization.XmlElement("addtime")]
            public long addtime;
            public long lastmodified;
            public double duration;
            public string resolution;
            public int year;
            /// <summary>
            /// Category nodes carry an id attribute and the name as text.
            /// </summary>
            public MediaCategoryNode album;
            public MediaCategoryNode artist;
            public MediaCategoryNode genre;
        }
    }
}
