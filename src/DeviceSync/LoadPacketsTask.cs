/*
 * Finds BlackBerry backup packages on disk and rebuilds the shared packet list of a
 * BB10BackupManager as an asynchronous task. OnWork first prunes the manager's Packets to those
 * already decompressed. It then searches the folder reported by the registry or BBS10Util, a
 * configured folder, the Documents backup folder and its subfolders, and a folder named in a
 * desktop-manager settings file. Each candidate goes through FindPacketsInDirectory and
 * RetrieveBackupFile, which keep Packets and _backupFilePathList parallel by index and skip paths
 * already listed. LoadPacketState moves from Loading to Loaded or Cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZALRELIN.Device;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Diagnostics;
using ZALRELIN.Common;
using ZALRELIN.Device.BlackBerry;
using ZALRELIN.Device.BlackBerry.Archive;
using ZALRELIN.Configuration;


namespace DeviceSync
{
    class LoadPacketsTask : AsyncTask
    {
        BB10BackupManager _manager;
        /// <summary>
        /// Holds the FilePath of each entry in _manager.Packets at the same index;
        /// RetrieveBackupFile relies on this to map a found path back to its packet.
        /// </summary>
        List<string> _backupFilePathList;

        public LoadPacketsTask(BB10BackupManager manager, SyncCompletedHandler handler, object userState)
            : base(handler, userState)
        {
            this._manager = manager;
            _backupFilePathList = new List<string>();
        }

        protected override bool OnWork(object workUserState)
        {
            System.Diagnostics.Trace.WriteLine("[BlackBerryBackupManager::LoadPackets] Entrance.");

            _manager.LoadPacketState = SyncState.Loading;
            //Clear backup packets
            if (_manager.Packets == null)
                _manager.Packets = new List<IBBBackupFileInfo>();
            else
            {
                // Walking backwards lets Remove drop entries without shifting indexes still to be
                // visited. Insert(0) then rebuilds the path list in Packets order. Example:
                // Packets [A decompressed, B not, C decompressed] gives i=2 → paths [C], i=1
                // removes B, i=0 → paths [A, C], matching Packets [A, C].
                int count = _manager.Packets.Count;
                for (int i = count - 1; i >= 0; i--)
                {
                    IBBBackupFileInfo backupFile = _manager.Packets[i];
                    if (!backupFile.Decompressed)
                    {
                        _manager.Packets.Remove(backupFile);
                        continue;
                    }
                    _backupFilePathList.Insert(0, backupFile.FilePath);
                }
            }
            //Find packages in berry backup registry path
            ScanBackupLocations();

            //Find packages in PC's "My Doucument" folder
            FindPacketsInPersonal();

            // Cancellation is checked only on entry to each scan method, so packets found before
            // the cancel stay in the manager's list.
            if (IsCancelled)
            {
                _manager.LoadPacketState = SyncState.Cancelled;
                return false;
            }
            _manager.LoadPacketState = SyncState.Loaded;
            System.Diagnostics.Trace.WriteLine("[BlackBerryBackupManager::LoadPackets] Successed.");
            Trace.Flush();
            return true;
        }

        /// <summary>
        /// A new path is appended to both lists. A known path moves its already stored packet, not
        /// the newly parsed one, to the end of both lists. Example: paths [A, B, C] and B found
        /// again gives [A, C, B] and the same order in Packets. The last location that reports a
        /// file therefore sets its position.
        /// </summary>
        private void RetrieveBackupFile(IBBBackupFileInfo file)
        {
            if (file == null)
                return;

            int index = _backupFilePathList.IndexOf(file.FilePath);
            if (index < 0)
            {
                _backupFilePathList.Add(file.FilePath);
                _manager.Packets.Add(file);
            }
            else
            {
                file = _manager.Packets[index];
                _manager.Packets.RemoveAt(index);
                _manager.Packets.Add(file);
                string filePath = _backupFilePathList[index];
                _backupFilePathList.RemoveAt(index);
                _backupFilePathList.Add(filePath);
            }
        }

        public override void Cancel()
        {
            base.Cancel();
        }

        private static string GetBBPath(string bbPath)
        {
            StringBuilder sb = new StringBuilder(bbPath.Length);
            for (int i = 0; i < bbPath.Length; i++)
            {
                if (bbPath[i] >= 0x10)
                {
                    sb.Append(bbPath[i].ToString());
                }
            }

            return sb.ToString().Trim();
        }

        /// <summary>
        /// Scans at most two directories: the desktop software's backup folder, and the configured
        /// BlackBerryBackupPath when that differs from the cleaned folder path.
        /// </summary>
        public void ScanBackupLocations()
        {
            if (IsCancelled)
                return;

            string berryPath = string.Empty;

            // Off Windows the folder comes from BBS10Util; on Windows it is read from the
            // BackupFolderName value under the current user's key, defaulting to an empty string.
            if (!OSUtils.IsWindows)
             {
                 BBS10Util.GetBerryBackupPath(out berryPath);
             }
             else
             {
                 //HKEY_CURRENT_USER\Software\Research In Motion\BlackBerry\Backup\BackupFolderName
                 string registryPath = @"Software\Research In Motion\BlackBerry\Backup";
                 RegistryKey berrykey = Registry.CurrentUser.OpenSubKey(registryPath);
                 if (berrykey != null)
                     berryPath = berrykey.GetValue("BackupFolderName", string.Empty).ToString();
             }

            if (!string.IsNullOrEmpty(berryPath)  )
            {
                berryPath = GetBBPath(berryPath);
                if (Directory.Exists(berryPath))
                {
                    FindPacketsInDirectory(berryPath);
                }
            }
    
            if (BaseConfig.Instance != null)
            {
                if ( !string.IsNullOrEmpty(BaseConfig.Instance.Backup.BlackBerryBackupPath))
                {
                    // The comparison uses the cleaned berryPath, so the configured folder is
                    // skipped only when it matches exactly; any file found twice is still merged
                    // by RetrieveBackupFile.
                    if (berryPath != BaseConfig.Instance.Backup.BlackBerryBackupPath)
                    {
                        string cfg = BaseConfig.Instance.Backup.BlackBerryBackupPath;
                        FindPacketsInDirectory(cfg);
                    }
                }
            }
        }

        /// <summary>
        /// Searches Documents\BlackBerry\Backupsv2 and its direct subfolders, one level deep, then
        /// passes that path on so the settings-file folder can be skipped when it lies inside it.
        /// </summary>
        private void FindPacketsInPersonal()
        {
            if (IsCancelled)
                return;

            string backupPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"BlackBerry\Backupsv2");
            if (Directory.Exists(backupPath))
            {
                FindPacketsInDirectory(backupPath);

                string[] dirs = Directory.GetDirectories(backupPath);
                foreach (string dir in dirs)
                {
                    FindPacketsInDirectory(dir);
                }
            }
            FindPacketsInApplicationData(backupPath);
        }

        /// <summary>
        /// Reads the first existing of two desktop-manager settings files. It walks Configuration,
        /// then Group Name=DEVICE, then Group Name=ADVANCED, and scans the folder in the Value of
        /// the DEVICE_BACKUP_PATH entry.
        /// </summary>
        void FindPacketsInApplicationData(string cmpPath)
        {
            if (IsCancelled)
                return;

            try
            {
                string appdata = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"BlackBerry\Desktop");
                string settingFilePath = Path.Combine(appdata, "Device_Manager_Application_Settings_for_BlackBerry_Desktop.xml");

                if (!File.Exists(settingFilePath))
                    settingFilePath = Path.Combine(appdata, @"Device_Manager_Application_Settings_for_WebWorks_Desktop_Manager.xml");

                if (File.Exists(settingFilePath))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external resources referenced by the document are not
                    // fetched during Load.
                    doc.XmlResolver = null;
                    doc.Load(settingFilePath);
      
                    foreach (XmlNode node1 in doc.ChildNodes)
                    {
                        if (node1.Name == "Configuration")
                        {
                            foreach (XmlNode node2 in node1.ChildNodes)
                            {
                                if (node2.Name == "Group")
                                {
                                    // A Group without a Name attribute makes this throw
                                    // NullReferenceException, which the catch below logs, ending
                                    // the search.
                                    if (node2.Attributes["Name"].Value == "DEVICE")
                                    {
                                        foreach (XmlNode node3 in node2.ChildNodes)
                                        {
                                            if (node3.Name == "Group")
                                            {
                                                if (node3.Attributes["Name"].Value == "ADVANCED")
                                                {
                                                    foreach (XmlNode node4 in node3.ChildNodes)
                                                    {
                                                        if (node4.Name == "Configuration")
                                                        {
                                                            if (node4.Attributes["Name"].Value == "DEVICE_BACKUP_PATH")
                                                            {
                                                                string bakPath = node4.Attributes["Value"].Value;
                                                                if (Directory.Exists(bakPath))
                                                                {
                                                                    // This is a substring test, so any folder whose path
                                                                    // contains cmpPath, such as Backupsv2\Old, is
                                                                    // skipped as already covered.
                                                                    if (!bakPath.Contains(cmpPath))
                                                                    {
                                                                        FindPacketsInDirectory(bakPath);
                                                                    }
                                                                }
                                                                // Stops after the first DEVICE_BACKUP_PATH entry,
                                                                // whether or not its folder existed.
                                                                return;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("[BlackBerryBackupManager::FinReadPacketsInApplicationData] Failed:" + ex.Message);
            }
        }

        /// <summary>
        /// Lists files only at the top level of backupPath and keeps those whose lowercase name
        /// ends with the resource suffix.
        /// </summary>
        void FindPacketsInDirectory(string backupPath)
        {
            if (IsCancelled)
                return;

            if (Directory.Exists(backupPath))
            {
                string[] packageFiles = Directory.GetFiles(backupPath, "*.*");
                if (packageFiles.Length > 0)
                {
                    foreach (string file in packageFiles)
                    {
                        if (file.ToLower().EndsWith(ResourceStrings.GetResourceString(949)))
                        {
                            // Kind 1 is parsed as a BB10 packet and kind 2 wrapped in
                            // BackupFileInfo; any other value is ignored. A null parse result is
                            // dropped by RetrieveBackupFile.
                            int packetKind = DecryptHelper.IsBlackBerry10(file);

                            if (packetKind == 1)//is bb10 packet.
                            {
                                RetrieveBackupFile(DecryptHelper.ParseBB10Packet(file));
                            }
                            else if (packetKind == 2)//is Bb5/7/10 backup file
                            {
                                BackupFileInfo fileinfo = new BackupFileInfo(file);
                                RetrieveBackupFile(fileinfo);
                            }
                        }
                    }
                }
            }
        }
    }
}
