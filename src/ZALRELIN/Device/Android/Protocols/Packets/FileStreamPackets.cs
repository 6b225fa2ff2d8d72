/*
 * File-transfer replies: ReceiveFileResponse returns a length and a port, FileMd5Response returns
 * a digest string, CancelReveiveFileResponse returns the length transferred, and
 * CancelSendFileResponse adds no fields to its base.
 */
using System.Xml.Serialization;
using App.Sms;
using ZALRELIN.Device;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Request
    public class ReceiveFileResponse : IQResponse
    {
        public long length;
        public int  port;
    }

    public class FileMd5Response : IQResponse
    {
        public string MD5;
    }

    public class CancelReveiveFileResponse : IQResponse
    {
        // 传输的数据长度
        public long length;
    }
    public class CancelSendFileResponse : IQResponse
    {
    }
    #endregion
}
