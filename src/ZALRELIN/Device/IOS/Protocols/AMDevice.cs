using System;
using System.IO;
using System.Text;
using ZALRELIN.Device.IOS.Interop;
using ZALRELIN.Serialization;
using AMD = ZALRELIN.Device.IOS.Interop.AppleMobileDevice;

namespace ZALRELIN.Device.IOS.Protocols
{
    /// <summary>
    /// Lockdown's answers, with the framework's numbers where it reports them. RequestDenied and
    /// UserCanceled are the user's answers to the trust prompt; the two "AfterAgreed" codes are
    /// the backup service's refusals once the computer is trusted.
    /// </summary>
    public enum LockdownErrorCode
    {
        Success = 0,
        RequestDenied = 1,
        UserCanceled = 2,
        InvalidRecordAfterAgreed = 3,
        InvalidEscrowBagAfterAgreed = 4,
        InvalidArgument = unchecked((int)0xe8000007),
        PasswordProtected = unchecked((int)0xe800001a),
        InvalidHostID = unchecked((int)0xe800001c),
        InvalidRecord = unchecked((int)0xe800005c),
        EscrowBag = unchecked((int)0xe8000081),
        PairingDialogResponsePending = unchecked((int)0xe8000095),
        UserDeniedPairing = unchecked((int)0xe8000096),
    }

    /// <summary>
    /// Which mobile device service answers: Apple's, or the product's own copy.
    /// </summary>
    public enum AppleMobileServiceType
    {
        None,
        ServiceAMDS,
        ServiceMyAMD,
    }

    public class DeviceArriveEventArgs : EventArgs
    {
        public DeviceArriveEventArgs(bool isArrived)
        {
            IsArrived = isArrived;
        }

        public bool IsArrived { get; private set; }
    }

    public delegate void DeviceArriveEventHandler(object sender, DeviceArriveEventArgs e);

    /// <summary>
    /// An iPhone by its UDID (its USB serial number), as the framework reports it arriving and
    /// leaving; pairing and sessions go through lockdown.
    /// </summary>
    public class AMDevice : IDisposable
    {
        private IntPtr handle;

        public AMDevice(string udid)
        {
            UDID = udid;
            Info = new AMDeviceInfo(this);
            handle = DeviceListener.Find(udid);
            DeviceListener.Changed += OnChanged;
        }

        public event DeviceArriveEventHandler Arrived;

        public string UDID { get; private set; }

        /// <summary>
        /// The framework's reference to the device, zero while it is not there.
        /// </summary>
        public IntPtr Id
        {
            get { return handle; }
        }

        public bool IsArrived
        {
            get { return handle != IntPtr.Zero; }
        }

        public AMDeviceInfo Info { get; private set; }

        public Session NewSession
        {
            get { return new Session(handle); }
        }

        private void OnChanged(string udid, IntPtr device)
        {
            if (DeviceListener.Key(udid) != DeviceListener.Key(UDID))
                return;
            handle = device;
            DeviceArriveEventHandler arrived = Arrived;
            if (arrived != null)
                arrived(this, new DeviceArriveEventArgs(device != IntPtr.Zero));
        }

        /// <summary>
        /// The device is taken as gone until the framework reports it again.
        /// </summary>
        public void SetUnArrived()
        {
            handle = IntPtr.Zero;
        }

        public bool HavePairedRecord()
        {
            return Connect() == LockdownErrorCode.Success && AMD.AMDeviceIsPaired(handle) != 0;
        }

        public LockdownErrorCode ValidatePair()
        {
            LockdownErrorCode code = Connect();
            return code != LockdownErrorCode.Success ? code : (LockdownErrorCode)AMD.AMDeviceValidatePairing(handle);
        }

        public LockdownErrorCode Pair()
        {
            LockdownErrorCode code = Connect();
            return code != LockdownErrorCode.Success ? code : (LockdownErrorCode)AMD.AMDevicePair(handle);
        }

        public LockdownErrorCode Unpair()
        {
            LockdownErrorCode code = Connect();
            return code != LockdownErrorCode.Success ? code : (LockdownErrorCode)AMD.AMDeviceUnpair(handle);
        }

        /// <summary>
        /// The framework renews the escrow bag when the device is next paired: this host keeps no
        /// copy of its own to remove.
        /// </summary>
        public void InvalidEscrowBag()
        {
        }

        public bool DisConnect()
        {
            return IsArrived && AMD.AMDeviceDisconnect(handle) == 0;
        }

        internal LockdownErrorCode Connect()
        {
            if (!IsArrived)
                return LockdownErrorCode.InvalidArgument;
            return (LockdownErrorCode)AMD.AMDeviceConnect(handle);
        }

        public void Dispose()
        {
            DeviceListener.Changed -= OnChanged;
        }
    }

    /// <summary>
    /// The device's lockdown values: its product type, name and system version.
    /// </summary>
    public class AMDeviceInfo
    {
        private readonly AMDevice device;

        internal AMDeviceInfo(AMDevice device)
        {
            this.device = device;
            ProductVersion = new Version(0, 0);
        }

        public string Model { get; private set; }
        public string DeviceName { get; private set; }
        public string DeviceColor { get; private set; }
        public Version ProductVersion { get; private set; }

        /// <summary>
        /// Reads the values in a lockdown session; false when the device can't be reached.
        /// </summary>
        public bool LoadInfo()
        {
            using (Session session = device.NewSession)
            {
                if (!session.IsOpen)
                    return false;
                Model = session.Client.GetValue("ProductType");
                DeviceName = session.Client.GetValue("DeviceName");
                DeviceColor = session.Client.GetValue("DeviceColor");
                Version version;
                if (Version.TryParse(session.Client.GetValue("ProductVersion"), out version))
                    ProductVersion = version;
                return true;
            }
        }

        /// <summary>
        /// The icon in the device's colour ("name_color.ext") first, then the plain one.
        /// </summary>
        public string[] GetLargeIconWithColor(string largeIcon)
        {
            if (string.IsNullOrEmpty(largeIcon) || string.IsNullOrEmpty(DeviceColor))
                return new string[] { largeIcon };
            string colored = Path.Combine(Path.GetDirectoryName(largeIcon), Path.GetFileNameWithoutExtension(largeIcon) + "_" + DeviceColor + Path.GetExtension(largeIcon));
            return new string[] { colored, largeIcon };
        }
    }

    /// <summary>
    /// A lockdown session with the device (connected and started); disposing ends it.
    /// </summary>
    public class Session : IDisposable
    {
        private readonly IntPtr device;

        public Session(IntPtr device)
        {
            this.device = device;
            Client = new LockdownClient(device);
            IsOpen = device != IntPtr.Zero && AMD.AMDeviceConnect(device) == 0 && AMD.AMDeviceStartSession(device) == 0;
        }

        public bool IsOpen { get; private set; }

        public LockdownClient Client { get; private set; }

        public void Dispose()
        {
            if (IsOpen)
            {
                AMD.AMDeviceStopSession(device);
                AMD.AMDeviceDisconnect(device);
                IsOpen = false;
            }
        }
    }

    public class LockdownClient
    {
        private readonly IntPtr device;

        internal LockdownClient(IntPtr device)
        {
            this.device = device;
        }

        public LockdownErrorCode Pair()
        {
            return (LockdownErrorCode)AMD.AMDevicePair(device);
        }

        public LockdownErrorCode EnterRecovery()
        {
            return (LockdownErrorCode)AMD.AMDeviceEnterRecovery(device);
        }

        public string GetValue(string key)
        {
            IntPtr name = AMD.ToCFString(key);
            try
            {
                return AMD.TakeString(AMD.AMDeviceCopyValue(device, IntPtr.Zero, name));
            }
            finally
            {
                AMD.CFRelease(name);
            }
        }
    }

    /// <summary>
    /// A lockdown service of the device; its messages are property lists, each after its length
    /// (4 bytes, big-endian).
    /// </summary>
    public class Service : IDisposable
    {
        private readonly AMDevice device;
        private readonly string name;
        private IntPtr connection;

        public Service(AMDevice device, string name)
        {
            this.device = device;
            this.name = name;
        }

        public bool Start()
        {
            return StartService() == LockdownErrorCode.Success;
        }

        private LockdownErrorCode StartService()
        {
            using (Session session = device.NewSession)
            {
                if (!session.IsOpen)
                    return LockdownErrorCode.InvalidArgument;
                IntPtr serviceName = AMD.ToCFString(name);
                try
                {
                    return (LockdownErrorCode)AMD.AMDeviceSecureStartService(device.Id, serviceName, IntPtr.Zero, out connection);
                }
                finally
                {
                    AMD.CFRelease(serviceName);
                }
            }
        }

        public bool SendPacket(NSDictionary packet, NSPropertyListFormat format)
        {
            byte[] body = format == NSPropertyListFormat.XML ? Encoding.UTF8.GetBytes(packet.SaveToXml()) : packet.GetBytes(format);
            byte[] length = BitConverter.GetBytes(body.Length);
            Array.Reverse(length);
            return Send(length) && Send(body);
        }

        public bool ReceivePacket(out NSDictionary packet)
        {
            packet = null;
            byte[] length = Receive(4);
            if (length == null)
                return false;
            Array.Reverse(length);
            byte[] body = Receive(BitConverter.ToInt32(length, 0));
            if (body == null)
                return false;
            packet = NSDictionary.FromStream(new MemoryStream(body));
            return packet != null;
        }

        /// <summary>
        /// Starts the backup service, which a locked device refuses with its escrow bag, and reads
        /// its first message (its version exchange) when readResponse; keepOpen leaves the service
        /// open after. Once the computer is trusted, a refused pair record or escrow bag read as
        /// the "AfterAgreed" codes.
        /// </summary>
        public LockdownErrorCode StartAndReceiveCreateBackupResponse(bool readResponse, bool keepOpen)
        {
            LockdownErrorCode code = StartService();
            if (code == LockdownErrorCode.InvalidRecord || code == LockdownErrorCode.InvalidHostID)
                code = LockdownErrorCode.InvalidRecordAfterAgreed;
            if (code == LockdownErrorCode.Success && readResponse)
            {
                NSDictionary response;
                if (!ReceivePacket(out response))
                    code = LockdownErrorCode.InvalidEscrowBagAfterAgreed;
            }
            if (!keepOpen)
                Close();
            return code;
        }

        private bool Send(byte[] data)
        {
            return connection != IntPtr.Zero && AMD.AMDServiceConnectionSend(connection, data, (IntPtr)data.Length) == data.Length;
        }

        private byte[] Receive(int count)
        {
            byte[] data = new byte[count];
            int done = 0;
            while (connection != IntPtr.Zero && done < count)
            {
                byte[] part = new byte[count - done];
                int read = AMD.AMDServiceConnectionReceive(connection, part, (IntPtr)part.Length);
                if (read <= 0)
                    return null;
                Array.Copy(part, 0, data, done, read);
                done += read;
            }
            return done == count ? data : null;
        }

        private void Close()
        {
            if (connection != IntPtr.Zero)
            {
                AMD.AMDServiceConnectionInvalidate(connection);
                connection = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public static class BackupService
    {
        public const string ServiceName = "com.apple.mobilebackup2";
    }
}
