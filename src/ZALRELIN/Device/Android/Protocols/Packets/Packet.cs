using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using App.Sms;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    /// <summary>
    /// The agent's wire names. DeviceSession reads a packet's type and id attributes from entries 6488 and 6593
    /// of the hidden string table (EmbeddedStrings), and the packets write them under the same entries. The
    /// element names of the packets (the IQ and message packets, their query and body, the error's code and
    /// text) and the namespaces that IQQuery names are entries of that table which this source does not show:
    /// they stop as the table does.
    /// </summary>
    internal static class PacketNames
    {
        internal static string Type
        {
            get { return EmbeddedStrings.DecodeString(6488); }
        }

        internal static string Id
        {
            get { return EmbeddedStrings.DecodeString(6593); }
        }

        internal static string Hidden(string what)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (" + what + ").");
        }
    }

    /// <summary>
    /// A packet of the agent's XML stream: one child element of the session root, written under NodeName.
    /// </summary>
    public abstract class Packet
    {
        private string id;

        public string Id
        {
            get { return this.id; }
            set { this.id = value; }
        }

        public abstract string NodeName { get; }

        /// <summary>
        /// Writes the packet into its element; the id is written only once it is set.
        /// </summary>
        public virtual void Save(XmlElement node)
        {
            if (!string.IsNullOrEmpty(this.id))
            {
                node.SetAttribute(PacketNames.Id, this.id);
            }
        }
    }

    /// <summary>
    /// A request (get or set) carrying one query; the reply comes back with the same id.
    /// </summary>
    public class IQPacket : Packet
    {
        private IQPacketType type;
        private IQQuery query;

        public IQPacket(IQPacketType type, IQQuery query)
        {
            this.type = type;
            this.query = query;
        }

        public IQPacketType Type
        {
            get { return this.type; }
        }

        public IQQuery Query
        {
            get { return this.query; }
        }

        public override string NodeName
        {
            get { return PacketNames.Hidden("the IQ packet's element name"); }
        }

        public override void Save(XmlElement node)
        {
            base.Save(node);
            node.SetAttribute(PacketNames.Type, this.type.ToString());
            if (this.query != null)
            {
                XmlElement queryNode = node.OwnerDocument.CreateElement(PacketNames.Hidden("the query's element name"));
                node.AppendChild(queryNode);
                this.query.Save(queryNode);
            }
        }
    }

    /// <summary>
    /// The query of an IQ packet: its namespace, the page size of a paged read, and the public fields of the
    /// subclass, written by SimpleXmlSerializer (XmlAttribute, XmlElement, XmlIgnore, DefaultValue, XmlEnum).
    /// </summary>
    public class IQQuery
    {
        [XmlAttribute]
        public string ns;

        [XmlAttribute]
        [DefaultValue(0)]
        public int pagesize;

        public IQQuery()
        {
        }

        public IQQuery(string ns)
        {
            this.ns = ns;
        }

        public IQQuery(string ns, int pageSize)
        {
            this.ns = ns;
            this.pagesize = pageSize;
        }

        public static string FileNS
        {
            get { return PacketNames.Hidden("the file namespace"); }
        }

        public static string FileNSV2
        {
            get { return PacketNames.Hidden("the second file namespace"); }
        }

        public static string DeviceInfoQuery
        {
            get { return PacketNames.Hidden("the device info namespace"); }
        }

        public virtual void Save(XmlElement node)
        {
            new SimpleXmlSerializer().Serialize(node, this);
        }
    }

    /// <summary>
    /// The query of a reply. A paged reply repeats its id with the next page index until the last page.
    /// </summary>
    public class IQResponse
    {
        [XmlAttribute]
        public string ns;

        [XmlAttribute]
        [DefaultValue(0)]
        public int pageindex;

        [XmlAttribute]
        [DefaultValue(0)]
        public int pagecount;

        [XmlAttribute]
        [DefaultValue(0)]
        public int pagesize;

        [XmlAttribute]
        [DefaultValue(0)]
        public int total;

        [XmlIgnore]
        public bool IsPaging
        {
            get { return this.pagecount > 0; }
        }

        [XmlIgnore]
        public bool IsFirstPage
        {
            get { return this.pageindex == 0; }
        }

        [XmlIgnore]
        public bool IsLastPage
        {
            get { return this.pagecount == 0 || this.pageindex >= this.pagecount - 1; }
        }

        [XmlIgnore]
        public int PageIndex
        {
            get { return this.pageindex; }
        }

        [XmlIgnore]
        public int PageCount
        {
            get { return this.pagecount; }
        }

        [XmlIgnore]
        public int PageSize
        {
            get { return this.pagesize; }
        }

        [XmlIgnore]
        public int Total
        {
            get { return this.total; }
        }

        /// <summary>
        /// The share of the pages read so far: page 1 of 4 gives 50 once its second page (index 1) arrives.
        /// </summary>
        [XmlIgnore]
        public int ProgressPercentage
        {
            get { return IsPaging ? Math.Min(100, (this.pageindex + 1) * 100 / this.pagecount) : 100; }
        }
    }

    /// <summary>
    /// A received IQ packet with its query read as the given IQResponse type.
    /// </summary>
    public class IQResponsePacket
    {
        /// <summary>
        /// The namespace of the statistics reply, the one the device info requests' length action returns.
        /// </summary>
        public const string RESPONSE_STATISTICS = "statistics";

        private XmlElement node;
        private IQResponse response;

        public IQResponsePacket(XmlElement node, Type responseType)
        {
            this.node = node;
            XmlElement query = PacketFactory.FirstElement(node);
            if (query != null)
            {
                this.response = (IQResponse)new SimpleXmlSerializer().Deserialize(query, responseType);
            }
        }

        public XmlElement Node
        {
            get { return this.node; }
        }

        public IQResponse Response
        {
            get { return this.response; }
        }
    }

    public class IQResponseEventArgs : EventArgs
    {
        private XmlElement node;
        private IQResponseType state;
        private object userState;
        private int errorCode;
        private string errorText;
        private IQResponsePacket responsePacket;
        private ICollection pageItems;

        /// <summary>
        /// A received reply: its type attribute gives the state, an error reply carries its code and text.
        /// </summary>
        public IQResponseEventArgs(XmlElement node, object userState)
        {
            this.node = node;
            this.userState = userState;
            string type = node.GetAttribute(PacketNames.Type);
            this.state = Enum.IsDefined(typeof(IQResponseType), type) ? (IQResponseType)Enum.Parse(typeof(IQResponseType), type) : IQResponseType.error;
            if (this.state != IQResponseType.response)
            {
                int.TryParse(node.GetAttribute(PacketNames.Hidden("the error code's attribute name")), out this.errorCode);
                this.errorText = node.GetAttribute(PacketNames.Hidden("the error text's attribute name"));
            }
        }

        /// <summary>
        /// A reply that never came: cancelled, timed out, or an error when the session had no connection.
        /// </summary>
        public IQResponseEventArgs(IQResponseType state, object userState)
        {
            this.state = state;
            this.userState = userState;
        }

        public IQResponseType State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        public object UserState
        {
            get { return this.userState; }
        }

        public int ErrorCode
        {
            get { return this.errorCode; }
        }

        public string ErrorText
        {
            get { return this.errorText; }
            set { this.errorText = value; }
        }

        public XmlElement Node
        {
            get { return this.node; }
        }

        /// <summary>
        /// The reply read as a plain IQResponse: its paging.
        /// </summary>
        public IQResponsePacket ResponsePacket
        {
            get
            {
                if (this.responsePacket == null)
                {
                    this.responsePacket = new IQResponsePacket(this.node, typeof(IQResponse));
                }
                return this.responsePacket;
            }
        }

        public bool IsFirstPage
        {
            get
            {
                IQResponse response = this.node == null ? null : ResponsePacket.Response;
                return response == null || response.IsFirstPage;
            }
        }

        public bool IsLastPage
        {
            get
            {
                IQResponse response = this.node == null ? null : ResponsePacket.Response;
                return response == null || response.IsLastPage;
            }
        }

        /// <summary>
        /// The items that the page's handler made of this page, handed on to the page-read handler.
        /// </summary>
        public ICollection PageItems
        {
            get { return this.pageItems; }
            set { this.pageItems = value; }
        }

        public T GetResponse<T>() where T : IQResponse
        {
            return this.node == null ? null : (T)new IQResponsePacket(this.node, typeof(T)).Response;
        }

        public SyncCompletedEventArgs ToSyncCompletedEventArgs(object userState)
        {
            return new SyncCompletedEventArgs(userState, ToSyncResult(this.state), this.errorCode, this.errorText);
        }

        public SyncCompletedEventArgs ToSyncCompletedEventArgs(object userState, object syncObject)
        {
            return new SyncCompletedEventArgs(userState, syncObject, ToSyncResult(this.state), this.errorCode, this.errorText, null);
        }

        public SyncItemCompletedEventArgs ToSyncItemCompletedEventArgs(object userState, object syncObject, SyncItemAction action)
        {
            return new SyncItemCompletedEventArgs(userState, syncObject, ToSyncResult(this.state), this.errorCode, this.errorText, action);
        }

        internal static SyncResult ToSyncResult(IQResponseType state)
        {
            switch (state)
            {
                case IQResponseType.response:
                    return SyncResult.Success;
                case IQResponseType.cancelled:
                    return SyncResult.Cancelled;
                case IQResponseType.timeout:
                    return SyncResult.Timeout;
                default:
                    return SyncResult.Failure;
            }
        }
    }

    /// <summary>
    /// A message (a notification or a chat message such as an SMS to send) carrying one body.
    /// </summary>
    public class MsgPacket : Packet
    {
        private MsgPacketType type;
        private MsgBody body;

        public MsgPacket(MsgPacketType type, MsgBody body)
        {
            this.type = type;
            this.body = body;
        }

        public MsgPacketType Type
        {
            get { return this.type; }
        }

        public MsgBody Body
        {
            get { return this.body; }
        }

        public override string NodeName
        {
            get { return PacketNames.Hidden("the message packet's element name"); }
        }

        public override void Save(XmlElement node)
        {
            base.Save(node);
            node.SetAttribute(PacketNames.Type, this.type.ToString());
            if (this.body != null)
            {
                XmlElement bodyNode = node.OwnerDocument.CreateElement(PacketNames.Hidden("the message body's element name"));
                node.AppendChild(bodyNode);
                this.body.Save(bodyNode);
            }
        }
    }

    /// <summary>
    /// The body of a message: its namespace and the public fields of the subclass.
    /// </summary>
    public class MsgBody
    {
        [XmlAttribute]
        public string ns;

        public virtual void Save(XmlElement node)
        {
            new SimpleXmlSerializer().Serialize(node, this);
        }
    }

    /// <summary>
    /// A received message with its body read as the given MsgBody type.
    /// </summary>
    public class MsgResponsePacket
    {
        private MsgBody body;
        private string id;

        public MsgResponsePacket(XmlElement node, Type bodyType)
        {
            this.id = node.GetAttribute(PacketNames.Id);
            XmlElement bodyNode = PacketFactory.FirstElement(node);
            if (bodyNode != null)
            {
                this.body = (MsgBody)new SimpleXmlSerializer().Deserialize(bodyNode, bodyType);
            }
        }

        public MsgBody Body
        {
            get { return this.body; }
        }

        public string Id
        {
            get { return this.id; }
        }
    }

    public class MsgResponseEventArgs : EventArgs
    {
        private XmlElement node;
        private MsgResponseType state;
        private object userState;

        public MsgResponseEventArgs(XmlElement node, object userState)
        {
            this.node = node;
            this.userState = userState;
            string type = node.GetAttribute(PacketNames.Type);
            this.state = Enum.IsDefined(typeof(MsgResponseType), type) ? (MsgResponseType)Enum.Parse(typeof(MsgResponseType), type) : MsgResponseType.error;
        }

        public MsgResponseEventArgs(MsgResponseType state, object userState)
        {
            this.state = state;
            this.userState = userState;
        }

        public MsgResponseType State
        {
            get { return this.state; }
            set { this.state = value; }
        }

        public object UserState
        {
            get { return this.userState; }
        }

        public SyncCompletedEventArgs ToSyncCompletedEventArgs(object userState)
        {
            SyncResult result = this.state == MsgResponseType.notify ? SyncResult.Success : this.state == MsgResponseType.cancelled ? SyncResult.Cancelled : this.state == MsgResponseType.timeout ? SyncResult.Timeout : SyncResult.Failure;
            return new SyncCompletedEventArgs(userState, result, 0, null);
        }

        public T GetBody<T>() where T : MsgBody
        {
            return this.node == null ? null : (T)new MsgResponsePacket(this.node, typeof(T)).Body;
        }
    }

    /// <summary>
    /// Hands each received packet to the handlers whose XPath selects something in it (the packet is the root
    /// of its own document, so "/msg/body[@ns='sms']" selects an SMS notification's body).
    /// </summary>
    public class PacketDispatcher
    {
        private readonly object syncRoot = new object();
        private readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, ReceivePacketHandler>> handlers =
            new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, ReceivePacketHandler>>();

        public void AddHandler(string xpath, ReceivePacketHandler handler)
        {
            lock (this.syncRoot)
            {
                this.handlers.Add(new System.Collections.Generic.KeyValuePair<string, ReceivePacketHandler>(xpath, handler));
            }
        }

        public void AddHandler(Enum action, ReceivePacketHandler handler)
        {
            AddHandler(PacketFactory.GetPacketTag(action), handler);
        }

        public void RemoveHandler(string xpath, ReceivePacketHandler handler)
        {
            lock (this.syncRoot)
            {
                this.handlers.RemoveAll(h => h.Key == xpath && h.Value == handler);
            }
        }

        public void Dispatch(XmlElement node)
        {
            System.Collections.Generic.KeyValuePair<string, ReceivePacketHandler>[] current;
            lock (this.syncRoot)
            {
                current = this.handlers.ToArray();
            }
            foreach (var h in current)
            {
                if (node.SelectSingleNode(h.Key) != null)
                {
                    h.Value(this, node);
                }
            }
        }
    }

    public static class PacketFactory
    {
        /// <summary>
        /// The XPath of a packet whose query or body has the given namespace (the packet is the root of its
        /// document; the names of its elements are not needed).
        /// </summary>
        public static string GetPacketTag(string ns)
        {
            return string.Format("/*/*[@ns='{0}']", ns);
        }

        /// <summary>
        /// The XPath of a packet whose query or body carries the given action (an action field is written as
        /// an element, as the queries' are).
        /// </summary>
        public static string GetPacketTag(Enum action)
        {
            return string.Format("/*/*[action='{0}']", action);
        }

        internal static XmlElement FirstElement(XmlElement node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element != null)
                {
                    return element;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// The actions of the phone's battery and screen notifications, which the dispatcher matches.
    /// </summary>
    public enum BatteryAction
    {
        notify
    }

    public enum ScreenAction
    {
        notify
    }

    /// <summary>
    /// The XPaths of the agent's app messages: a message whose body carries the element of
    /// AppPackageAddMsgBody, AppPackageRemoveMsgBody or AppMessageNotifyBody.
    /// </summary>
    public static class AppPackageAddMsgHead
    {
        public const string xmlns = "/*/*/packageadd";
    }

    public static class AppPackageRemoveMsgHead
    {
        public const string xmlns = "/*/*/packageremove";
    }

    public static class AppMessageNotifyMsgHead
    {
        public const string xmlns = "/*/*/notify";
    }
}
