/*
 * Device information packets. DeviceInfoQuery pairs a MediaAction with either its default
 * namespace or one the caller gives. DeviceinfoResponse reads a deviceinfo element with hardware,
 * OS, display, root, memory and account details. DaemonPacket reads a version name and code.
 * AccountPacket and WallpaperPacket are query types carrying an account record or an update
 * string. DeviceInfoRequests uses both DeviceInfoQuery constructors.
 */
using App.Sms;
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
    #region Request
    public class DeviceInfoQuery : IQQuery
    {
        public MediaAction action;
        /// <summary>
        /// The default namespace, used by the length and root requests.
        /// </summary>
        public DeviceInfoQuery(MediaAction action)
            : base(EmbeddedStrings.DecodeString(3467))
        {
            this.action = action;
        }
        /// <summary>
        /// Used for revert, wipe and stop-wipe, which reuse the action element under another
        /// namespace.
        /// </summary>
        public DeviceInfoQuery(MediaAction action, string ns)
            : base(ns)
        {
            this.action = action;
        }
    }
    #endregion

    #region Response
    public class DeviceinfoResponse : IQResponse
    {
        public DeviceInfoNode deviceinfo;
        public class DeviceInfoNode
        {
            public string manufacturer;
            public string brand;
            public string model;
            public string number;
            public string imei;
            public string bootloader;
            /// <summary>
            /// The radio element fills baseband.
            /// </summary>
            [XmlElement("radio")]
            public string baseband;
            /// <summary>
            /// The operator element fills carrier.
            /// </summary>
            [XmlElement("operator")]
            public string carrier;
            public string osversion;
            public int heightpixels;
            public int widthpixels;
            public string locale;
            /// <summary>
            /// Battery level and the memory figures are strings and are kept as sent, unlike the
            /// numeric sizes in StorageInfoResponse.
            /// </summary>
            public string batterylevel;
            public int phoneroot;
            public int myroot;
            public string deviceid;
            public string googleaccount;
            public string processor;
            public string memtotal;
            public string memfree;
            public int sdk;
            /// <summary>
            /// 设备是否已root
            /// </summary>
            public bool haspermanent;
        }
    }
    #endregion
    public class DaemonPacket : IQResponse
    {
        public Daemon daemon;
        /// <summary>
        /// Version name as text beside a numeric version code.
        /// </summary>
        public class Daemon
        {
            public string versionname;
            public int versioncode;
        }
    }
    public class AccountPacket : IQQuery
    {
        public Account account;
        public class Account
        {
            public string name;
            public string type;
            public string sync;
            public string label;
        }
    }
    public class WallpaperPacket : IQQuery
    { 
        public string update;

    }
}
