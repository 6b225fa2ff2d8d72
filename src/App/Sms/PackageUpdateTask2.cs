/*
 * Keeps the local daemon APK, a shared common copy and an online version source in step. Each run
 * first copies the local file over the common one when the common file is missing or older, then
 * installs any downloaded file left beside the local path, and finally compares the online version
 * with the local one. A newer online version is downloaded to that side path, and the Completed
 * handler moves it over the local file; a file still left there is applied at the start of a later
 * run.
 */
namespace App.Sms
{
    using System;
    using System.IO;
    using ZALRELIN.Common;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;
    using ZALRELIN.Tasks.Download;

    internal class PackageUpdateTask2 : AsyncTask
    {
        private DaemonConfig settings;
        private PackageInfo localPackage;
        private PackageInfo commonPackage;
        private PackageInfo onlinePackage;
        private string downloadFilePath;
        /// <summary>
        /// Static, so one value is shared by every instance; it stays true only after a successful
        /// download whose file could not then be applied, because a successful apply resets it.
        /// </summary>
        private static bool downloadSuccess;

        /// <summary>
        /// Maps the manager's primary, fallback and bundled packages to the local, common and
        /// online roles.
        /// </summary>
        public PackageUpdateTask2(DaemonManager manager) : this(manager.Settings, manager.PrimaryPackage, manager.FallbackPackage, manager.BundledPackage)
        {
        }

        /// <summary>
        /// With this constructor the three packages are created in OnWork from the settings values.
        /// </summary>
        public PackageUpdateTask2(DaemonConfig settings)
        {
            this.settings = settings;
        }

        private PackageUpdateTask2(DaemonConfig settings, PackageInfo localPackage, PackageInfo commonPackage, PackageInfo onlinePackage)
        {
            this.settings = settings;
            this.localPackage = localPackage;
            this.commonPackage = commonPackage;
            this.onlinePackage = onlinePackage;
        }

        protected override bool OnWork(object workUserState)
        {
            if (this.localPackage == null)
            {
                this.localPackage = PackageInfo.FromFile(this.settings.LocalDaemonPath);
            }
            if (this.commonPackage == null)
            {
                this.commonPackage = PackageInfo.FromFile(this.settings.CommonDaemonPath);
            }
            if (this.onlinePackage == null)
            {
                this.onlinePackage = PackageInfo.FromUrl(this.settings.LogFileName);
            }
            // The download target sits next to the local file with a fixed suffix added, and it is
            // where ApplyDownloadedPackage looks.
            this.downloadFilePath = this.localPackage.FilePath + EmbeddedStrings.DecodeString(10256);
            // Order matters: the common copy is refreshed from the current local file before a
            // leftover download replaces it, and the update check then compares against the local
            // version that results.
            this.SyncCommonPackage();
            this.ApplyDownloadedPackage();
            return this.CheckForUpdate();
        }

        private void SyncCommonPackage()
        {
            this.localPackage.Load();
            this.commonPackage.Load();
            if (this.localPackage.FileExists)
            {
                // Copies when the common file is missing or the local version is strictly newer;
                // copy errors are logged and ignored.
                if (!this.commonPackage.FileExists || (this.localPackage.CompareVersion(this.commonPackage) > 0))
                {
                    try
                    {
                        File.Copy(this.localPackage.FilePath, this.commonPackage.FilePath, true);
                    }
                    catch (Exception ex)
                    {
                        Loger.Write(ex);
                    }
                }
            }
        }

        private bool CheckForUpdate()
        {
            bool result = false;
            // A failed online load returns false; an online version equal to or older than local
            // returns true with no download.
            if (this.onlinePackage.Load())
            {
                int comparison = this.onlinePackage.CompareVersion(this.localPackage);
                result = comparison <= 0;
                if (comparison > 0)
                {
                    DownloadFileTask downloadTask = new DownloadFileTask(this.downloadFilePath, this.settings.ServiceName, null, DownloadFileExistBehavior.ReplaceFile, null);
                    downloadTask.Completed += new SyncCompletedHandler(this.OnDownloadCompleted);
                    // Without a local file the download runs inside this task and decides the
                    // result; with one, it starts in the background and the task reports success
                    // at once.
                    if (!this.localPackage.FileExists)
                    {
                        result = base.ExecuteTask(downloadTask);
                    }
                    else
                    {
                        downloadTask.Start();
                        return true;
                    }
                }
            }
            return result;
        }

        private void OnDownloadCompleted(object sender, SyncCompletedEventArgs e)
        {
            // Handles completion of the download task; on success the file is moved into place
            // right away.
            downloadSuccess = e.IsSuccessCompleted;
            if (downloadSuccess)
            {
                Loger.WriteLine(string.Format(EmbeddedStrings.DecodeString(10267), this.onlinePackage.VersionText), LogLevel.Info);
                this.ApplyDownloadedPackage();
            }
        }

        private bool ApplyDownloadedPackage()
        {
            if (!string.IsNullOrEmpty(this.downloadFilePath))
            {
                try
                {
                    FileInfo downloadedFile = new FileInfo(this.downloadFilePath);
                    // A missing or empty file is left alone, and the file must also decode as a
                    // package before the local file is deleted and replaced.
                    if (downloadedFile.Exists && (downloadedFile.Length > 0L))
                    {
                        PackageInfo downloaded = PackageInfo.FromFile(this.downloadFilePath);
                        if (downloaded.Load())
                        {
                            File.Delete(this.localPackage.FilePath);
                            downloadedFile.MoveTo(this.localPackage.FilePath);
                            // The local package takes the decoded version while keeping its own
                            // path, so later comparisons see the new version without reloading.
                            this.localPackage.CopyFrom(downloaded);
                            downloadSuccess = false;
                            return true;
                        }
                    }
                }
                catch
                {
                }
            }
            // Reached when there is no usable download, or after any exception during the swap,
            // which is swallowed.
            return false;
        }

        public bool DownloadSuccess
        {
            get
            {
                return downloadSuccess;
            }
        }

        /// <summary>
        /// Exposes the common-copy package, while DownloadedPackage below exposes the online
        /// source.
        /// </summary>
        public PackageInfo LatestPackage
        {
            get
            {
                return this.commonPackage;
            }
        }

        public PackageInfo DownloadedPackage
        {
            get
            {
                return this.onlinePackage;
            }
        }
    }
}
