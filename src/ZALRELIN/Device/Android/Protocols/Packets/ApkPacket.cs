using System;
using System.Xml.Serialization;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Net;
using System.IO;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class FTPQuery : IQQuery
    {
        public FTPQuery(int cmdport, int dataport)
            : base("FTPEvent")
        {
            action = FileAction.add;
            item = new FTPNode();
            item.cmdport = cmdport;
            item.dataport = dataport;
            // Sends the PC's default ANSI code page name (for example "windows-1252" or "gb2312"),
            // so the device can decode file names in that encoding. The value depends on the
            // machine's locale, not on a fixed setting.
            item.charset = System.Text.Encoding.Default.WebName;
        }

        public FileAction action;

        [XmlElement("ftp")]
        public FTPNode item;

        public class FTPNode
        {
            public int cmdport;
            public int dataport;
            public string charset;
        }
    }

    public class FTPResponse : IQResponse
    {
        public FTPNode ftp;

        public struct FTPNode
        {
            public int enabled;
        }
    }

    public class StatisticsResponse : IQResponse
    {
        public DeviceInfoNode deviceinfo;

        public class DeviceInfoNode
        {
            public StatNode contact;
            public StatNode sms;
            public StatNode mms;
            public StatNode installedappinfo;
            public StatNode image;
            public StatNode audio;
            public StatNode video;
            public StatNode allinstalledappinfo;

            [XmlElement("event")]
            public StatNode events;

            public StatNode calllog;
        }

        public struct StatNode
        {
            public int length;
            public long size;
            public long sdPathSize;
            public long sdextPathSize;
        }
    }

    public class DaemonRootPowerResponse : IQResponse
    {
        [XmlElement("deviceinfo")]
        public DaemonRootNode deviceinfo;

        public class DaemonRootNode
        {
            public int myroot;
        }
    }

    public class DeviceScreenRotation : IQResponse
    {
        [XmlElement("deviceinfo")]
        public ScreenRotation screenRotation;

        public class ScreenRotation
        {
            public int rotation;
        }
    }

    public class BatteryNotifyMsgBody : MsgBody
    {
        [XmlElement("batteryinfo")]
        public BatteryInfoNode item;

        public class BatteryInfoNode
        {
            public string batterylevel;
            public int batterystate;
            public int batterystatus;
        }
    }

    public class StatisticsNotifyMsgBody : MsgBody
    {
        public int recommend;
    }

    public class ScreenStatusNotifyMsgBody : MsgBody
    {
        [XmlElement("screeninfo")]
        public Screeninfo item;

        public class Screeninfo
        {
            public int screenstate;
        }
    }
    public class NotifyQuery:IQQuery
    {
        public NotifyQuery(NotifyAction action)
            : base("MGNotifySevice")
        {
            // The enum member name is sent as the action text, so renaming a NotifyAction member
            // changes the packet.
            this.action = action.ToString();
        }
        public string action;
    }
    
    public class NotifyResponse : IQResponse
    {
        [XmlElement("notify")]
        public notify item;
        public bool isrunning;
        public class notify
        {
            public bool isrunning;
        }
    }

    public class MGNotifySeviceBody : MsgBody
    {
        [XmlElement("deviceinfo")]
        public NotifySevice item;

        public class NotifySevice
        {
            public bool isrunning;
        }
    }

    public class RingtonePack
    {
        public int id;
        public RingTonetype type;
        public string path;
        public string name;
    }

    [XmlRoot("sysringtone")]
    public class SystemRingtonePack : RingtonePack
    {
    }

    [XmlRoot("userringtone")]
    public class UserRingtonePack : RingtonePack
    {
    }
}
namespace App.Sms
{
    using System;
    using System.Text;
    using System.IO;
    using System.Net.Sockets;
    using System.Net;
    using System.ComponentModel;
    using ZALRELIN.Device.Android.Protocols;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;

    internal static class PacketRequests
    {
        public static ZALRELIN.Device.IAsyncTask GetThreads(this DeviceSession session, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, SyncCompletedHandler completedHandler, object userState)
        {
            return session.SendAsync(IQPacketType.@get, new ZALRELIN.Device.Android.Protocols.Packets.IQQuery("ThreadEvent"), responseHandler, completedHandler, userState);
        }

        public static ZALRELIN.Device.IAsyncTask GetSms(this DeviceSession session, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, SyncCompletedHandler completedHandler, object userState)
        {
            return session.SendAsync(IQPacketType.@get, new ZALRELIN.Device.Android.Protocols.Packets.IQQuery("SmsEvent"), responseHandler, completedHandler, userState);
        }

        public static ZALRELIN.Device.IAsyncTask GetSms(this DeviceSession session, int threadId, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, SyncCompletedHandler completedHandler, object userState)
        {
            return session.SendAsync(IQPacketType.@get, new ZALRELIN.Device.Android.Protocols.Packets.SmsQuery(threadId), responseHandler, completedHandler, userState);
        }

        public static ZALRELIN.Device.IAsyncTask GetMmsPart(this DeviceSession session, int mediaId, long length, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, SyncCompletedHandler completedHandler, object userState)
        {
            return session.SendAsync(IQPacketType.@set, new ZALRELIN.Device.Android.Protocols.Packets.MMSUpdateQuery(mediaId, length), responseHandler, completedHandler, userState);
        }
    }
}
namespace ZALRELIN.Device.Android.Protocols.Packets
{
    public class SmsQuery : IQQuery
    {
        public SmsQuery(int threadId)
            : base("SmsEvent")
        {
            // ThreadNode is a struct, so thread already exists when the constructor runs and id
            // can be set without creating it. SmsThreadUpdateQuery needs an explicit new because
            // its node is a class.
            thread.id = threadId;
            action = "read";
        }
        public string action;
        public ThreadNode thread;
        public struct ThreadNode
        {
            [XmlAttribute]
            public int id;
        }
    }
    public class MMSUpdateQuery : IQQuery
    {
        public MMSUpdateQuery(int mediaid, long length)
            : base("PartsEvent")
        {
            this.mediaid = mediaid;
            this.length = length;
            action = "get";
        }
        public string action;
        public int mediaid;
        public long length;
    }

    public class SmsUpdateQuery : IQQuery
    {
        public SmsUpdateQuery(MediaAction action, SmsResponse.SmsNode item)
            : base("SmsEvent")
        {
            this.action = action;
            sms = item;
        }

        public MediaAction action;

        [XmlElement("sms")]
        public SmsResponse.SmsNode sms;
    }

    public class SmsBatchUpdateQuery : IQQuery
    {
        public SmsBatchUpdateQuery(MediaAction action, DataSubNode[] nodes)
            : base("SmsEvent")
        {
            this.action = action;
            this.nodes = nodes;
        }

        public MediaAction action;

        [XmlElement]
        public DataSubNode[] nodes;
    }

    public class SmsThreadUpdateQuery : IQQuery
    {
        public SmsThreadUpdateQuery(MediaAction action, SmsThreadResponse.SmsThreadNode thread)
            : base("ThreadEvent")
        {
            this.action = action;
            this.thread = thread;
        }
        public SmsThreadUpdateQuery(int threadId)
            : base("ThreadEvent")
        {
            action = MediaAction.none;
            thread = new SmsThreadResponse.SmsThreadNode();
            thread.id = threadId;
        }

        public MediaAction action;

        [XmlElement("thread")]
        public SmsThreadResponse.SmsThreadNode thread;
    }

    public class SmsThreadQuery : IQQuery
    {
        public SmsThreadQuery(MediaAction action, int threadId)
            : base("ThreadEvent")
        {
            this.action = action;
            thread = new SmsThreadResponse.SmsThreadNode();
            thread.id = threadId;
        }

        public MediaAction action;

        [XmlElement("thread")]
        public SmsThreadResponse.SmsThreadNode thread;
    }

    public class SmsResponse : IQResponse
    {
        [XmlElement("sms")]
        public SmsNode[] items;

        [XmlRoot("sms")]
        public class SmsNode : DataSubNode
        {
            [XmlElement("number")]
            public string number;

            [System.ComponentModel.DefaultValue(0)]
            public int contactid;

            public string name;

            [System.ComponentModel.DefaultValue(0)]
            public int threadid;

            [System.ComponentModel.DefaultValue(0)]
            public long time;

            public string content;

            /// <summary>
            /// Excluded from the XML. smstype only exists on the desktop side, while type carries
            /// the send state on the wire.
            /// </summary>
            [XmlIgnore]
            public SmsType smstype;

            /// <summary>
            /// Fields marked DefaultValue are left out of the XML when they hold that value. A zero
            /// id, time or read flag is sent as a missing element, and the receiver has to treat a
            /// missing element as 0.
            /// </summary>
            [System.ComponentModel.DefaultValue(PacketSmsSendState.None)]
            public PacketSmsSendState type;

            [System.ComponentModel.DefaultValue(0)]
            public int read;

            [System.ComponentModel.DefaultValue(0)]
            public int locked;

            public string subject;

            public pdu pdu;

            public part[] parts;
        }

        public class part
        {
            public part()
            {
                // Defaults to utf-8 so text parts carry a charset even when the caller does not
                // set one.
                chset = "utf-8";
            }

            [System.ComponentModel.DefaultValue(0)]
            public int id;

            [System.ComponentModel.DefaultValue(0)]
            public int mid;

            /// <summary>
            /// A private field is never serialized, so this DefaultValue has no effect. Only the
            /// public seq property reaches the XML.
            /// </summary>
            [System.ComponentModel.DefaultValue(0)]
            int _seq;

            public string ct;

            public string name;

            public string chset;

            public string cd;

            public string fn;

            public string cid;

            public string cl;

            public string ctt_s;

            public string ctt_t;

            public string data;

            public string text;

            /// <summary>
            /// The property has a getter and no setter, so XmlSerializer writes it but never reads
            /// it back. Incoming seq values are dropped.
            /// </summary>
            [System.ComponentModel.DefaultValue(0)]
            public int seq
            {
                // The getter ignores any stored value and works only from ct. A JPEG part yields
                // -1 and any other content type yields 0, so _seq is rewritten on every read.
                get
                {
                    // Throws NullReferenceException when ct is null, which is the default for a
                    // new part. Any part that gets serialized needs ct set first.
                    if (string.Equals(this.ct.Trim(), "image/jpeg", StringComparison.OrdinalIgnoreCase))
                    {
                        this._seq = -1;
                    }
                    else
                    {
                        this._seq = 0;
                    }
                    return _seq;
                }
            }
        }

        public class pdu
        {
            /// <summary>
            /// Preset so that a part built on the PC looks like a received multipart MMS. Callers
            /// only need to fill in the subject and sizes.
            /// </summary>
            public pdu()
            {
                ct_t = "application/vnd.wap.multipart.related";
                m__cls = "personal";
                m__type = "retrieve-conf";
                v = "18";
                pri = 129;
                rr = 129;
                d__rpt = 129;
                sub_cs = 0;
                seen = 0;
                m__size = 0;
            }

            public string ct_t;

            public string sub;

            public int sub_cs;

            /// <summary>
            /// With DefaultValue set, XmlSerializer leaves exp out when it equals int.MaxValue.
            /// Nothing in the constructor sets it, though, so a fresh pdu holds 0 and exp is always
            /// written.
            /// </summary>
            [System.ComponentModel.DefaultValue(2147483647)]
            public int exp;

            public string m__cls;

            public string m__type;

            public string v;

            public int m__size;

            public int pri;

            public int rr;

            public int d__rpt;

            public int seen;
        }

        public SmsAction action;
    }

    public class SmsThreadResponse : IQResponse
    {
        [XmlElement("thread")]
        public SmsThreadNode[] items;

        [XmlRoot("thread")]
        public class SmsThreadNode : DataSubNode
        {
            [System.ComponentModel.DefaultValue(0)]
            public int msgcount;

            [System.ComponentModel.DefaultValue(0)]
            public int unreadcount;

            public string snippet;

            [System.ComponentModel.DefaultValue(0)]
            public long time;

            /// <summary>
            /// The XML element is "number", but this holds the whole recipient string of the
            /// thread.
            /// </summary>
            [XmlElement("number")]
            public string numbers;

            [System.ComponentModel.DefaultValue(0)]
            public int read;
        }
    }

    public class SmsBatchResponse : IQResponse
    {
        [XmlElement("thread")]
        public SmsThreadResponse.SmsThreadNode[] thread;

        [XmlElement("sms")]
        public SmsResponse.SmsNode[] sms;
    }

    public class SmsMsgBody : MsgBody
    {
        public SmsMsgBody(string to, string content)
            : base()
        {
            ns = "SmsEvent";
            this.to = to;
            // sms is a struct field, so this assignment writes straight into the field's own copy.
            // If SmsNode or ContentNode became a class, this line would throw because the node
            // would be null.
            this.sms.content.value = content;
        }

        public string to;

        public SmsNode sms;

        public struct SmsNode
        {
            public ContentNode content;
            public struct ContentNode
            {
                [XmlText]
                public string value;
            }
        }
    }

    public class ReceiveSmsMsgBody : MsgBody
    {
        public SmsResponse.SmsNode sms;
    }
}
namespace App.Sms
{
    using System;
    using System.Text;
    using System.IO;
    using System.Net.Sockets;
    using System.Net;
    using System.ComponentModel;
    using ZALRELIN.Device.Android.Protocols;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;

    /// <summary>
    /// session基础类
    /// </summary>
    internal class ProtocolAdapter : IDisposable
    {
        public const string SessionName = "session";
        protected string host;
        protected int port;
        protected int dataPort;
        protected IPEndPoint endPoint;
        protected bool connected;
        protected int sessionCounter;
        protected ISynchronizeInvoke synchronizingObject;

        /// <summary>
        /// 设置要连接的地址
        /// </summary>
        public void SetEndPoint(IPEndPoint remoteEndPoint)
        {
            endPoint = remoteEndPoint;
            host = null;
            // host is cleared so that the IPEndPoint takes precedence. port is still copied so the
            // Port property stays right.
            port = remoteEndPoint.Port;
        }

        /// <summary>
        /// 设置要连接的地址
        /// </summary>
        public void SetEndPoint(string remoteHost, int remotePort)
        {
            // This clears the endpoint so the host name is used instead. It is the mirror image of
            // the IPEndPoint overload.
            endPoint = null;
            host = remoteHost;
            port = remotePort;
        }

        /// <summary>
        /// Takes the address from another adapter but uses new command and data ports. source's
        /// endPoint instance is shared, not copied.
        /// </summary>
        public void SetEndPoint(ProtocolAdapter source, int newPort, int dataPort)
        {
            endPoint = source.endPoint;
            host = source.host;
            port = newPort;
            this.dataPort = dataPort;
        }

        /// <summary>
        /// 替换当前端口,将会断开已有连接,重新建立连接
        /// </summary>
        public bool ReplacePort(int newPort)
        {
            port = newPort;

            if (endPoint != null)
            {
                // This changes the port on the IPEndPoint object itself. Any adapter that copied
                // this endpoint through SetEndPoint(source, …) also sees the new port.
                endPoint.Port = newPort;
            }

            OnPortReplaced(newPort);

            // Nothing in this method can fail, so it always returns true.
            return true;
        }

        /// <summary>
        /// The counter is not synchronized and starts at 1. Two threads calling at the same time
        /// can get the same id.
        /// </summary>
        public string NextSessionId()
        {
            ++sessionCounter;
            return string.Format("session-{0}", sessionCounter);
        }

        public bool IsConnected
        {
            get
            {
                return this.connected;
            }
        }

        /// <summary>
        /// The finalizer passes false, so overrides must not touch other managed objects when
        /// disposing is false.
        /// </summary>
        ~ProtocolAdapter()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {

        }

        /// <summary>
        /// 连接成功事件
        /// </summary>
        public event EventHandler Connected;

        protected virtual void OnConnected(EventArgs args)
        {
            EventHandler e = this.Connected;
            if (e != null)
            {
                if (this.synchronizingObject != null)
                {
                    // BeginInvoke posts the handler to the synchronizing object's thread, such as
                    // a UI form, and does not wait for it to finish.
                    this.synchronizingObject.BeginInvoke(e, new object[] { this, args });
                }
                else
                {
                    e(this, args);
                }
            }
        }

        /// <summary>
        /// 断开连接事件
        /// </summary>
        public event EventHandler Disconnected;

        /// <summary>
        /// Unlike Connected and Closed, this raises the event on the calling thread even when a
        /// SynchronizingObject is set.
        /// </summary>
        protected virtual void OnDisconnected(EventArgs args)
        {
            EventHandler e = this.Disconnected;
            if (e != null)
            {
                e(this, args);
            }
        }

        internal void LogPacket(string text, PacketDirection direction)
        {
            OnPacketLog(text, direction);
        }

        protected void OnPacketLog(string text, PacketDirection direction)
        {
            PacketLogHandler e = this.PacketLog;
            if (e != null)
            {
                e(text, direction);
            }
        }

        public event PacketLogHandler PacketLog;

        /// <summary>
        /// 关闭连接事件
        /// </summary>
        public event EventHandler Closed;

        protected virtual void OnClosed(EventArgs args)
        {
            var e = Closed;
            if (e != null)
            {
                if (this.synchronizingObject != null)
                {
                    this.synchronizingObject.BeginInvoke(e, new object[] { this, args });
                }
                else
                {
                    e(this, args);
                }
            }
        }

        /// <summary>
        /// 错误事件
        /// </summary>
        public event System.IO.ErrorEventHandler Error;
        protected virtual void OnError(System.IO.ErrorEventArgs args)
        {
            // The exception message is written to the packet log before Error subscribers run. A
            // null exception is only forwarded to them.
            Exception e = args.GetException();
            if (e != null)
            {
                OnPacketLog(e.Message, PacketDirection.Error);
            }

            var j = this.Error;
            if (j != null)
            {
                j(this, args);
            }
        }

        public event ReplacePortHandler PortReplaced;
        protected virtual void OnPortReplaced(int newPort)
        {
            var e = PortReplaced;
            if (e != null)
            {
                if (this.synchronizingObject != null)
                {
                    // The port is boxed into the argument array. ReplacePortHandler's second
                    // parameter must accept an int for the delegate to be invoked.
                    this.synchronizingObject.BeginInvoke(e, new object[] { this, newPort });
                }
                else
                {
                    e(this, newPort);
                }
            }
        }

        /// <summary>
        /// The device accepted the session: its stream's root came back.
        /// </summary>
        public event EventHandler SessionOpened;

        protected virtual void OnCompleted(EventArgs args)
        {
            EventHandler e = this.SessionOpened;
            if (e != null)
            {
                e(this, args);
            }
        }

        /// <summary>
        /// The session stopped, its pending requests cancelled.
        /// </summary>
        public event EventHandler Exiting;

        protected virtual void OnStop(EventArgs args)
        {
            EventHandler e = this.Exiting;
            if (e != null)
            {
                e(this, args);
            }
        }

        /// <summary>
        /// The agent answered from a new process, so a new session starts.
        /// </summary>
        public event EventHandler New;

        /// <summary>
        /// Raises New; true lets the session open again on the new process.
        /// </summary>
        protected virtual bool OnProcessIdReceived(int processId)
        {
            EventHandler e = this.New;
            if (e != null)
            {
                e(this, EventArgs.Empty);
            }
            return true;
        }

        public ISynchronizeInvoke SynchronizingObject
        {
            get
            {
                return this.synchronizingObject;
            }
            set
            {
                this.synchronizingObject = value;
            }
        }

        public int Port
        {
            get
            {
                return port;
            }
        }

        public int DataPort
        {
            get
            {
                return dataPort;
            }
        }
    }
}
