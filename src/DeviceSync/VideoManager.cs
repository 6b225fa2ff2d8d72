/*
 * Lists the videos found on a connected device as a read-only media source that can be merged or
 * replaced but never saved. ExecuteLoad clears the folder list, asks the device media store for
 * all video paths, and files every path whose lower-cased extension is in the supported list under
 * a single folder, then accepts the changes. VideoCount, Folders and Capacitabilities read from
 * that state, and EncodeParams is derived from the device's screen size on each read.
 */
namespace DeviceSync
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using ZALRELIN.Common;
    using ZALRELIN.Conversion;
    using App.Embedded;
    using ZALRELIN.Device;

    internal partial class VideoManager : 
        SyncTaskBase, 
        IVideoManager, 
        IMobileListSync, 
        IMobileSync, 
        IMobileReadSync, 
        IMobileWriteSync, 
        IMediaCapacitability
    {
        private MobileDevice device;
        private VideoFolderList folders;
        private List<string> supportedExtensions;

        /// <summary>
        /// The extensions are held as given; ExecuteLoad compares them against lower-cased file
        /// extensions, including the dot that Path.GetExtension returns.
        /// </summary>
        public VideoManager(MobileDevice device)
        {
            this.device = device;
            this.folders = new VideoFolderList(this);
            this.supportedExtensions = new List<string>();
            this.supportedExtensions.AddRange(new string[] { 
                ResourceStrings.GetResourceString(25174), ResourceStrings.GetResourceString(25183), ResourceStrings.GetResourceString(25192), ResourceStrings.GetResourceString(25201), 
                ResourceStrings.GetResourceString(25212), ResourceStrings.GetResourceString(25221), ResourceStrings.GetResourceString(25230), ResourceStrings.GetResourceString(25239), 
                ResourceStrings.GetResourceString(25248), ResourceStrings.GetResourceString(25257), ResourceStrings.GetResourceString(25266), ResourceStrings.GetResourceString(25275), 
                ResourceStrings.GetResourceString(25284)
             });
        }

        public virtual IVideoFolderList Folders
        {
            get
            {
                return this.folders;
            }
        }

        /// <summary>
        /// Sums the file counts of all folders, so it is 0 until a load has run or after a load
        /// that found no videos.
        /// </summary>
        public virtual int VideoCount
        {
            get
            {
                int count = 0;
                foreach (VideoFolder folder in this.Folders)
                {
                    count += folder.Files.Count;
                }
                return count;
            }
        }

        public MobileDevice Device
        {
            get
            {
                return this.device;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return (MobileSyncMethods.Merge | MobileSyncMethods.Replace);
            }
        }

        public string[] SupportFileExtensions
        {
            get
            {
                // ToArray returns a new array on each call, so callers cannot change the list that
                // ExecuteLoad checks against.
                return this.supportedExtensions.ToArray();
            }
        }

        public IEncodeParams EncodeParams
        {
            get
            {
                // Built anew on each read, so it follows the device's current screen size rather
                // than one captured earlier.
                return EPEncodeParams.Build(this.device.DeviceInfo.ScreenSize, MediaType.Video, PlatformKind.BlackBerry);
            }
        }

        /// <summary>
        /// Videos cannot be written into a backup.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                // Delete, Export, List and Move are offered; no flag for writing new videos is
                // included, in line with Save throwing.
                return (((MediaCapacitability.Delete | MediaCapacitability.Export) | MediaCapacitability.List) | MediaCapacitability.Move);
            }
        }

        /// <summary>
        /// Returns false and leaves the folders untouched when the device is not connected;
        /// otherwise returns true, even when no video was found.
        /// </summary>
        protected override bool ExecuteLoad(AsyncTask task, object userState)
        {
            bool loaded = false;
            if (this.device.IsConnected)
            {
                // Cleared first so a reload replaces the old folders instead of adding to them;
                // the folder id counter in VideoFolderList still keeps counting.
                this.folders.Clear();
                string[] videos = this.device.MediaStore.GetVideos().ToArray();
                if (videos.Length > 0)
                {
                    VideoFolder folder = null;
                    int id = 0;
                    foreach (string videoPath in videos)
                    {
                        // The only folder is created on the first path and named after that path's
                        // directory, even when that first file's extension is not supported;
                        // videos from other directories are still added to it.
                        if (folder == null)
                        {
                            folder = (VideoFolder) this.folders.Add(Path.GetDirectoryName(videoPath), MediaFolderCategory.None);
                        }
                        // Path.GetExtension returns the dot and the original case, so only the
                        // extension is lower-cased; an entry in the list with any upper-case
                        // letter can never match, and a path with no extension yields an empty
                        // string.
                        if (this.supportedExtensions.Contains(Path.GetExtension(videoPath).ToLower()))
                        {
                            // The id counter rises only for accepted files, so for paths a, b, c
                            // where only a and c are supported, a gets id 1 and c gets id 2.
                            id++;
                            VideoItem item = new VideoItem(folder, id, videoPath);
                            folder.Files.Add(item);
                        }
                    }
                    // Runs once after the loop, on the single folder, which is not null here
                    // because the array held at least one path.
                    folder.Files.AcceptChanges();
                }
                loaded = true;
            }
            return loaded;
        }
    }
}
