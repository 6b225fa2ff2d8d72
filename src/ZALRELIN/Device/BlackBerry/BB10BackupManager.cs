/*
 * Holds the shared list of found backup packets and starts the asynchronous tasks that fill it and
 * decrypt entries. Access goes through the lazily created Instance. GetBackupPackets starts a
 * LoadPacketsTask that rebuilds Packets and sets LoadPacketState. The StartDecrypt overloads start
 * a password or secret-key decryption, and AddPacket registers a single file by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device.BlackBerry.Archive;
using Microsoft.Win32;
using ZALRELIN.Configuration;
using ICSharpCode.SharpZipLib.Zip;
using DeviceSync;

namespace ZALRELIN.Device.BlackBerry
{
    public class BB10BackupManager 
    {
        #region Singleton

        private static BB10BackupManager _instance;

        public static BB10BackupManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new BB10BackupManager();
                return _instance;
            }
        }
        private BB10BackupManager() { }
        #endregion

        #region StartDownload
        public IAsyncTask GetBackupPackets(SyncCompletedHandler handler, object userState)
        {
            // _instance is this object, since the private constructor is reached only through
            // Instance.
            LoadPacketsTask task = new LoadPacketsTask(_instance, handler, userState);

            task.Start();
            return task;
        }
        #endregion

        #region Decrypt

        /// <summary>
        /// Each StartDecrypt overload starts its task at once and returns it, so the caller can
        /// Cancel it or wait for the handler.
        /// </summary>
        public IAsyncTask StartDecrypt(string password, IBBBackupFileInfo fileInfo, EventHandler getSecretKeyFinish, SyncCompletedHandler handler, object userState)
        {
            DecryptBackupTask task = new DecryptBackupTask(fileInfo, password, getSecretKeyFinish, handler, userState);

            task.Start();
            return task;
        }

        public IAsyncTask StartDecrypt(IBBBackupFileInfo fileInfo, string secretKey, SyncCompletedHandler handler, object userState)
        {
            DecryptWithKeyTask task = new DecryptWithKeyTask(fileInfo, secretKey, handler, userState);

            task.Start();
            return task;
        }

        #endregion

        /// <summary>
        /// Returns null when the extension does not contain the resource suffix, the file is
        /// missing, or its kind is neither 1 nor 2. Unlike RetrieveBackupFile it does not check for
        /// a path already listed, so adding the same file twice stores two entries.
        /// </summary>
        public IBBBackupFileInfo AddPacket(string bbbFilePath)
        {
            if (!Path.GetExtension(bbbFilePath).ToLower().Contains(ResourceStrings.GetResourceString(16)))
                return null;

            if (!File.Exists(bbbFilePath))
                return null;

            IBBBackupFileInfo newPacket = null;

            int packetKind = DecryptHelper.IsBlackBerry10(bbbFilePath);

            if (packetKind == 1)//is bb10 packet.
            {
                newPacket = DecryptHelper.ParseBB10Packet(bbbFilePath);
            }
            else if ( packetKind == 2)//is Bb5/7/10 backup file
            {
                newPacket = new BackupFileInfo(bbbFilePath);
            }

            if (newPacket != null)
                Packets.Add(newPacket);

            return newPacket;

        }

        #region Backup Packages
        /// <summary>
        /// Stays null until assigned, for example by LoadPacketsTask.OnWork; AddPacket and
        /// BackupFileArray dereference it.
        /// </summary>
        internal List<IBBBackupFileInfo> Packets;
        public IBBBackupFileInfo[] BackupFileArray
        {
            // Returns a copy, so callers may iterate while a load task changes the list.
            get { return Packets.ToArray(); }
        }


        SyncState _loadPacketState;
        public SyncState LoadPacketState
        {
            get { return _loadPacketState; }
            internal set { _loadPacketState = value; }
        }
        #endregion
    }
}
