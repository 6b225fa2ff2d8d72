/*
 * Storage reply and notification types. StorageInfoResponse reads total and available sizes for
 * internal memory, the SD card and an external SD path, with a state and whether each path is
 * writable. StorageInfoMsgBody carries a media mount state inside a MsgBody.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Response
    public class StorageInfoResponse : IQResponse
    {
        public StorageInfoNode storageinfo;
        public class StorageInfoNode
        {
            public long memtotal;
            public long memavailable;
            public long sdtotal;
            public long sdavailable;
            public StorageType state;
            public string path;
            public bool pathcanwrite;
            public long sdexttotal;
            public long sdextavail;
            public string sdextpath;
            public bool sdextpathcanwrite;
        }
    }
    /// <summary>
    /// Derives from MsgBody, not from IQResponse like the reply above it.
    /// </summary>
    public class StorageInfoMsgBody : MsgBody
    {
        public Media media;
        /// <summary>
        /// Media is a struct, so media.state can be read without a null check.
        /// </summary>
        public struct Media
        {
            public MediaMountState state;
        }
    }
    #endregion
}
