/*
 * Sound settings request and response share SoundSettingNode: the query sends it with an action
 * under its own namespace, and the response reads a soundsetting element. Only the three ringtone
 * strings take part in XML.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Response
    public class SoundSettingResponse : IQResponse
    {
        [XmlElement("soundsetting")]
        public SoundSettingNode soundsetting;
    }
    #endregion

    #region Request
    public class SoundSettingQuery : IQQuery
    {
        public MediaAction action;
        public SoundSettingNode soundsetting;
        public SoundSettingQuery(MediaAction action, SoundSettingNode node)
            : base(App.Sms.EmbeddedStrings.DecodeString(4590))
        {
            this.soundsetting = node;
            this.action = action;
        }
    }
    #endregion

    #region Data
    public class SoundSettingNode 
    {
        public string smsringtone;
        public string alarmringtone;
        public string callringtone;
        /// <summary>
        /// The silent flag, both volumes and call vibrate are XmlIgnore, so they are neither sent
        /// in a query nor filled from a response.
        /// </summary>
        [XmlIgnore]
        public bool slient;
        [XmlIgnore]
        public int ringervol;
        [XmlIgnore]
        public int mediavol;
        [XmlIgnore]
        public bool callvibrate;
    }
    #endregion
}
