/*
 * Keeps the device's video folders and their items in a local list and syncs them with an Android
 * device over IQ requests. Loading asks for pages of video nodes, and DownloadedVideoList rebuilds
 * folders and items across those pages, using loadingVideoFolders and loadingVideoItems to carry
 * state from the first page to the last. Saving gathers changed items from every folder into one
 * paged task, and ClearAll sends a remove request and empties the local list when it succeeds.
 * videoSyncState records the phase: Loading or Saving while a request runs, Loaded after success,
 * and Failed when a load or clear gets a non-response reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    class VideoManager : IVideoManager, IMobilePrepareSaveSync, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync, IMediaCapacitability
    {
        AndroidDevice parent;
        VideoFolderList videoFolderList = null;
        SyncState videoSyncState = SyncState.None;
        /// <summary>
        /// Carry folders by id and hidden items by lowercased path from the first page of a load to
        /// the last; both are cleared when a first page arrives.
        /// </summary>
        Dictionary<int, VideoFolder> loadingVideoFolders = new Dictionary<int, VideoFolder>();
        Dictionary<string, VideoItem> loadingVideoItems = new Dictionary<string, VideoItem>();

        public VideoManager(AndroidDevice parent)
        {
            this.parent = parent;
            videoFolderList = new VideoFolderList(this);
        }

        /// <summary>
        /// Returned by SupportFileExtensions; every read hands back this same array.
        /// </summary>
        private static string[] supportFileExtensions = new String[]
        {
            EmbeddedStrings.DecodeString(5358), EmbeddedStrings.DecodeString(5365), EmbeddedStrings.DecodeString(5372),
            EmbeddedStrings.DecodeString(5379), EmbeddedStrings.DecodeString(5386), EmbeddedStrings.DecodeString(5393),
            EmbeddedStrings.DecodeString(5400), EmbeddedStrings.DecodeString(5409), EmbeddedStrings.DecodeString(5416),
            EmbeddedStrings.DecodeString(5423),
        };

        /// <summary>
        /// Returns the manager to the not-loaded state, so a later PrepareSave with Change triggers
        /// a reload.
        /// </summary>
        internal void Reset()
        {
            this.videoSyncState = SyncState.None;

            videoFolderList.ListClear();
        }

        /// <summary>
        /// Load datas from mobile
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // Loads 20 nodes per page with no per-page handler.
            return this.LoadPages(20, null, callback, userState);
        }

        public IAsyncTask LoadPages(int maxResult, SyncPageReadHandler pageRead, SyncCompletedHandler callback, object userState)
        {
            // Set before the request goes out; DownloadedVideoList moves it to Loaded on the last
            // page or to Failed on a non-response reply.
            videoSyncState = SyncState.Loading;

            return MediaRequests.GetVideoPage(Device.Session, maxResult,
                new IQResponseEventHandler(DownloadedVideoList),
                pageRead, callback, userState);
        }

        /// <summary>
        /// Save datas to mobile.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return this.Save(callback, null, userState);
        }

        /// <summary>
        /// Save datas to mobile.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler itemCompleted, object userState)
        {
            videoSyncState = SyncState.Saving;

            // Each changed item in each folder adds one page through DispatchSave, and the task
            // starts only after every page has been added.
            PagedSyncTask task = new PagedSyncTask(Device.Session,
                new SyncCompletedHandler(_MultiSyncTask_Completed), allCompleted, userState);

            foreach (VideoFolder folder in videoFolderList)
            {
                foreach (VideoItem item in folder.Items.GetChanges())
                {
                    task.AddPageTask(item.DispatchSave(itemCompleted, userState));
                }
            }

            task.Start();

            return task;
        }

        /// <summary>
        /// Moves to Loaded only on Success; any other result leaves the state at Saving.
        /// </summary>
        private void _MultiSyncTask_Completed(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                videoSyncState = SyncState.Loaded;
            }
        }

        /// <summary>
        /// Handles one page of a load. The first page strips every folder's items and sets hidden
        /// ones aside by path; each page then matches nodes to folders and items; the last page
        /// puts back the set-aside items, adds a default folder if none exist, and drops empty
        /// visible folders.
        /// </summary>
        private void DownloadedVideoList(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                VideoResponse response = e.GetResponse<VideoResponse>();

                Dictionary<int, VideoFolder> oldVideoFolders = loadingVideoFolders;
                Dictionary<string, VideoItem> oldVideoItems = loadingVideoItems;
                if (e.IsFirstPage)
                {
                    // A first page starts a new load, so entries left from an earlier load are
                    // dropped.
                    oldVideoFolders.Clear();
                    oldVideoItems.Clear();
                }
                if (e.IsFirstPage)
                {                    
                    foreach (VideoFolder folder in videoFolderList)
                    {                        
                        // Every known folder is indexed by id so later pages find it without a
                        // path lookup; when two folders share an id, the first one listed is kept.
                        if (!oldVideoFolders.ContainsKey(folder.FolderId))
                        {
                            oldVideoFolders.Add(folder.FolderId, folder);
                        }

                        //remove as new, when recieved this item change to update in last page
                        for (int i = folder.Items.Count - 1; i >= 0; i--)
                        {
                            // Items are walked from the end so removing by index does not shift
                            // those not yet visited. Visible items are dropped and recreated from
                            // the response; hidden ones are kept for reuse.
                            VideoItem originalVideoItem = folder.Items[i] as VideoItem;
                            folder.Items.ListRemoveAt(i);

                            if ((originalVideoItem.Attributes & VideoFolder.HiddenAttribute)
                                == VideoFolder.HiddenAttribute) //invisible
                            {
                                // Keyed by lowercased path, so a node whose path differs only in
                                // letter case matches the same item.
                                oldVideoItems.Add(originalVideoItem.Path.ToLower(), originalVideoItem);
                            }
                        }
                    }
                }

                // A last page without items still puts back the hidden items taken out above.
                if (response.items != null || e.IsLastPage)
                {
                    //add or set files listed by response
                    foreach (VideoNode node in response.items ?? new VideoNode[0])
                    {
                        if (node.folder != null && node.folder.id != 0) //is it a file?
                        {
                            string path = node.path;
                            int folderId = node.folder.id;

                            if (!String.IsNullOrEmpty(path))
                            {
                                VideoFolder videoFolder;

                                // An unknown folder id is resolved by the file's parent path: a
                                // folder already at that path is reused, otherwise one is built
                                // from the node's folder, added and indexed. A path with no parent
                                // part leaves videoFolder null and the node is skipped.
                                if (!oldVideoFolders.TryGetValue(folderId, out videoFolder))
                                {
                                    string folderPath = DataConverter.GetParentPath(path);
                                    if (!String.IsNullOrEmpty(folderPath))
                                    {
                                        videoFolder = videoFolderList.FindByPath(folderPath);

                                        if (videoFolder == null)
                                        {
                                            videoFolder = new VideoFolder(this, node.folder, folderPath, VideoFolder.DefaultCategory);
                                            videoFolderList.ListAdd(videoFolder);
                                            oldVideoFolders.Add(folderId, videoFolder);
                                        }
                                    }
                                }

                                if (videoFolder != null)
                                {
                                    // Any folder holding a listed file is marked visible; the
                                    // last-page cleanup keeps hidden folders even when they are
                                    // empty.
                                    videoFolder.SetHidden(false);

                                    VideoItem oldVideoItem;
                                    // A matching kept item is refreshed in place and stays in
                                    // oldVideoItems, so the last page puts it back into its folder
                                    // along with the unmatched ones.
                                    if (oldVideoItems.TryGetValue(node.path.ToLower(), out oldVideoItem))
                                    {
                                        oldVideoItem.ResetFromNode(node);

                                        //rollback modified and new, so set unchanged
                                        oldVideoItem.AcceptChanges();
                                    }
                                    else
                                    {
                                        // The new item is marked unchanged so the next Save does
                                        // not send it back to the device.
                                        oldVideoItem = new VideoItem(videoFolder, node);
                                        videoFolder.Items.ListAdd(oldVideoItem);

                                        //mark file not changed
                                        oldVideoItem.AcceptChanges();
                                    }
                                }
                            }
                        }
                    }

                    if (e.IsLastPage)
                    {
                        string path = parent.StorageInfos.MemoryPath;
                        // The default folder is the one at the device memory path; a new one is
                        // created only when no folder exists at all, e.g. a first load that lists
                        // no video files.
                        VideoFolder defaultVideoFolder = videoFolderList.FindByPath(path);

                        if (defaultVideoFolder == null && videoFolderList.Count == 0)
                        {
                            defaultVideoFolder = new VideoFolder(this, path, VideoFolder.DefaultCategory,
                                VideoFolder.DefaultAttributes);

                            videoFolderList.Add(defaultVideoFolder);
                        }

                        //append remain deleted items
                        foreach (VideoItem item in oldVideoItems.Values)
                        {
                            // Each kept item, whether refreshed or not, goes back into the folder
                            // it came from.
                            item.Folder.Items.ListAdd(item);
                        }

                        // Walked from the end for the same index reason; a folder is removed only
                        // when it is not the default folder, not hidden and empty. If
                        // defaultVideoFolder is null, that test spares no folder.
                        for (int i = videoFolderList.Count - 1; i >= 0; i--)
                        {
                            VideoFolder folder = videoFolderList[i] as VideoFolder;
                            if (folder != defaultVideoFolder)
                            {
                                if (!folder.IsHidden)
                                {
                                    if (folder.Items.Count == 0)
                                    {
                                        videoFolderList.RemoveAt(i);
                                    }
                                }
                            }
                        }
                    }

                }

                if (e.IsLastPage)
                {
                    // Loaded is set only after the last page, so SyncState stays Loading between
                    // pages.
                    videoSyncState = SyncState.Loaded;
                }
            }
            else
            {
                videoSyncState = SyncState.Failed;
            }
        }

        /// <summary>
        /// Clear all datas in mobile.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler completed, object userState)
        {
            // Sends a single set request with a remove action; the local list changes only in
            // ClearAllCallback.
            return Session.SendAsync(new IQPacket(IQPacketType.set, new MediaIQQuery(EmbeddedStrings.DecodeString(5347), MediaAction.remove)),
                new IQResponseEventHandler(ClearAllCallback),
                completed, userState);
        }

        private void ClearAllCallback(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                // On success the local list is emptied and counted as loaded, so PrepareSave with
                // Change will not reload it.
                videoFolderList.ListClear();

                videoSyncState = SyncState.Loaded;
            }
            else
            {
                videoSyncState = SyncState.Failed;
            }
        }

        /// <summary>
        /// Add needs nothing and returns an already-successful dummy task; Change reloads unless
        /// the state is already Loaded; Clear removes everything on the device; any other value
        /// throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            if (purpose == PurposeOfPrepareSave.Add)
            {
                return new DummyAsyncTask(true, completed, userState);
            }
            else if (purpose == PurposeOfPrepareSave.Change)
            {
                if (this.SyncState == SyncState.Loaded)
                {
                    return new DummyAsyncTask(true, completed, userState);
                }
                else
                {
                    return this.Load(completed, userState);
                }
            }
            else if (purpose == PurposeOfPrepareSave.Clear)
            {
                return this.ClearAll(completed, userState);
            }

            throw new ArgumentOutOfRangeException("purpose");
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #region Properties

        public AndroidDevice Device
        {
            get
            {
                return this.parent;
            }
        }

        public DeviceSession Session
        {
            get
            {
                return this.parent.Session;
            }
        }

        public VideoFolderList FolderList
        {
            get
            {
                return videoFolderList;
            }
        }

        #endregion Properties

        #region IVideoManager Members

        IVideoFolderList IVideoManager.Folders
        {
            get { return videoFolderList; }
        }

        /// <summary>
        /// Acquire the count of total videos on device.
        /// </summary>
        public int VideoCount
        {
            get
            {
                // Counts items in every folder, including hidden items that a load put back.
                int count = 0;

                foreach (VideoFolder folder in videoFolderList)
                {
                    count += folder.Items.Count;
                }

                return count;
            }
        }

        #endregion

        #region IMobileSync Members

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Separate | MobileSyncMethods.Batch; }
        }

        /// <summary>
        /// The sync state.
        /// </summary>
        public SyncState SyncState
        {
            get { return videoSyncState; }
        }

        /// <summary>
        /// Sync version of this instance.
        /// </summary>
        public int SyncVersion
        {
            get
            {
                // Read from the folder list through its DataItemListInternal interface.
                return ((DataItemListInternal)videoFolderList).SyncVersion;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.Read | MobileSyncSupports.Save;
            }
        }

        #endregion

        #region IMediaCapacitability Members

        /// <summary>
        /// Supported file extensions for phone.
        /// </summary>
        public string[] SupportFileExtensions
        {
            get { return supportFileExtensions; }
        }

        /// <summary>
        /// Transcode or resize parameters for supporting device
        /// </summary>
        public IEncodeParams EncodeParams
        {
            get
            {
                // Built fresh on each read from the device screen size, for video on Android.
                return ZALRELIN.Conversion.EPEncodeParams.Build(parent.DeviceInfo.ScreenSize,
                    MediaType.Video, App.Embedded.PlatformKind.Android);
            }
        }

        public MediaCapacitability Capacitabilities
        {
            get
            {
                return MediaCapacitability.Decode |
                       MediaCapacitability.Encode |
                       MediaCapacitability.Display;
            }
        }

        #endregion
    }
}
