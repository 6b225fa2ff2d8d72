/*
 * Represents a media device that mounts as a USB drive. It finds the device's drive and reads a
 * cached description file from it, parsing that text with plain string splitting into identity,
 * firmware, encryption and model fields. It then exposes those fields, drive capacity and track
 * statistics as properties and NSDictionary replies. EnsureBackupReady drives the main path:
 * LoadiPodDetails finds the drive through GetDriveLetters and GetDriveLetters_, which parse the
 * description with iPodDeviceInit, XmlValueSplite, XmlValue and GetModel. EnsureBackupReady then
 * creates the IPodSyncSession and gathers read and write counts. Several getters re-run the parse
 * lazily through RefreshDeviceXml. DeviceName, SetName and a non-library BackupSource rely on the
 * sync session, which only EnsureBackupReady creates.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;
using ZALRELIN.Serialization;

namespace App.Media
{
    /// <summary>
    /// Implements IDisposable to release the file session, media source and sync session it creates
    /// lazily.
    /// </summary>
    internal class IosDeviceBackup : DeviceDescriptor, IDisposable
    {
        #region "Field"
        /// <summary>
        /// Built at the end of iPodDeviceInit and stored in lowercase; it is either hostId alone or
        /// hostId followed by the hex of the unique id.
        /// </summary>
        private string _cacheKey;
        /// <summary>
        /// Filled from the description text; while it is empty, GetDriveLetters_ fetches the
        /// description again and Udid re-runs RefreshDeviceXml.
        /// </summary>
        private string _UniqueId;
        private Version _firmwareVersion;
        private string _model;
        private string _deviceName;
        /// <summary>
        /// Root path of the device's mounted volume; null or empty means no drive was found, and
        /// the capacity, refresh and readiness steps then stop early.
        /// </summary>
        private string _DriveLetters;
        private int _productId;
        /// <summary>
        /// Set by each parse of a description; GetDriveLetters compares it, ignoring case, with the
        /// USB serial to pick the matching drive.
        /// </summary>
        public string hostId;
        /// <summary>
        /// Created on first use by BackupSource and disposed in Dispose.
        /// </summary>
        private IMediaSource _backupSource = null;
        /// <summary>
        /// Created on first use by FileSession and disposed in Dispose.
        /// </summary>
        private IFileAccess _fileSession = null;
        /// <summary>
        /// Free, used and total byte counts of the mounted volume, filled by LoadiPodDetails and
        /// reported by the capacity and summary dictionaries.
        /// </summary>
        private long _FreeBytesAvailable;
        private long _usedBytes;
        private long _TotalNumberOfBytes;
        /// <summary>
        /// Read and write track counts and sizes, filled once by EnsureBackupReady and reported
        /// through Summary; they stay at zero until then.
        /// </summary>
        private int HDDReadCount;
        private long HDDReadSize;
        private int HDDWriteCount;
        private long HDDWriteSize;
        private string _MarketingName;
        private string _backupDate;
        private bool _isEncrypted;
        /// <summary>
        /// USB device info given at construction; Log dereferences its DeviceNode, so it has to be
        /// non-null for any logging to succeed.
        /// </summary>
        private IUSBDeviceBaseInfo m_Device = null;
        /// <summary>
        /// Set by GetModel only for some product codes; the iPhone codes up to IPhone4S and unknown
        /// codes leave its earlier value.
        /// </summary>
        public int ConnectionMode;
        /// <summary>
        /// Null until EnsureBackupReady finds the drive and its required folder; that method uses a
        /// non-null value as its sign that setup is done.
        /// </summary>
        private IPodSyncSession _syncSession = null;
        /// <summary>
        /// The monitor object taken and released by EnterSyncLock and ExitSyncLock.
        /// </summary>
        private object obLock = new object();
        #endregion
        #region "Extend"

        /// <summary>
        /// Stores the USB info only; no drive or file work happens until EnsureBackupReady or one
        /// of the lazy getters runs.
        /// </summary>
        public IosDeviceBackup(IUSBDeviceBaseInfo device)
        {
            m_Device = device;
        }

        /// <summary>
        /// Sets the model from the USB info, then looks for the drive, first by serial match and
        /// then by falling back to the first drive mounted under the device node. It reads capacity
        /// from that drive. For example, 16,000,000,000 total bytes and 4,000,000,000 free bytes
        /// give 12,000,000,000 used. Any exception is logged and leaves the fields as far as they
        /// got.
        /// </summary>
        private void LoadiPodDetails(IUSBDeviceBaseInfo device)
        {
            try
            {
                _model = device.Model;
                Log(string.Format(StringTable.ReadString(5296), device.Model), LogLevel.Info);
                _DriveLetters = GetDriveLetters(device.PSN);
                Log(string.Format(StringTable.ReadString(5444), _DriveLetters), LogLevel.Info);
                // The serial search found nothing, so the drive comes from the device node's own
                // mount list when that list has at least one entry.
                if (string.IsNullOrEmpty(_DriveLetters))
                {
                    DriveInfo[] drives = device.DeviceNode.MountDrives;
                    if (drives.Length > 0)
                    {
                        _DriveLetters = drives[0].Name;
                    }
                    Log(string.Format(StringTable.ReadString(5586), drives.Length, _DriveLetters), LogLevel.Info);
                }
                // With no drive, the capacity fields keep their earlier values, which are zero on
                // a first call.
                if (string.IsNullOrEmpty(_DriveLetters))
                {
                    return;
                }
                DriveInfo di = new DriveInfo(_DriveLetters);
                _FreeBytesAvailable = di.AvailableFreeSpace;
                _TotalNumberOfBytes = di.TotalSize;
                _usedBytes = _TotalNumberOfBytes - _FreeBytesAvailable;
            }
            catch (Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(5836), ex);
            }
        }
        /// <summary>
        /// Sends each message both to the general log and to the per-device connection collector.
        /// </summary>
        protected void Log(string strInfo, LogLevel level)
        {
            Loger.WriteLine(strInfo, level);
            ConnectionDataCollector.Log(m_Device.DeviceNode, level, strInfo);
        }
        public void SetParentWindow(IntPtr parentHandle)
        {
        }

        /// <summary>
        /// Maps a numeric product code to a model name from the string table and, for most codes, a
        /// connection mode. For example, 7 gives IPad and mode 1, and 130 gives IPodNano4 and mode
        /// 0. Default, the reserved values and any unlisted number change nothing, so the model
        /// read from the USB info stays.
        /// </summary>
        private void GetModel(int productId)
        {
            switch ((DeviceStatusCode)productId)
            {
                case DeviceStatusCode.Default:
                    break;
                case DeviceStatusCode.IPhone:
                    _model = StringTable.ReadString(5980);
                    break;
                case DeviceStatusCode.IPhone3G:
                    _model = StringTable.ReadString(5999);
                    break;
                case DeviceStatusCode.IPhone3GS:
                    _model = StringTable.ReadString(6018);
                    break;
                case DeviceStatusCode.IPhone4:
                    _model = StringTable.ReadString(6037);
                    break;
                case DeviceStatusCode.IPhone4S:
                    _model = StringTable.ReadString(6056);
                    break;
                case DeviceStatusCode.IPhone5:
                    _model = StringTable.ReadString(6079);
                    ConnectionMode = 0;
                    break;
                case DeviceStatusCode.IPad:
                    _model = StringTable.ReadString(6100);
                    ConnectionMode = 1;
                    break;
                case DeviceStatusCode.IPad3:
                    _model = StringTable.ReadString(6121);
                    ConnectionMode = 1;
                    break;
                case DeviceStatusCode.IPad4:
                    _model = StringTable.ReadString(6142);
                    ConnectionMode = 1;
                    break;
                case DeviceStatusCode.IPad2:
                    _model = StringTable.ReadString(6167);
                    ConnectionMode = 1;
                    break;
                case DeviceStatusCode.IPad_3:
                    _model = StringTable.ReadString(6188);
                    ConnectionMode = 1;
                    break;
                case DeviceStatusCode.IPadMINI:
                    _model = StringTable.ReadString(6209);
                    ConnectionMode = 1;
                    break;
                case DeviceStatusCode.IPod:
                    _model = StringTable.ReadString(6230);
                    ConnectionMode = 3;
                    break;
                case DeviceStatusCode.IPodClassic1:
                    _model = StringTable.ReadString(6251);
                    ConnectionMode = 3;
                    break;
                case DeviceStatusCode.IPodClassic2:
                    _model = StringTable.ReadString(6272);
                    ConnectionMode = 0;
                    break;
                case DeviceStatusCode.IPodNano4:
                    _model = StringTable.ReadString(6299);
                    ConnectionMode = 0;
                    break;
                case DeviceStatusCode.IPodClassic3:
                    _model = StringTable.ReadString(6326);
                    ConnectionMode = 0;
                    break;
                case DeviceStatusCode.IPodNano5:
                    _model = StringTable.ReadString(6353);
                    ConnectionMode = 0;
                    break;
            }
        }

        /// <summary>
        /// Scans the ready removable drives. Each drive that holds a given folder has its
        /// description parsed, which sets hostId, and the first drive whose hostId equals the
        /// serial, ignoring case, is returned. It returns null when no drive matches or anything
        /// throws. Fields parsed from a drive that did not match stay set.
        /// </summary>
        private string GetDriveLetters(string serialNumber)
        {
            try
            {
                Log(StringTable.ReadString(6380), LogLevel.Info);
                DriveInfo[] AllDrive = DriveInfo.GetDrives();
                DriveInfo[] strs = AllDrive;
                for (int i = 0; i < strs.Length; i++)
                {
                    DriveInfo drive = strs[i];
                    // A drive that is not ready is skipped before its DriveType is read, because
                    // DriveInfo members throw IOException on such drives.
                    if (!drive.IsReady)
                    {
                        continue;
                    }
                    // Only removable drives are examined; every other drive type falls through the
                    // switch.
                    switch (drive.DriveType)
                    {
                        case DriveType.Removable:
                            {
                                Log(string.Format(StringTable.ReadString(6451), drive.Name), LogLevel.Info);
                                string path = Path.Combine(drive.Name, StringTable.ReadString(6605));
                                if (Directory.Exists(path))
                                {
                                    Log(string.Format(StringTable.ReadString(6646), path), LogLevel.Info);
                                    GetDriveLetters_(drive.Name);
                                    Log(string.Format(StringTable.ReadString(6812), hostId.ToLower(), serialNumber.ToLower()), LogLevel.Info);
                                    if (hostId.ToLower() == serialNumber.ToLower())
                                    {
                                        return drive.Name;
                                    }
                                }
                                else
                                {
                                    Log(string.Format(StringTable.ReadString(7008), path), LogLevel.Info);
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write(ex);
            }
            return null;
        }

        /// <summary>
        /// Gets the description text for one drive. A cached file under a folder on the drive is
        /// preferred; otherwise the text comes from DeviceXml.Get and is written to that file when
        /// non-empty. Parsing the text updates the shared fields, including hostId, which the
        /// caller compares next.
        /// </summary>
        private void GetDriveLetters_(string driverLetter)
        {
            try
            {
                Log(StringTable.ReadString(7107), LogLevel.Info);
                string driveMrxFile = string.Empty;
                string driveMrxPath = string.Empty;
                driveMrxPath = PathUtils.Combine(driverLetter, StringTable.ReadString(7214), StringTable.ReadString(7239));
                if (!Directory.Exists(driveMrxPath))
                {
                    Log(string.Format(StringTable.ReadString(7252), driveMrxPath), LogLevel.Info);
                    // The folder is created here so that the later File.WriteAllText calls have a
                    // place to write.
                    Directory.CreateDirectory(driveMrxPath);
                }
                driveMrxFile = Path.Combine(driveMrxPath, StringTable.ReadString(7410));
                string header = string.Empty;
                if (File.Exists(driveMrxFile))
                {
                    Log(string.Format(StringTable.ReadString(7447), driveMrxFile), LogLevel.Info);
                    header = File.ReadAllText(driveMrxFile);
                }
                else
                {
                    Log(string.Format(StringTable.ReadString(7585), driveMrxFile), LogLevel.Info);
                    #region "Get"
                    header = DeviceXml.Get(driverLetter);
                    if (!string.IsNullOrEmpty(header))
                    {
                        Log(StringTable.ReadString(7757), LogLevel.Info);
                        File.WriteAllText(driveMrxFile, header);
                    }
                    else
                    {
                        Log(StringTable.ReadString(7939), LogLevel.Info);
                    }
                    #endregion

                }
                // With no text at all, nothing is parsed and every field keeps the values from any
                // earlier drive.
                if (!string.IsNullOrEmpty(header))
                {
                    Log(StringTable.ReadString(8115), LogLevel.Info);
                    iPodDeviceInit(header);
                    Log(StringTable.ReadString(8259), LogLevel.Info);
                    // A cached description with no unique id counts as stale. It is fetched again
                    // and, when the new fetch returns text, overwrites the cache and is parsed a
                    // second time.
                    if (string.IsNullOrEmpty(_UniqueId))
                    {
                        Log(StringTable.ReadString(8399), LogLevel.Info);
                        try
                        {
                            // If this fetch throws, header still holds the cached text, so the
                            // block below writes that same text back and parses it once more.
                            header = DeviceXml.Get(driverLetter);
                        }
                        catch (Exception ex)
                        {
                            Log(StringTable.ReadString(8571) + ex.Message, LogLevel.Error);
                        }
                        if (!string.IsNullOrEmpty(header))
                        {
                            File.WriteAllText(driveMrxFile, header);
                            iPodDeviceInit(header);
                        }
                    }
                }
                else
                {
                    Log(StringTable.ReadString(8727), LogLevel.Info);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(8838), ex);
            }
        }

        /// <summary>
        /// Removes two table strings from the text, finds keystring, and returns what lies between
        /// the end of keystring and the first split found at or after the key. For example, with
        /// text "key=42;x", keystring "key=" and split ";", istart is 0, iend is 6, iLen is 6 - 0 -
        /// 4 = 2, and the result is "42". A missing key gives empty. A missing split gives iend =
        /// istart - 1 and a negative length; Substring then throws, and the catch turns that into
        /// empty.
        /// </summary>
        private string XmlValue(string dString, string keystring, string split)
        {
            string xmlValue = string.Empty;
            try
            {
                dString = dString.Replace(StringTable.ReadString(8961), string.Empty);
                dString = dString.Replace(StringTable.ReadString(1371), string.Empty);
                int istart = dString.IndexOf(keystring);
                if (istart >= 0)
                {
                    string TmpBuildField = dString.Substring(istart);

                    int iend = istart + TmpBuildField.IndexOf(split);
                    int iLen = iend - istart - keystring.Length;
                    // The key sits at the very end of the text, so nothing follows it and the
                    // value is empty.
                    if ((istart + keystring.Length) >= dString.Length)
                    {
                        xmlValue = string.Empty;
                    }
                    else
                    {
                        xmlValue = dString.Substring(istart + keystring.Length, iLen);
                    }
                }
            }
            catch (Exception)
            {
                xmlValue = string.Empty;
            }
            return xmlValue;
        }

        /// <summary>
        /// Splits the text on both keystring and split and drops empty pieces. For example,
        /// "A&lt;k&gt;B&lt;s&gt;C" split on "&lt;k&gt;" and "&lt;s&gt;" gives A, B, C, and callers
        /// read element 1. On an exception strs is null, and a caller's Length check then throws
        /// into iPodDeviceInit's catch.
        /// </summary>
        private void XmlValueSplite(string dString, string keystring, string split, out string[] strs)
        {
            try
            {
                string[] stringSeparators = new string[] { keystring, split };
                dString = dString.Replace(StringTable.ReadString(8961), string.Empty);
                dString = dString.Replace(StringTable.ReadString(1371), string.Empty);
                strs = dString.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception)
            {
                strs = null;
            }
        }

        /// <summary>
        /// Pulls a series of values out of the description. Each value comes from piece 1 of a
        /// split on a section key, followed by an XmlValue lookup inside that piece. Only
        /// _isEncrypted is reset first; a missing section leaves its field as it was. Any exception
        /// is logged and aborts the remaining steps, so later fields, the model and the cache key
        /// keep their earlier values.
        /// </summary>
        private void iPodDeviceInit(string dString)
        {
            try
            {
                Log(StringTable.ReadString(8966), LogLevel.Info);
                _isEncrypted = false;

                string[] FirmwareVersionRaw, EntityStr, strs, versionStrs, StorageCapacityStrings, BaseChassisRevision, devicetypecode;
                XmlValueSplite(dString, StringTable.ReadString(9142), StringTable.ReadString(9181), out devicetypecode);
                if (devicetypecode.Length >= 2)
                {
                    string validity = XmlValue(devicetypecode[1], StringTable.ReadString(9198), StringTable.ReadString(9217));
                    if (!string.IsNullOrEmpty(validity))
                    {
                        // Any non-zero number marks the device as encrypted; non-numeric text
                        // makes Convert.ToInt32 throw and ends the parse.
                        int iValidity = Convert.ToInt32(validity);
                        if (iValidity == 0)
                        {
                            _isEncrypted = false;
                        }
                        else { _isEncrypted = true; }
                    }
                }

                XmlValueSplite(dString, StringTable.ReadString(9238), StringTable.ReadString(9181), out BaseChassisRevision);
                if (BaseChassisRevision.Length >= 2)
                {
                    _backupDate = XmlValue(BaseChassisRevision[1], StringTable.ReadString(9277), StringTable.ReadString(9294));
                }

                XmlValueSplite(dString, StringTable.ReadString(9313), StringTable.ReadString(9181), out StorageCapacityStrings);
                if (StorageCapacityStrings.Length >= 2)
                {
                    _MarketingName = XmlValue(StorageCapacityStrings[1], StringTable.ReadString(9277), StringTable.ReadString(9294));
                }
                XmlValueSplite(dString, StringTable.ReadString(9368), StringTable.ReadString(9181), out FirmwareVersionRaw);
                if (FirmwareVersionRaw.Length >= 2)
                {
                    _UniqueId = XmlValue(FirmwareVersionRaw[1], StringTable.ReadString(9277), StringTable.ReadString(9294));
                }

                Log(StringTable.ReadString(9415), LogLevel.Info);

                XmlValueSplite(dString, StringTable.ReadString(9446), StringTable.ReadString(9181), out EntityStr);
                if (EntityStr.Length >= 2)
                {
                    hostId = XmlValue(EntityStr[1], StringTable.ReadString(9277), StringTable.ReadString(9294));
                }

                Log(StringTable.ReadString(9493) + hostId, LogLevel.Info);

                XmlValueSplite(dString, StringTable.ReadString(9526), StringTable.ReadString(9181), out strs);
                if (strs.Length >= 2)
                {
                    // An empty value gives 0, which GetModel treats as the
                    // default case and leaves _model unchanged; a non-numeric value throws and
                    // aborts the rest of the parse.
                    string productIdText = XmlValue(strs[1], StringTable.ReadString(9198), StringTable.ReadString(9217));
                    _productId = string.IsNullOrEmpty(productIdText) ? 0 : Convert.ToInt32(productIdText);
                }
                XmlValueSplite(dString, StringTable.ReadString(9565), StringTable.ReadString(9181), out versionStrs);
                if (versionStrs.Length >= 2)
                {
                    string result = XmlValue(versionStrs[1], StringTable.ReadString(9277), StringTable.ReadString(9294));
                    try
                    {
                        if (!string.IsNullOrEmpty(result))
                        {
                            // System.Version needs two to four numeric parts, such as "4.2.1".
                            // Other text is logged and leaves null, which makes the
                            // FirmwareVersion getter refresh again on its next read.
                            _firmwareVersion = new Version(result);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log(string.Format(StringTable.ReadString(9616), ex.StackTrace), LogLevel.Error);
                        _firmwareVersion = null;
                    }
                }
                // Runs after the product id is read; an unknown code keeps the model taken earlier
                // from the USB info.
                GetModel(_productId);

                string tmpm = _model.ToLower();
                if (tmpm.Contains(StringTable.ReadString(924)))
                {
                    // BitConverter.ToString turns each ASCII byte of the unique id into two hex
                    // digits joined by hyphens; for example, "AB" becomes "41-42". The Replace
                    // then removes a table string from that text before it is appended to hostId.
                    _cacheKey = hostId + BitConverter.ToString(Encoding.ASCII.GetBytes(_UniqueId)).Replace(StringTable.ReadString(9707), string.Empty);
                    // A key shorter than 40 characters gets one table string appended; nothing
                    // here checks the length reached afterwards.
                    if (_cacheKey.Length < 40)
                    {
                        _cacheKey += StringTable.ReadString(9710);
                    }
                }
                else
                {
                    _cacheKey = hostId;
                }
                // Lowercasing also lowers the hex letters, so the key keeps one fixed case.
                _cacheKey = _cacheKey.ToLower();

            }
            catch (Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(9715), ex);
            }
        }

        /// <summary>
        /// Returns true without any work once the sync session exists, so track counts are gathered
        /// only on the first successful call.
        /// </summary>
        public bool EnsureBackupReady()
        {
            Log(StringTable.ReadString(9794), LogLevel.Info);
            if (_syncSession == null)
            {
                LoadiPodDetails(m_Device);
                // Returns false without creating the session, so a later call runs the whole
                // search again.
                if (string.IsNullOrEmpty(_DriveLetters))
                {
                    Log(StringTable.ReadString(9853), LogLevel.Info);
                    return false;
                }
                string diskXml = PathUtils.Combine(_DriveLetters, StringTable.ReadString(7214), StringTable.ReadString(9958));
                // The drive also needs this folder before a sync session is made for it.
                if (!Directory.Exists(diskXml))
                {
                    Log(string.Format(StringTable.ReadString(9971), diskXml), LogLevel.Info);
                    return false;
                }
                else
                {
                    // The session is stored before the counts are read, so later calls return true
                    // even if every count query fails.
                    _syncSession = new IPodSyncSession(this);
                    bool isOk = false;
                    // Only the sizes are reset here; the counts keep earlier values when a query
                    // does not set them.
                    HDDReadSize = 0;
                    HDDWriteSize = 0;
                    // Write counts and sizes are queried only after the read count succeeds; the
                    // results of the later three queries are not checked.
                    isOk = _syncSession.TryGetTrackCount(out HDDReadCount, AccessFlags.Read);
                    if (isOk)
                    {
                        _syncSession.TryGetTotalSizeByKind(out HDDReadSize, AccessFlags.Read);
                        bool isReadok = _syncSession.TryGetTrackCount(out HDDWriteCount, AccessFlags.Write);
                        bool isWok = _syncSession.TryGetTotalSizeByKind(out HDDWriteSize, AccessFlags.Write);

                    }
                    Log(string.Format(StringTable.ReadString(10080), HDDReadCount, HDDWriteCount), LogLevel.Info);
                }
            }
            return true;
        }

        /// <summary>
        /// Logs the USB serial and always reports success.
        /// </summary>
        public bool LogPsn()
        {
            Log(string.Format(StringTable.ReadString(10226), m_Device.PSN), LogLevel.Info);
            return true;
        }

        /// <summary>
        /// Repeats the cache-or-fetch step of GetDriveLetters_ on the drive already found, without
        /// the second fetch for a missing unique id. It does nothing while no drive is known.
        /// CacheKey, Udid and FirmwareVersion call it lazily, so before a drive is found they
        /// return whatever the fields hold.
        /// </summary>
        public void RefreshDeviceXml()
        {
            try
            {
                string diskXml = string.Empty;
                string driveMrxPath = string.Empty;
                if (string.IsNullOrEmpty(_DriveLetters))
                {
                    return;
                }
                driveMrxPath = PathUtils.Combine(_DriveLetters, StringTable.ReadString(7214), StringTable.ReadString(7239));
                if (!Directory.Exists(driveMrxPath))
                {
                    Directory.CreateDirectory(driveMrxPath);
                }
                diskXml = Path.Combine(driveMrxPath, StringTable.ReadString(7410));
                string header = string.Empty;
                if (File.Exists(diskXml))
                {
                    header = File.ReadAllText(diskXml);
                }
                else
                {
                    header = DeviceXml.Get(_DriveLetters);
                    if (!string.IsNullOrEmpty(header))
                    {
                        File.WriteAllText(diskXml, header);
                    }
                }
                if (!string.IsNullOrEmpty(header))
                {
                    iPodDeviceInit(header);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(StringTable.ReadString(10293), ex);
            }
        }

        /// <summary>
        /// Monitor.Enter on the shared lock object; it is reentrant and must be matched by
        /// ExitSyncLock on the same thread.
        /// </summary>
        public void EnterSyncLock()
        {
            Monitor.Enter(obLock);
        }
        /// <summary>
        /// A null or empty request is turned into the table string for device info, so request is
        /// never null past that point. Two other table strings choose capacity or physical model.
        /// Any other request returns null.
        /// </summary>
        public NSDictionary BuildInfoDictionary(string request)
        {
            NSDictionary dic = null;
            if (string.IsNullOrEmpty(request))
            {
                request = StringTable.ReadString(10360);
            }
            if (request != null)
            {
                if (!(request == StringTable.ReadString(10360)))
                {
                    if (request == StringTable.ReadString(10375))
                    {
                        dic = Do_RequestCapacity();
                    }
                    else if (request == StringTable.ReadString(3520))
                    {
                        dic = Do_Request_PhysicalModel();
                    }
                }
                else
                {
                    dic = Do_RequestDeviceInfo();
                }
            }
            return dic;
        }

        private NSDictionary Do_Request_PhysicalModel()
        {
            NSDictionary dic = new NSDictionary();
            // The marketing name is added only when the parse found one, so the dictionary can be
            // empty.
            if (!string.IsNullOrEmpty(_MarketingName))
            {
                dic.Add(StringTable.ReadString(3325), _MarketingName);
            }
            return dic;
        }

        /// <summary>
        /// Reports total and free bytes as longs, plus two entries fixed at the int value 0.
        /// </summary>
        private NSDictionary Do_RequestCapacity()
        {
            NSDictionary dic = new NSDictionary();
            dic.Add(StringTable.ReadString(10416), _TotalNumberOfBytes);
            dic.Add(StringTable.ReadString(10451), _FreeBytesAvailable);
            dic.Add(StringTable.ReadString(10488), 0);
            dic.Add(StringTable.ReadString(10529), 0);
            return dic;
        }

        /// <summary>
        /// Reading DeviceName can query the sync session, and reading FirmwareVersion can trigger
        /// RefreshDeviceXml.
        /// </summary>
        private NSDictionary Do_RequestDeviceInfo()
        {
            NSDictionary dic = new NSDictionary();
            dic.Add(StringTable.ReadString(3250), Vendor);
            dic.Add(StringTable.ReadString(3567), DeviceName);
            dic.Add(StringTable.ReadString(10568), FirmwareVersion);
            dic.Add(StringTable.ReadString(4539), BackupDate);
            dic.Add(StringTable.ReadString(3880), IsEncrypted);
            return dic;
        }
        /// <summary>
        /// Monitor.Exit throws SynchronizationLockException when the calling thread does not hold
        /// the lock.
        /// </summary>
        public void ExitSyncLock()
        {
            Monitor.Exit(obLock);
        }

        /// <summary>
        /// Always answers that no password is needed, whatever is passed.
        /// </summary>
        public bool IsPasswordRequired(string password)
        {
            return false;
        }

        /// <summary>
        /// Wraps one count and one byte size under two table keys.
        /// </summary>
        private NSDictionary Get_TransferInfo(int count, long size)
        {
            NSDictionary TransferInfo = new NSDictionary();
            TransferInfo.Add(StringTable.ReadString(2569), count);
            TransferInfo.Add(StringTable.ReadString(2582), size);
            return TransferInfo;
        }

        /// <summary>
        /// Builds an outer dictionary holding one content dictionary. That content holds free and
        /// total bytes and a mount point dictionary, which carries the read and write transfer
        /// info. It returns null if building throws.
        /// </summary>
        private NSDictionary Get_HostInfo()
        {
            try
            {
                NSDictionary HostInfo = new NSDictionary();
                NSDictionary HostInfoContent = new NSDictionary();
                NSDictionary VolumeMounPoint = new NSDictionary();

                HostInfo.Add(StringTable.ReadString(2355), HostInfoContent);
                HostInfoContent.Add(StringTable.ReadString(2423), VolumeMounPoint);
                HostInfoContent.Add(StringTable.ReadString(10587), _FreeBytesAvailable);
                HostInfoContent.Add(StringTable.ReadString(10606), _TotalNumberOfBytes);

                VolumeMounPoint.Add(StringTable.ReadString(2434), Get_TransferInfo(HDDReadCount, HDDReadSize));
                VolumeMounPoint.Add(StringTable.ReadString(2115), Get_TransferInfo(HDDWriteCount, HDDWriteSize));
                return HostInfo;
            }
            catch (Exception ex)
            {
                Log(StringTable.ReadString(10631) + ex.Message, LogLevel.Error);
                return null;
            }
        }

        /// <summary>
        /// Disposes each object that exists. When BackupSource handed out the sync session,
        /// _backupSource and _syncSession are the same object, so it gets Dispose twice. The fields
        /// are not cleared, so a second Dispose call repeats all of this.
        /// </summary>
        public void Dispose()
        {
            if (_fileSession != null)
            {
                _fileSession.Dispose();
            }
            if (_backupSource != null)
            {
                _backupSource.Dispose();
            }
            if (_syncSession != null)
            {
                _syncSession.Dispose();
            }
        }

        /// <summary>
        /// Ignores request and key, writes value through the sync session and always returns true;
        /// the session has to exist first.
        /// </summary>
        internal bool SetName(string request, string key, string value)
        {
            _syncSession.WriteDatabaseFile(value);
            return true;
        }

        public string Passcode
        {
            get
            {
                return string.Empty;
            }
        }

        public string Password
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the numeric product code from the description, zero when none was read.
        /// </summary>
        public int SyncVersion
        {
            get
            {
                return _productId;
            }
        }

        public string MountPoint
        {
            get
            {
                return _DriveLetters;
            }
        }

        /// <summary>
        /// The name is read once from the sync session and then cached; if the read fails, the
        /// model name is used instead. The setter writes through SetName and caches the new value.
        /// </summary>
        public string DeviceName
        {
            get
            {
                if (string.IsNullOrEmpty(_deviceName))
                {
                    bool isOk = _syncSession.ReadDatabaseFile(out _deviceName);
                    if (!isOk)
                    {
                        _deviceName = _model;
                    }
                }
                return _deviceName;
            }
            set
            {
                if (SetName(string.Empty, StringTable.ReadString(3567), value))
                {
                    _deviceName = value;
                }
            }
        }

        public string Vendor
        {
            get
            {
                return StringTable.ReadString(3108);
            }
        }

        public string ProductType
        {
            get
            {
                return _model;
            }
        }

        public string DisplayModel
        {
            get
            {
                return _model;
            }
        }

        public int FormatVersion
        {
            get
            {
                return 1;
            }
        }

        public int MinorVersion
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// A missing key triggers one refresh; the result can still be null or empty if no drive is
        /// known.
        /// </summary>
        public string CacheKey
        {
            get
            {
                if (string.IsNullOrEmpty(_cacheKey))
                {
                    RefreshDeviceXml();
                }
                return _cacheKey;
            }
        }

        public string Udid
        {
            get
            {
                if (string.IsNullOrEmpty(_UniqueId))
                {
                    RefreshDeviceXml();
                }
                return _UniqueId;
            }
        }

        public Version FirmwareVersion
        {
            get
            {
                if (_firmwareVersion == null)
                {
                    RefreshDeviceXml();
                }
                return _firmwareVersion;
            }
        }

        public string BackupDate
        {
            get
            {
                return _backupDate;
            }
        }

        public bool IsEncrypted
        {
            get
            {
                return _isEncrypted;
            }
        }

        public bool IsSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Creates a LocalStorage for this device on first access and reuses it after that.
        /// </summary>
        public IFileAccess FileSession
        {
            get
            {
                if (_fileSession == null)
                {
                    _fileSession = new LocalStorage(this);
                }
                return _fileSession;
            }
        }

        /// <summary>
        /// When the lowercase model contains one of three table strings, a MediaLibrary over the
        /// drive root is used. Otherwise the sync session itself is used, which is null before
        /// EnsureBackupReady. Once a source is stored, it is kept even if the model changes later.
        /// </summary>
        public IMediaSource BackupSource
        {
            get
            {
                if (_model.ToLower().Contains(StringTable.ReadString(935)) || (_model.ToLower().Contains(StringTable.ReadString(924)) || _model.ToLower().Contains(StringTable.ReadString(946))))
                {
                    if (_backupSource == null)
                    {
                        _backupSource = new MediaLibrary(this, _DriveLetters);
                    }
                }
                else if (_backupSource == null)
                {
                    _backupSource = _syncSession;
                }
                return _backupSource;
            }
        }

        /// <summary>
        /// Builds a fresh dictionary on every read, so later changes to counts and capacity show
        /// up.
        /// </summary>
        public NSDictionary Summary
        {
            get
            {
                return Get_HostInfo();
            }
        }

        public DeviceCapability DataKind
        {
            get
            {
                return DeviceCapability.Media;
            }
        }

        /// <summary>
        /// Numeric product codes found in the description; the numbers have gaps, and the four
        /// reserved values have no case in GetModel.
        /// </summary>
        private enum DeviceStatusCode : int
        {
            Default = 0,
            IPhone = 1,
            IPhone3G = 2,
            IPhone3GS = 3,
            IPhone4 = 4,
            IPhone4S = 5,
            IPhone5 = 6,
            IPad = 7,
            IPad3 = 9,
            IPad4 = 11,
            IPad2 = 12,
            IPad_3 = 15,
            IPadMINI = 16,
            IPod = 17,
            IPodClassic1 = 18,
            IPodClassic2 = 128,
            IPodNano4 = 130,
            IPodClassic3 = 132,
            IPodNano5 = 133,
            Reserved1 = 2000,
            Reserved2 = 2001,
            Reserved3 = 2002,
            Reserved4 = 2003,
        }
        #endregion
    }
}
