/*
 * Describes one BlackBerry 10 backup file: its path, size and creation time, its device
 * identifiers, and a VersionKind chosen from the OS version string. Delete retries through a timer
 * when the first attempt fails. Device lazily wraps the file in a MobileDevice.
 */
using System;
using ZALRELIN.Device;
using System.IO;
using ZALRELIN.Device.BlackBerry.Archive;
using System.Threading;
using ZALRELIN.Common;

namespace ZALRELIN.Device.BlackBerry
{
    public class BB10BackupFileInfo : IBBBackupFileInfo, IBackupFileInfo
    {
        FileInfo _fileInfo;
        DeviceSync.MobileDevice _device;
        string _osVersion;

        bool _decompressed;
        Timer _deleteTimer;
        string _unzipDirPath;


        public BB10BackupFileInfo(string filePath, string blackberryId, string pin, string osVersion)
        {
            _fileInfo = new FileInfo(filePath);
            this.BlackBerryId = blackberryId;
            this.DevicePin = pin;
            _osVersion = osVersion;
            
            // osVersion must parse as a Version or this throws. Only Minor and Build are examined.
            // "10.1.0" and "10.2.0" give V10_2_0, "10.2.1" gives V10_2_1, "10.3.0" gives V10_3_0,
            // and anything else gives V10_3_1, including "10.2", whose missing Build reads as -1.
            Version v = new Version(osVersion);
            if (v.Minor < 2 || (v.Minor == 2 && v.Build == 0))
                ReadKind = VersionKind.V10_2_0;
            else if (v.Minor == 2 && v.Build == 1)
                ReadKind = VersionKind.V10_2_1;
            else if (v.Minor == 3 && v.Build == 0)
                ReadKind = VersionKind.V10_3_0;
            else
                ReadKind = VersionKind.V10_3_1;
        }


        #region IBBBackupFileInfo members

        public VersionKind ReadKind { get; private set; }
        public string UnzipDirPath
        {
            get { return _unzipDirPath; }
            internal set { _unzipDirPath = value; }
        }

        public string Name
        {
            get { return _fileInfo.Name; }
        }
        public string FilePath
        {
            get { return _fileInfo.FullName; }
        }
        public DateTime CreationTime
        {
            get { return _fileInfo.CreationTime; }
        }

        /// <summary>
        /// If the first delete throws, a timer retries after 2 s and then every 1 s. DeleteFinished
        /// disposes it on the first tick that finds the file gone, and swallows all errors
        /// meanwhile.
        /// </summary>
        public void Delete()
        {
            try 
            {
                File.Delete(_fileInfo.FullName);
            }
            catch
            {
                _deleteTimer = new Timer(DeleteFinished, null, 2000, 1000);
            }
        }

        private void DeleteFinished(object state)
        {
            lock (_deleteTimer)
            {
                try
                {
                    if (File.Exists(_fileInfo.FullName))
                        File.Delete(_fileInfo.FullName);
                    else
                        _deleteTimer.Dispose();
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Created on first access and reused for later calls on this instance.
        /// </summary>
        public IMobileDevice Device
        {
            get 
            {
                if (_device == null)
                    _device = new DeviceSync.MobileDevice(this);
                return _device;
            }
        }
        /// <summary>
        /// This type always reports an unencrypted BB10 packet.
        /// </summary>
        public bool IsEncryption { get { return false; } }
        public bool IsBB10Packet { get { return true; } }

        public string BlackBerryId { get; internal set; }

        public string DevicePin { get; private set; }
        public string OsVersion { get { return _osVersion; } }


        public bool Decompressed
        {
            get { return _decompressed; }
            internal set { _decompressed = value; }
        }

        public long PackageSize
        {
            get { return _fileInfo.Length; }
        }
        #endregion
    }
}
