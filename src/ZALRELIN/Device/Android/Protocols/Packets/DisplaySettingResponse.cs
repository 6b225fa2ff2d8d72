/*
 * Response holder for a displaysetting element with brightness and screen timeout.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Response
    public class DisplaySettingResponse : IQResponse
    {
        public DisplaySettingNode displaysetting;
        public class DisplaySettingNode
        {
            public int brightness;
            public long screentimeout;
        }
    }
    #endregion   
}
