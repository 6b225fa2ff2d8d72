/*
 * Runs driver collection at most once per device, both within the process and across restarts, by
 * keeping processed hardware IDs in an XML property list. OnWork loads that dictionary on first
 * use and skips the device if it is listed. Otherwise it runs a DriverDownloadTask for each driver
 * UsbIdentifierHelper reports, except two excluded keys, then records the device and saves the
 * file. Download results are not checked, so a device is marked processed even when every upload
 * failed.
 */
using System.Collections.Generic;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Serialization;

namespace DriverUpdate
{
    internal class DriverUpdateTask : AsyncTask
    {
        private const string UsbCompositeId = "USB\\COMPOSITE";

        private const string UsbInterfaceId = "USB\\Class_ff&SubClass_42&Prot_01";

        private string hardwareId;

        /// <summary>
        /// Shared by all instances; it is loaded lazily in OnWork, and syncRoot guards each read
        /// and change.
        /// </summary>
        private static NSDictionary processedDevices;

        private string clientParameter;

        private string extraParameter;

        public DriverUpdateTask(string hardwareId, string clientParameter, string extraParameter)
        {
            this.hardwareId = hardwareId;
            this.clientParameter = clientParameter;
            this.extraParameter = extraParameter;
        }

        private static object syncRoot = new object();

        protected override bool OnWork(object workUserState)
        {
            // The stored dictionary is loaded from disk once and reused; later additions go to
            // this in-memory copy and are saved back after each new device.
            if (DriverUpdateTask.processedDevices == null)
            {
                DriverUpdateTask.processedDevices = DriverUpdateTask.StoredDevices;
            }
            lock (DriverUpdateTask.syncRoot)
            {
                // An already processed device returns false without contacting the server.
                if (DriverUpdateTask.processedDevices.ContainsKey(this.hardwareId))
                {
                    return false;
                }
            }
            foreach (KeyValuePair<string, string> driver in UsbIdentifierHelper.GetDrivers(this.hardwareId))
            {
                // Skips two driver keys taken from the string table, compared case-insensitively.
                if (string.Compare(driver.Key, StringTable.GetString(1), true) != 0 && string.Compare(driver.Key, StringTable.GetString(28), true) != 0)
                {
                    // The driver's key becomes the download task's hardware ID and its value the
                    // export source path, and OSUtils supplies the OS value.
                    DriverDownloadTask downloadTask = new DriverDownloadTask(driver.Key, OSUtils.GetCloudDriverOSInfo(), driver.Value, this.clientParameter, this.extraParameter);
                    base.ExecuteTask(downloadTask);
                }
            }
            lock (DriverUpdateTask.syncRoot)
            {
                // Checked again because the lock was released during the downloads, so another
                // task for the same ID may have added it; the file is saved only when a new ID is
                // added.
                if (!DriverUpdateTask.processedDevices.ContainsKey(this.hardwareId))
                {
                    DriverUpdateTask.processedDevices.Add(this.hardwareId, string.Empty);
                    DriverUpdateTask.processedDevices.Save(DriverUpdateTask.StoreFilePath, NSPropertyListFormat.XML);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the stored dictionary, or an empty one when the file is missing. An unreadable
        /// file is deleted and replaced by an empty dictionary, so its devices will be processed
        /// again.
        /// </summary>
        private static NSDictionary StoredDevices
        {
            get
            {
                NSDictionary result;
                lock (DriverUpdateTask.syncRoot)
                {
                    string storeFilePath = DriverUpdateTask.StoreFilePath;
                    if (!File.Exists(storeFilePath))
                    {
                        result = new NSDictionary();
                    }
                    else
                    {
                        try
                        {
                            result = NSDictionary.FromFile(storeFilePath);
                        }
                        catch
                        {
                            File.Delete(storeFilePath);
                            result = new NSDictionary();
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Recomputed on each read from the app data path and a string-table file name.
        /// </summary>
        private static string StoreFilePath
        {
            get
            {
                return Path.Combine(BaseConfig.MyAppDataPath, StringTable.GetString(93));
            }
        }
    }
}
