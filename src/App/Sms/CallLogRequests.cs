/*
 * Builds the paged call-log request and defines the call-log packet types: query bodies for the
 * device, a listing reply, the shared CallLogNode and an incoming-call message body.
 */
namespace App.Sms {
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols;
    using ZALRELIN.Device.Android.Protocols.Packets;

    internal static class CallLogRequests {
        public static IIQAsyncResult GetCallLogPage(DeviceSession session, int pageSize, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncPageReadHandler pageReadHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            // A bare IQQuery with only the decoded name and page size, with no action or node,
            // sent through the SendAsync overload that also takes pageReadHandler.
            IQPacket iqPacket = new IQPacket(IQPacketType.get, new IQQuery(EmbeddedStrings.DecodeString(1584), pageSize));
            return session.SendAsync(iqPacket, responseHandler, pageReadHandler, completedHandler, state);
        }

    }
}
namespace ZALRELIN.Device.Android.Protocols.Packets {
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;

    /// <summary>
    /// Carries one CallLogNode for single-record actions and uses the same decoded name as
    /// GetCallLogPage's query.
    /// </summary>
    public class CalllogQuery : IQQuery {
        
        public MediaAction action;

        [XmlElementAttribute("calllog")]
        public CallLogNode item;

        public CalllogQuery(MediaAction action, CallLogNode node) : base(App.Sms.EmbeddedStrings.DecodeString(1584)) {
            this.action = action;
            item = node;
        }
    }

    public class CallQuery : IQQuery {

        public MediaAction action;
        
        /// <summary>
        /// Sends only an action, with no node, under its own decoded name.
        /// </summary>
        public CallQuery(MediaAction action) : base(App.Sms.EmbeddedStrings.DecodeString(6623)) {
            this.action = action;
        }
    }

    public class CallLogResponse : IQResponse {

        [XmlElementAttribute("calllog")]
        public CallLogNode[] items;
    }

    public class CallLogNode {
        
        /// <summary>
        /// id and oldid are attributes; oldid and contactid are omitted from output when they are
        /// 0.
        /// </summary>
        [XmlAttribute]
        public int id;
        
        [XmlAttribute]
        [DefaultValue(0)]
        public int oldid;
        
        public string name;
        
        public string number;
        
        public long duration;
        
        public long time;
        
        public CallLogType type;
        
        [DefaultValue(0)]
        public int contactid;
    }

    /// <summary>
    /// Its nested CalllogNode differs from CallLogNode only in casing of the name, and it holds
    /// just number and name.
    /// </summary>
    public class CallInMsgBody : MsgBody {

        public CallInAction action;
        
        [XmlElementAttribute("calllog")]
        public CalllogNode item;

        public class CalllogNode {
            
            public string number;
            
            public string name;
        }
    }
}
