/*
 * Reads one device backup folder and finds the files stored in it, and also keeps shared music and
 * playlist state for transfer. ParseBackupInfo first checks that the required plist files and two
 * fixed database files exist. It then loads Status.plist, Manifest.plist and Info.plist into
 * record objects and reads the file record list from Manifest.mbdb. The path properties join fixed
 * file names to the folder, and GetPhotoPath looks up records by their domain-prefixed path.
 * BackupDiretoryManager scans the platform's MobileSync backup root and keeps each subfolder that
 * parses. It also holds static music state: one shared music device that is loaded on demand, the
 * playlists, and the IDs of playlists chosen for transfer. Status, MainFest and
 * BackupFileRecordList stay null until ParseBackupInfo has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Serialization;
using System.Diagnostics;
using System.IO;
using ZALRELIN.Common;
using App.Contacts;

namespace ZALRELIN.Device.iTunesBackup
{
    /// <summary>
    /// Wraps one backup folder; every value other than the path is filled and cached by
    /// ParseBackupInfo.
    /// </summary>
    public class BackupDiretoryInfo : IBackupFileInfo
    {
        private bool _isEncryption = false;
        private BackupMobileDevice _device = null;
        private StatusRecord _status = null;
        private MainFestRecord _mainfest = null;
        private bool _valid = false;
        private List<MBFileRecord> _records = null;
        private string _name = string.Empty;
        private string _path = string.Empty;
        /// <summary>
        /// Holds the time of construction until ParseBackupInfo replaces it with the Status.plist
        /// date.
        /// </summary>
        private DateTime _creationTime = DateTime.Now;
        public BackupDiretoryInfo(string backupDiretory)
        {
            _path = backupDiretory;
        }

        /// <summary>
        /// Returns false when a required file is missing or when any step throws, and writes the
        /// exception to Trace; returns true only after the record list is read.
        /// </summary>
        public bool ParseBackupInfo()
        {
            try
            {
                // Once the required files have been found, the flag stays true, so later calls
                // return at once without repeating the reads below.
                if (_valid)
                {
                    return _valid;
                }
                string infoPath = Path.Combine(FilePath, "Info.plist");
                string statusPath = Path.Combine(FilePath, "Status.plist");
                // SMSDBFullPath and ContactDBFullPath return an empty string when their file is
                // absent, and File.Exists on an empty string is false, so the folder is rejected.
                if (!File.Exists(SMSDBFullPath) || !File.Exists(ContactDBFullPath) || !File.Exists(infoPath) || !File.Exists(statusPath))
                {
                    _valid = false;
                    return _valid;
                }
                _valid = true;
                // A failed read or parse gives a default-constructed record rather than an
                // exception.
                _status = ReadPListRecord<StatusRecord>("Status.plist");
                _mainfest = ReadPListRecord<MainFestRecord>("Manifest.plist");
                NSDictionary stringInfo = null;
                // Info.plist keys are first copied one at a time, and any failure is ignored so
                // that the typed read below can still fill the fields.
                try
                {
                    stringInfo = NSDictionary.FromFile(infoPath);
                    if (stringInfo.ContainsKey("IMEI"))
                        _mainfest.IMEI = stringInfo["IMEI"].ToString();
                    if (stringInfo.ContainsKey("Display Name"))
                        _mainfest.DisplayName = stringInfo["Display Name"].ToString();
                    if (stringInfo.ContainsKey("iTunes Version"))
                        _mainfest.MyiTunesVersion = new Version(stringInfo["iTunes Version"].ToString());
                    // The name and the display name both come from the same "Display Name" key.
                    if (stringInfo.ContainsKey("Display Name"))
                        _name = stringInfo["Display Name"].ToString();
                }
                catch
                {
                    //OK
                }
                try
                {
                    // This second pass overwrites the values from the first pass; new Version
                    // throws on a null or badly formed iTunesVersion, and then _name and
                    // _creationTime keep their earlier values.
                    MainFestRecord mainfest = ReadPListRecord<MainFestRecord>("Info.plist");
                    _mainfest.IMEI = mainfest.IMEI;
                    _mainfest.DisplayName = mainfest.DisplayName;
                    _mainfest.MyiTunesVersion = new Version(mainfest.iTunesVersion);
                    _name = mainfest.DisplayName;
                    _creationTime = mainfest.LastBackupDate;
                }
                catch
                {
                    //OK
                }

                // This line runs after the Info.plist pass, so the Status.plist date always
                // replaces LastBackupDate as the creation time.
                _creationTime = _status.Date;

                _isEncryption = _mainfest.IsEncrypted;
                // Each record read from Manifest.mbdb carries a Path and a key; GetPhotoPath uses
                // the key as the file name inside the backup folder.
                Manifest manifestData = new Manifest(Path.Combine(FilePath, "Manifest.mbdb"));
                _records = manifestData.ReadMBFileRecordList();
                return true;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
                return false;
            }
        }

        /// <summary>
        /// Creates a T with its parameterless constructor and replaces it with the deserialized
        /// plist when the file loads; every exception is swallowed and the current record is
        /// returned.
        /// </summary>
        private T ReadPListRecord<T>(string plistPath) where T : class
        {
            T record = Activator.CreateInstance<T>();
            try
            {
                string path = Path.Combine(_path, plistPath);
                NSDictionary dic = NSDictionary.FromFile(path);
                if (dic != null)
                {
                    NSDictionary newDic = new NSDictionary();
                    foreach (var v in dic)
                        newDic.Add(v.Key.Replace("com.apple.mobilebackup", string.Empty).Replace("com.apple.MobileBackup", string.Empty), v.Value);
                    PListSerializer serializer = new PListSerializer();
                    record = serializer.Deserialize(newDic, typeof(T)) as T;
                }
            }
            catch (Exception)
            {
            }
            return record;
        }

        public StatusRecord Status
        {
            get { return _status; }
        }
        public List<MBFileRecord> BackupFileRecordList
        {
            get { return _records; }
        }

        public MainFestRecord MainFest
        {
            get { return _mainfest; }
        }

        /// <summary>
        /// Each database path property joins a fixed file name to the folder and returns an empty
        /// string, not null, when that file is absent.
        /// </summary>
        public string SMSDBFullPath
        {
            get
            {
                string path = Path.Combine(FilePath, "3d0d7e5fb2ce288813306e4d4636395e047a3d28");
                if (File.Exists(path))
                    return path;
                return string.Empty;
            }
        }

        public string ContactDBFullPath
        {
            get
            {
                string path = Path.Combine(FilePath, "31bb7ba8914766d4ba40d6dfb6113c8b614be442");
                if (File.Exists(path))
                    return path;
                return string.Empty;
            }
        }

        public string ContactImageDBFullPath
        {
            get
            {
                string path = Path.Combine(FilePath, "cd6702cea29fe89cf280a76794405adb17f9a0ee");
                if (File.Exists(path))
                    return path;
                return string.Empty;
            }
        }


        public string ContactAccountDBFullPath
        {
            get
            {
                string path = Path.Combine(FilePath, "b046ec1f2aaaf7b453223b86c98e8412e62ad5fc");
                if (File.Exists(path))
                    return path;
                return string.Empty;
            }
        }


        public string CalllogDBFullPath
        {
            get
            {
                string path = Path.Combine(FilePath, "2b2b0084a1bc3a5ac8c27afdf14afb42c61a19ca");
                if (File.Exists(path))
                    return path;
                return string.Empty;
            }
        }

        public string CalllogDBFullPath_iOS8
        {
            get
            {
                string path = Path.Combine(FilePath, "5a4935c78a5255723f707230a451d79c540d2741");
                if (File.Exists(path))
                    return path;
                return string.Empty;
            }
        }

        public string CalendarDBFullPath
        {
            get
            {
                string path = Path.Combine(FilePath, "2041457d5fe04d39d0ab481178355df6781e6858");
                if (File.Exists(path))
                    return path;
                return string.Empty;
            }
        }

        /// <summary>
        /// This path comes from the current user's Music folder, not from the backup folder, so it
        /// is the same for every instance.
        /// </summary>
        public string ITunesMusicLibraryXMLPath
        {
            get
            {
                string musicPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic),@"iTunes\iTunes Music Library.xml");
                if (File.Exists(musicPath))
                    return musicPath;
                return string.Empty;
            }
        }
        /// <summary>
        /// Uses the same lookup as ITunesMusicLibraryXMLPath for the .itl file, and also writes to
        /// Trace whether it was found.
        /// </summary>
        public string ITunesMusicLibraryITLPath
        {
            get
            {
                string itlPath = Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic), @"iTunes\iTunes Music Library.itl");
                if (File.Exists(itlPath))
                {
                    Trace.WriteLine(@"Find music itl file: " + itlPath);
                    return itlPath;
                }
                Trace.WriteLine(@"Not find music itl file: ");
                return string.Empty;
            }
        }

        public string PhotoDBFullPath
        {
            get
            {
                string path = Path.Combine(FilePath, @"4d36f1323bb3d77391f614e1e78bcf1805a90f5c");
                if (File.Exists(path))
                    return path;
                return string.Empty;
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public string FilePath
        {
            get { return _path; }
        }

        public DateTime CreationTime
        {
            get { return _creationTime; }
        }

        /// <summary>
        /// Builds the device once on first access and caches it; Delete disposes it and clears the
        /// cache.
        /// </summary>
        public IMobileDevice Device
        {
            get 
            {
                if (_device == null)
                {
                    _device = new BackupMobileDevice(this,false);
                }
                return _device; 
            }
        }

        public bool IsEncryption
        {
            get { return _isEncryption; }
        }

        /// <summary>
        /// The cached device, if any, is disposed first, and then the folder is removed.
        /// </summary>
        public void Delete()
        {
            if (_device != null)
            {
                _device.Dispose();
                _device = null;
            }
            // The recursive flag removes every file and subfolder; Directory.Delete throws if the
            // folder no longer exists.
            Directory.Delete(FilePath, true);
        }

        /// <summary>
        /// Needs BackupFileRecordList, so ParseBackupInfo must have run; for example,
        /// "DCIM/IMG_1.JPG" is first matched exactly as "CameraRollDomain-Media/DCIM/IMG_1.JPG".
        /// </summary>
        public string GetPhotoPath(string path)
        {
            string p = @"CameraRollDomain-Media/" + path;
            var ret = BackupFileRecordList.Find(x => x.Path == p);
            // An empty key on the exact match sends the search to the two fallback domains, where
            // the first record with a key whose file exists is returned.
            if (string.IsNullOrEmpty(ret.key))
            {
                p = @"MediaDomain-Media/" + path;
                // Contains matches the prefixed text anywhere in a record path, so several records
                // can match; they are tried in list order.
                List<MBFileRecord> records = BackupFileRecordList.FindAll(x => x.Path.Contains(p));
                foreach (var r in records)
                {
                    if (!string.IsNullOrEmpty(r.key))
                    {
                        p = FilePath + @"/" + r.key;
                        if (File.Exists(p))
                            return p;
                    }
                }
                p = @"MediaDomain-private/" + path;
                records = BackupFileRecordList.FindAll(x => x.Path.Contains(p));
                foreach (var r in records)
                {
                    if (!string.IsNullOrEmpty(r.key))
                    {
                        p = FilePath + @"/" + r.key;
                        if (File.Exists(p))
                            return p;
                    }
                }
            }
            // Also reached when the fallbacks found no existing file; the key is then empty, p
            // names the folder itself, File.Exists is false for a directory, and null is returned.
            p = FilePath + @"/" + ret.key;
            if (File.Exists(p))
                return p;
            Trace.WriteLine(@"Unfound photo path--" + path);
            return null;
        }

    }


    /// <summary>
    /// Target type when PListSerializer reads Status.plist; ParseBackupInfo reads only Date from
    /// it.
    /// </summary>
    public class StatusRecord
    {
        public StatusRecord() { }

        public string BackupState { get; set; }
        public DateTime Date { get; set; }
        public bool IsFullBackup { get; set; }
        public string SnapshotState { get; set; }
        public string UUID { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// Filled from Manifest.plist and then from Info.plist; iTunesVersion holds the raw string,
    /// while ParseBackupInfo parses MyiTunesVersion itself.
    /// </summary>
    public class MainFestRecord
    {
        public MainFestRecord() { }

        public bool IsEncrypted { get; set; }

        public string IMEI { get; set; }
        public string DisplayName { get; set; }

        public string iTunesVersion { get; set; }

        public Version MyiTunesVersion { get; set; }

        public LockDown Lockdown { get; set; }

        public DateTime LastBackupDate { get; set; }
    }

    public class LockDown
    {
        public LockDown() { }

        public string ProductType { get; set; }
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public string ProductVersion { get; set; }
        public string BuildVersion { get; set; }
        public string UniqueDeviceID { get; set; }
    }

    /// <summary>
    /// All state here is static and shared by every caller in the process.
    /// </summary>
    public static class BackupDiretoryManager
    {
        private static Dictionary<MusicDetail, bool> _transfromMusicDic;
        private static List<PlayListInfo> _playLists;
        private static List<long> _transferPlayLstIds = new List<long>();
        

        /// <summary>
        /// Returns an empty array when the backup root does not exist; subfolders that fail
        /// ParseBackupInfo are left out without notice.
        /// </summary>
        public static IBackupFileInfo[] GetAllBackupDiretoryInfo()
        {
            List<IBackupFileInfo> list = new List<IBackupFileInfo>();
            string backupPath;
            // Outside Windows the root is under Library/Application Support in the personal
            // folder; on Windows it is under the roaming application-data folder.
            if (!OSUtils.IsWindows)
            {
                backupPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Library/Application Support/MobileSync/Backup");
            }
            else
            {
                backupPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Apple Computer/MobileSync/Backup");
            }
            if (Directory.Exists(backupPath))
            {
                string[] allpath = Directory.GetDirectories(backupPath);
                foreach (var p in allpath)
                {
                    BackupDiretoryInfo file = new BackupDiretoryInfo(p);
                    var ret = file.ParseBackupInfo();
                    if (ret)
                        list.Add(file);
                }
            }
            return list.ToArray();
        }

        private static BackupMobileDevice _myMusicDevice=null;
        private static IAsyncTask _asyncTask = null;
        /// <summary>
        /// The device is built once over the literal path "ITUNES". If a load is running, the call
        /// waits on the stored task. For any state other than Success, it starts a new load and
        /// waits for it.
        /// </summary>
        public static MusicDevice GetMusicDevice()
        {
            if (_myMusicDevice == null)
            {
                BackupDiretoryInfo info = new BackupDiretoryInfo("ITUNES");
                _myMusicDevice=new BackupMobileDevice(info,true);
            }
            if (_myMusicDevice.MusicManager.SyncState == SyncState.InProgress)
            {
                _asyncTask.WaitDone();
            }
            else if(_myMusicDevice.MusicManager.SyncState!=SyncState.Success)
            {
                _asyncTask=_myMusicDevice.MusicManager.Load(null, null);
                _asyncTask.WaitDone();
            }        
            // ToArray copies the list, so later changes to PlayList do not appear in the returned
            // MusicDevice, although the PlayListInfo objects themselves are shared.
            return new MusicDevice(_myMusicDevice, BackupDiretoryManager.PlayList.ToArray());
        }

        /// <summary>
        /// 播放列表集合
        /// </summary>
        public static List<PlayListInfo> PlayList
        {
            get
            {
                // The list is created on first access and is never reset in this class.
                if (_playLists == null)
                {
                    _playLists = new List<PlayListInfo>();
                }
                return _playLists;
            }
        }

        /// <summary>
        /// 传输的播放列表的ID集合
        /// </summary>
        public static List<long> TransferPlaylistIds
        {
            get { return _transferPlayLstIds; }
        }

        /// <summary>
        /// iPhone设备里所有存在的音乐 MusicDetail：音乐,bool：是否已安装
        /// </summary>
        public static Dictionary<MusicDetail, bool> TransferMusics
        {
            get
            {
                if (_transfromMusicDic == null)
                {
                    _transfromMusicDic = new Dictionary<MusicDetail, bool>();
                }
                return _transfromMusicDic;
            }
        }


        /// <summary>
        /// Ids of zero or less are ignored both ways, and the Contains check blocks duplicates; for
        /// example, ResetPlaylist(true, 5) twice leaves a single 5.
        /// </summary>
        public static void ResetPlaylist(bool isAdd, long id)
        {
            if (isAdd)
            {
                if (!_transferPlayLstIds.Contains(id) && id > 0)
                {
                    _transferPlayLstIds.Add(id);
                }
            }
            else
            {
                if (id > 0)
                {
                    _transferPlayLstIds.Remove(id);
                }
            }
        }

        /// <summary>
        /// Replaces the reference outright; if null is passed, the next TransferMusics read creates
        /// a new empty dictionary.
        /// </summary>
        public static void SetTransferMusics(Dictionary<MusicDetail, bool> dic)
        {
            _transfromMusicDic = dic;
        }
    }

    /// <summary>
    /// Pairs a device with a playlist array and keeps both exactly as given.
    /// </summary>
    public class MusicDevice
    {
        private PlayListInfo[] _playLists;
        private IMobileDevice _device;

        public MusicDevice(IMobileDevice device, PlayListInfo[] playLists)
        {
            _playLists = playLists;
            _device = device;
        }

        public PlayListInfo[] PlayLists
        {
            get { return _playLists; }
        }

        public IMobileDevice Device
        {
            get { return _device; }
        }
    }
}
