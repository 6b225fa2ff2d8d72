/*
 * Builds app-management requests for a device session and defines the XML packet types that those
 * requests and the device's replies and messages are serialized to. Each AppRequests method wraps
 * an AppInfoQuery or AppQuery in an IQPacket, using get for reads and set for changes, and hands
 * it to DeviceSession.SendAsync, whose handle it returns. The two listing calls use the paged
 * SendAsync overload, which also takes a page-read handler. Query classes become the packet's
 * query body through XmlSerializer attributes, and the response, message-body and node classes
 * receive the parsed replies; calendar queries and nodes follow the same pattern.
 */
namespace App.Sms {
    using System;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols;
    using ZALRELIN.Device.Android.Protocols.Packets;
    
    
    /// <summary>
    /// Every method returns what SendAsync returns without waiting, so results reach the caller
    /// only through the supplied handlers; state is handed to SendAsync together with them.
    /// </summary>
    internal static class AppRequests {
        /// <summary>
        /// Lists apps with the bootapp action in pages of pageSize; SetBootApp uses the same
        /// action, and only the get packet type and the absent package name tell the two requests
        /// apart.
        /// </summary>
        public static IIQAsyncResult GetBootAppInfo(DeviceSession session, int pageSize, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncPageReadHandler pageReadHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            // The paged constructor receives isSystem true, which differs from the field's
            // DefaultValue of false, so issystem is written into the query.
            IQPacket iqPacket = new IQPacket(IQPacketType.get, new AppInfoQuery(MediaAction.bootapp, pageSize, true));
            return session.SendAsync(iqPacket, responseHandler, pageReadHandler, completedHandler, state);
        }
        
        /// <summary>
        /// Same paged listing as GetBootAppInfo but with the read action; ReadAppInfoByPackage
        /// reuses that action for one package and switches to the SendAsync overload without a
        /// page-read handler.
        /// </summary>
        public static IIQAsyncResult ReadAppInfo(DeviceSession session, int pageSize, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncPageReadHandler pageReadHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            IQPacket iqPacket = new IQPacket(IQPacketType.get, new AppInfoQuery(MediaAction.read, pageSize, true));
            return session.SendAsync(iqPacket, responseHandler, pageReadHandler, completedHandler, state);
        }
        
        public static IIQAsyncResult ReadAppInfoByPackage(DeviceSession session, string packageName, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            // A null or empty packageName leaves item null, so no installedappinfo element is
            // written and the query carries only the read action.
            IQPacket iqPacket = new IQPacket(IQPacketType.get, new AppInfoQuery(MediaAction.read, packageName));
            return session.SendAsync(iqPacket, responseHandler, completedHandler, state);
        }
        
        /// <summary>
        /// Goes out as a set packet because it changes the device; the package name is the only
        /// argument placed in the query.
        /// </summary>
        public static IIQAsyncResult ClearAppData(DeviceSession session, string packageName, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            IQPacket iqPacket = new IQPacket(IQPacketType.set, new AppInfoQuery(MediaAction.clearappdata, packageName));
            return session.SendAsync(iqPacket, responseHandler, completedHandler, state);
        }
        
        public static IIQAsyncResult SetBootApp(DeviceSession session, string packageName, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            // Same bootapp action as GetBootAppInfo, but as a set packet carrying one package name
            // through the unpaged constructor.
            IQPacket iqPacket = new IQPacket(IQPacketType.set, new AppInfoQuery(MediaAction.bootapp, packageName));
            return session.SendAsync(iqPacket, responseHandler, completedHandler, state);
        }
        
        public static IIQAsyncResult GetAppThumbnail(DeviceSession session, string packageName, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            // A get request for one package; whatever comes back reaches responseHandler, not the
            // return value.
            IQPacket iqPacket = new IQPacket(IQPacketType.get, new AppInfoQuery(MediaAction.thumbnail, packageName));
            return session.SendAsync(iqPacket, responseHandler, completedHandler, state);
        }
        
        /// <summary>
        /// The only request built from AppQuery, which carries a file path and an install location
        /// instead of a package name.
        /// </summary>
        public static IIQAsyncResult AddApp(DeviceSession session, string packagePath, ZALRELIN.Device.Android.Protocols.Packets.AppInstallLocation location, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            // AppQuery's node is a struct, so its installedappinfo element is always written, even
            // when packagePath is null and sourcedir is left out.
            IQPacket iqPacket = new IQPacket(IQPacketType.set, new AppQuery(MediaAction.add, packagePath, location));
            return session.SendAsync(iqPacket, responseHandler, completedHandler, state);
        }
        
        public static IIQAsyncResult RemoveApp(DeviceSession session, string packageName, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            // Removal uses AppInfoQuery with a package name, not AppQuery, so no path or location
            // is sent.
            IQPacket iqPacket = new IQPacket(IQPacketType.set, new AppInfoQuery(MediaAction.remove, packageName));
            return session.SendAsync(iqPacket, responseHandler, completedHandler, state);
        }
        
        public static IIQAsyncResult MoveAppToSdCard(DeviceSession session, string packageName, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            // Like RemoveApp but with the app2sd action; no destination is sent, so the action
            // alone names the move.
            IQPacket iqPacket = new IQPacket(IQPacketType.set, new AppInfoQuery(MediaAction.app2sd, packageName));
            return session.SendAsync(iqPacket, responseHandler, completedHandler, state);
        }
        
        public static IIQAsyncResult GetRunningApps(DeviceSession session, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler responseHandler, ZALRELIN.Device.SyncCompletedHandler completedHandler, object state) {
            // string.Empty makes the unpaged constructor skip the node, so this get query holds
            // only the runningapp action.
            IQPacket iqPacket = new IQPacket(IQPacketType.get, new AppInfoQuery(MediaAction.runningapp, string.Empty));
            return session.SendAsync(iqPacket, responseHandler, completedHandler, state);
        }
    }
}
namespace ZALRELIN.Device.Android.Protocols.Packets {
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// Query body for most app requests; its public fields become child elements of the query under
    /// XmlSerializer rules.
    /// </summary>
    public class AppInfoQuery : IQQuery {
        
        public MediaAction action;
        
        /// <summary>
        /// XmlSerializer omits a member equal to its DefaultValue, so false is never written; only
        /// the paged constructor sets this field, and AppRequests always passes true there.
        /// </summary>
        [DefaultValueAttribute(false)]
        public bool issystem;
        
        /// <summary>
        /// Stays null unless a non-empty package name is given, and XmlSerializer writes no element
        /// for a null node.
        /// </summary>
        [XmlElementAttribute("installedappinfo")]
        public AppNode item;
        

        /// <summary>
        /// Paged form: pageSize goes to the base IQQuery and no package is named, so item stays
        /// null.
        /// </summary>
        public AppInfoQuery(MediaAction action, int pageSize, bool isSystem) : 
                base(App.Sms.EmbeddedStrings.DecodeString(1), pageSize) {

            this.action = action;
            issystem = isSystem;
        }
        
        /// <summary>
        /// Single-item form: the base constructor is called without a page size.
        /// </summary>
        public AppInfoQuery(MediaAction action, string packname) : 
                base(App.Sms.EmbeddedStrings.DecodeString(1)) {

            this.action = action;
            if (!string.IsNullOrEmpty(packname))
                item = new AppNode(packname);
        }
        
        /// <summary>
        /// Reference-type node; issystem is never assigned here, so it stays 0 and is omitted
        /// because of its DefaultValue unless set afterwards.
        /// </summary>
        public class AppNode {
            
            public string packagename;
            
            [DefaultValueAttribute(0)]
            public int issystem;
            
            public AppNode(string packagename) {
                this.packagename = packagename;
            }
        }
    }
    
    /// <summary>
    /// Install request body; its node describes a package file and where to place it rather than
    /// naming an installed package.
    /// </summary>
    public class AppQuery : IQQuery
    {
        
        public MediaAction action;
        
        [XmlElementAttribute("installedappinfo")]
        public AppNode item;
        
        /// <summary>
        /// Writes straight into item's fields with no allocation, because AppNode is a struct whose
        /// default value already exists.
        /// </summary>
        public AppQuery(MediaAction action, string packagePath, AppInstallLocation location) :
                base(App.Sms.EmbeddedStrings.DecodeString(1)) {

            this.action = action;
            item.sourcedir = packagePath;
            // Stored as the enum's integer value; if that value is 0, the location element is
            // omitted because of its DefaultValue.
            item.location = (int)location;
        }
        
        public struct AppNode {
            
            public string sourcedir;
            
            [DefaultValueAttribute(0)]
            public int location;
        }
    }
    
    /// <summary>
    /// Query for one package whose action is fixed text from a decoded string rather than a
    /// MediaAction; no AppRequests method builds it.
    /// </summary>
    public class RunAppQuery : IQQuery
    {
        [XmlElementAttribute("installedappinfo")]
        public RunAppNode item;

        /// <summary>
        /// Field initializers run before the constructor body, so every instance starts with this
        /// decoded action text.
        /// </summary>
        public string action = App.Sms.EmbeddedStrings.DecodeString(6598);

        public RunAppQuery(string packageName) :
                base(App.Sms.EmbeddedStrings.DecodeString(1)) {
            // RunAppNode is a struct, so this fills the node in place and the element is written
            // even when packageName is null.
            item.packagename = packageName;
        }

        public struct RunAppNode
        {
            
            public string packagename;
        }
    }

    /// <summary>
    /// Each response class keeps a public parameterless constructor, which XmlSerializer needs in
    /// order to create it while reading a reply.
    /// </summary>
    public class InstalledAppResponse : IQResponse {
        
        public bool exist;
        
        public InstalledAppResponse() {
        }
    }

    public class InstallAppResponse : IQResponse {

        /// <summary>
        /// Reuses AppResponse.AppNode, so an install reply carries the same set of app fields as a
        /// listing reply.
        /// </summary>
        [XmlElementAttribute("installedappinfo")]
        public AppResponse.AppNode item;

        public bool unmarket;
        
        public InstallAppResponse() {
        }
    }

    public class UninstallAppResponse : IQResponse {

        public int retCode;
        
        public UninstallAppResponse() {
        }
    }

    public class MoveAppResponse : IQResponse {

        public int retCode;
        
        public MoveAppResponse() {
        }
    }

    /// <summary>
    /// XmlElement on an array makes every installedappinfo element sit directly under the response
    /// with no wrapping element, one array entry per element.
    /// </summary>
    public class AppResponse : IQResponse 
    {
        [XmlElementAttribute("installedappinfo")]
        public AppNode[] items;
        
        /// <summary>
        /// Any field whose element is missing from a reply keeps its default, null or 0.
        /// </summary>
        public class AppNode
        {
            
            public string packagename;

            public string versionname;

            public string appname;

            public int issystem;

            public string icon;

            public string sourcedir;

            public int versioncode;

            public long size;

            public long installdate;

            public long cachesize;

            public long datasize;

            public string permissions;

            public int memory;

            public int isrunning;

            public int isextstorage;

            public int iscanmove;

            public int uid;

            public int isbootapp;
        }
    }

    /// <summary>
    /// Reply holding only package names, one ApppackagenameNode per installedappinfo element.
    /// </summary>
    public class AppBootResponse : IQResponse
    {

        [XmlElementAttribute("installedappinfo")]
        public ApppackagenameNode[] items;

        public class ApppackagenameNode {
            
            public string packagename;
        }
    }

    public class BrowserHistoryResponse : IQResponse
    {
        public int count;
    }

    public class MemoryPercentageResponse : IQResponse
    {
        public int process;
    }

    /// <summary>
    /// Message body whose single packageadd element holds a name; AppPackageRemoveMsgBody has the
    /// same shape under packageremove.
    /// </summary>
    public class AppPackageAddMsgBody : MsgBody 
    {
        
        [XmlElementAttribute("packageadd")]
        public PackageAddNode item;

        public class PackageAddNode {
            
            public string name;
        }
    }

    public class AppPackageRemoveMsgBody : MsgBody {
        
        [XmlElementAttribute("packageremove")]
        public PackageRemoveNode item;
        
        public class PackageRemoveNode {
            
            public string name;
        }
    }
    
    public class RootRequestConfirmMsgBody : MsgBody {
        
        [XmlElementAttribute("confirmonphone")]
        public RootRequestConfirmNode item;
        
        public class RootRequestConfirmNode {
            
            public RootRequestConfirmType type;
        }
    }

    /// <summary>
    /// Every field is read as it appears in the notify element; time stays a raw long with no
    /// conversion in this class.
    /// </summary>
    public class AppMessageNotifyBody : MsgBody {
        
        [XmlElementAttribute("notify")]
        public AppMessageNode item;
        
        public class AppMessageNode {
            
            public string tickerText;
            
            public string title;
            
            public string text;
            
            public string summarytext;
            
            public string textlines;
            
            public string packagename;
            
            public long time;
        }
    }
    
    /// <summary>
    /// XmlRoot sets the element name used when this class is serialized on its own; it derives from
    /// neither IQResponse nor MsgBody.
    /// </summary>
    [XmlRootAttribute("browsermark")]
    public class BrowsermarkPacket {
        
        public int id;
        
        public string name;
        
        public string location;
        
        public int visitnumber;
        
        /// <summary>
        /// lastvisit and creation are doubles, unlike the long times used by the other nodes, and
        /// are kept exactly as read.
        /// </summary>
        public double lastvisit;
        
        public double creation;
    }

    public class CalendarResponse : IQResponse
    {
        [XmlElementAttribute("calendar")]
        public CalendarNode[] items;
    }
    
    /// <summary>
    /// Shared by CalendarQuery for requests and by CalendarResponse for replies.
    /// </summary>
    public class CalendarNode {
        
        /// <summary>
        /// id and oldid are attributes of the calendar element; oldid is left out when it is 0.
        /// </summary>
        [XmlAttribute]
        public int id;
        
        [XmlAttribute]
        [DefaultValue(0)]
        public int oldid;
        
        public string calendarname;

        public string accountname;

        public string accounttype;

        public string ca__name;

        public string owner__account;

        /// <summary>
        /// These five strings start with decoded defaults, so a node built in code sends them
        /// unless changed, and a parsed node keeps a default for any element the reply lacks.
        /// </summary>
        public string visible = App.Sms.EmbeddedStrings.DecodeString(6613);

        public string calendar__access__level = App.Sms.EmbeddedStrings.DecodeString(6616);

        public string can__modify__timezone = App.Sms.EmbeddedStrings.DecodeString(6613);

        public string can__organizer__respond = App.Sms.EmbeddedStrings.DecodeString(6613);

        public string sync__events = App.Sms.EmbeddedStrings.DecodeString(6613);
    }
    
    /// <summary>
    /// Wraps a single CalendarNode; a null node produces no calendar element.
    /// </summary>
    public class CalendarQuery : IQQuery {
        
        public MediaAction action;
        
        [XmlElementAttribute("calendar")]
        public CalendarNode item;

        public CalendarQuery(MediaAction action, CalendarNode node) : base(App.Sms.EmbeddedStrings.DecodeString(801)) {
            this.action = action;
            this.item = node;
        }
    }
    
    public class CalendarEventQuery : IQQuery {
        
        public MediaAction action;
        
        [XmlElementAttribute("event")]
        public CalendarEventNode item;

        public CalendarEventQuery(MediaAction action, CalendarEventNode node) : base(App.Sms.EmbeddedStrings.DecodeString(818)) {
            this.action = action;
            this.item = node;
        }
    }
    
    public class CalendarEventResponse : IQResponse {
        
        [XmlElementAttribute("event")]
        public CalendarEventNode[] items;
    }
    
    [XmlRootAttribute("event")]
    public class CalendarEventNode {
        
        [XmlAttribute]
        public int id;

        public string syncid;
        
        /// <summary>
        /// Unlike CalendarNode.oldid this has no DefaultValue, so it is written even when it is 0.
        /// </summary>
        [XmlAttribute]
        public int oldid;
        
        public string name;
        
        public long starttime;
        
        public long endtime;
        
        public string place;
        
        public string desc;
        
        public string timezone;
        
        /// <summary>
        /// The four repeat fields are XmlIgnore, so they are never written and stay at their
        /// defaults after deserialization.
        /// </summary>
        [XmlIgnore]
        public EventRepeatType repeat;
        
        [XmlIgnore]
        public int interval;
        
        [XmlIgnore]
        public int repeatcount;
        
        [XmlIgnore]
        public System.DateTime repeatuntiltime;
        
        public string accountname;

        public string accounttype;

        public int calendarid;
        
        public string calendarname;
        
        public int allday;
        
        public int hasalarm;
        
        public EventStatus status;
        
        public int visibility;
        
        public string duration;
        
        public int transparency;

        /// <summary>
        /// Written as an attendees element wrapping one item element per attendee, with name and
        /// email as attributes; a null array writes no wrapper.
        /// </summary>
        [XmlArrayItemAttribute("item")]
        [XmlArrayAttribute("attendees")]
        public CalendarAttendeeNode[] attendees;

        [XmlArrayAttribute("reminder")]
        [XmlArrayItemAttribute("item")]
        public CalendarReminderNode[] reminders;

        [XmlArrayAttribute("alert")]
        [XmlArrayItemAttribute("item")]
        public CalendarAlertTimeNode[] alerts;

        public string rrule;

        public string originalid;
    }
    
    public class CalendarAttendeeNode : DataSubNode {
        
        [XmlAttribute]
        public string name;
        
        [XmlAttribute]
        public string email;
    }
    
    public class CalendarReminderNode : DataSubNode {
        
        /// <summary>
        /// XmlText makes the number the item element's text, for example
        /// &lt;item&gt;15&lt;/item&gt; for 15 minutes.
        /// </summary>
        [XmlText]
        public long minutes;

    }
    
    public class CalendarAlertTimeNode : DataSubNode {
        
        /// <summary>
        /// Written as an alarmtime attribute on each alert item.
        /// </summary>
        [XmlAttribute]
        public long alarmtime;
    }
}
