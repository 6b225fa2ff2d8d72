/*
 * Response holder for a datetimesetting element, read into a nested node with the date format,
 * date and time as longs, and a network-time flag.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Response
    public class DatetimeSettingResponse : IQResponse
    {
        public DatetimeSettingNode datetimesetting;
        public class DatetimeSettingNode
        {
            public DateTimeSettingFormat dateformat;
            public long date;
            public long time;
            public bool networktime;
        }
    }
    #endregion
}
