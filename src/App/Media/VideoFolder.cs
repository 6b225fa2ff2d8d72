/*
 * Represents a device video playlist as a change-tracked data item. Its record holds the folder id
 * and title, and a VideoList holds the videos beneath it. Adding, deleting or clearing videos
 * marks an unchanged folder as modified. Save builds a SequentialAsyncTask and queues it on the
 * session's secondary source. For a new folder, the folder operation is queued ahead of the
 * changed videos' saves; for a deleted or modified folder, it is queued after them.
 * SaveFolderOperation then creates, deletes or renames the playlist through the media source.
 */
using System;
using ZALRELIN.Device;

namespace App.Media
{	internal class VideoFolder : DataItem<VideoFolder.FolderRecord>, IVideoFolder, IMediaFolder, IBaseFolder, IObjectIdKeyDataItem, IDataItem, IMobileItemSync
	{   private VideoFolderList owner;
        private VideoList videos;
        private MediaFolderCategory category;
        /// <summary>
        /// Holds the permission flags and the Hidden bit. SaveFolderOperation requires CanAdd
        /// before deleting and CanRename before renaming.
        /// </summary>
        private MediaAttributes attributes;

        #region MediaItem Class

        /// <summary>
        /// Uses the attribute flags exactly as given, unlike LoadFromData, which assigns a fixed
        /// set.
        /// </summary>
        public VideoFolder(Int64 folderId, string folderName, MediaFolderCategory category, MediaAttributes attributes)
		{   Record.FolderId = folderId;
            Record.Title3 = folderName;
            this.category = category;
            this.attributes = attributes;

            this.videos = new VideoList(this);

            // This subscription is what lets changes to the video list push the folder's own
            // ItemState from Unchanged to Modified.
            this.videos.ItemChanged += MediaItemsChangedHandler;

        }   // End:Constructor

        public VideoFolder(IPlaylistInfo folder)
        {   this.videos = new VideoList(this);

            // Category becomes None and attributes become CanAdd, CanRename, CanRead and
            // CanRemove, with Hidden clear.
            LoadFromData(folder);

            this.videos.ItemChanged += MediaItemsChangedHandler;

        }   // End:Constructor

        /// <summary>
        /// Also called after CreatePlaylist, so the folder takes on the id and path that the device
        /// returned for the new playlist.
        /// </summary>
        internal void LoadFromData(IPlaylistInfo folder)
        {   Record.FolderId = folder.Id;
            Record.Title3 = folder.Path;

            this.category = MediaFolderCategory.None;

            this.attributes = MediaAttributes.CanAdd | MediaAttributes.CanRename | MediaAttributes.CanRead | MediaAttributes.CanRemove;

        }   // End:LoadFromData

        /// <summary>
        /// Only the Hidden bit changes. For example, CanAdd|Hidden with hidden false leaves CanAdd.
        /// The item state is not touched.
        /// </summary>
        public void SetHidden(bool hidden)
        {   if (hidden)
                this.attributes |= MediaAttributes.Hidden;
            else
                this.attributes &= ~MediaAttributes.Hidden;

        }   // End:SetHidden

        /// <summary>
        /// Other actions are ignored. A folder already in Added or Deleted keeps that state, since
        /// SetModified is called only from Unchanged.
        /// </summary>
        private void MediaItemsChangedHandler(object sender, DataItemChangeEventArgs e)
        {   if ((e.Action == DataItemAction.Add) || (e.Action == DataItemAction.Delete) || (e.Action == DataItemAction.Clear))
            {   if (ItemState == DataItemState.Unchanged)
                    SetModified();
            }
        }   // End:MediaItemsChangedHandler

        #endregion;

        #region DataItem Class

        /// <summary>
        /// The task is queued before it is returned, so the caller only tracks it.
        /// </summary>
        public new IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {   IDeviceOperation task = CreateSaveTask(callback, userState);
            SyncSession.SecondarySource.Enqueue((IRefreshable)task);
            return task;

        }   // End:Save

        internal IDeviceOperation CreateSaveTask(SyncItemCompletedHandler callback, object userState)
        {   SequentialAsyncTask task = new SequentialAsyncTask(SyncSession.SecondarySource, null, userState);
            // Progress and Completed start and stop the Media source around the whole sequence.
            task.Progress += TaskProgressHandler;
            task.Completed += TaskCompletedHandler;

            switch (ItemState)
            {   case DataItemState.Added:
                    {   task.AddTask(new SaveFolderOperation(this, callback, userState));
                        // Only videos reported by GetChanges get a save step. Unchanged videos add
                        // nothing to the sequence.
                        foreach (MediaItem item in ItemCollection.GetChanges())
                            task.AddTask(item.CreateSaveTask(callback, userState));
                    }   break;

                case DataItemState.Deleted:
                case DataItemState.Modified:
                    {   foreach (MediaItem item in ItemCollection.GetChanges())
                            task.AddTask(item.CreateSaveTask(callback, userState));
                        task.AddTask(new SaveFolderOperation(this, callback, userState));
                    }   break;

                // Any other state, such as Unchanged, yields null, meaning there is no task to
                // run.
                default:
                    return null;
            }

            return task;

        }   // End:CreateSaveTask

        private void TaskCompletedHandler(object sender, EventArgs e)
        {   SyncSession.Media.Stop();
        }   // End:TaskCompletedHandler

        private void TaskProgressHandler(object sender, EventArgs e)
        {   SyncSession.Media.Start();
        }   // End:TaskProgressHandler

        #endregion;

		/// <summary>
		/// A folder has no thumbnail of its own.
		/// </summary>
		public IAsyncTask GetThumbnail(IStreamStorage storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		#region IMediaFolder Interface

        /// <summary>
        /// The key for IObjectIdKeyDataItem is the boxed FolderId.
        /// </summary>
        object IObjectIdKeyDataItem.Id
        {   get { return Record.FolderId; }
        }   // End:Id

        public Int64 FolderId
		{	get { return Record.FolderId;	}
		}   // End:FolderId

		public string Title
		{	get { return Record.Title3;	}
			// The record is written only when the value differs, so assigning the same title
			// leaves Title3 as it was.
			set	{ if (value != Record.Title3) { Record.Title3 = value; } }
		}   // End:Title
		
        /// <summary>
        /// The folder id as decimal text, not the title. For example, FolderId 42 gives "42".
        /// </summary>
        public string Path
		{	get { return FolderId.ToString();	}
		}   // End:Path

        public MediaFolderCategory Category
        {   get { return this.category; }
        }   // End:Category

        public bool IsHidden
        {   get { return (this.attributes & MediaAttributes.Hidden) == MediaAttributes.Hidden; }
        }   // End:IsHidden

        public MediaAttributes Attributes
        {   get { return this.attributes; }
        }   // End:Attributes

        public VideoList ItemCollection
        {   get { return this.videos; }
        }   // End:ItemCollection

        IVideoList IVideoFolder.Items
        {   get { return this.videos; }
        }   // End:IVideoFolder.Items

        /// <summary>
        /// Reads owner.Device, so Owner must be set before SyncSession, Save or any save operation
        /// is used.
        /// </summary>
        public MobileVideoManager SyncSession
        {   get { return this.owner.Device; }
        }   // End:SyncSession

        public VideoFolderList Owner
        {   get { return this.owner; }
            internal set { this.owner = value; }
        }   // End:Owner

        #endregion;

		/// <summary>
		/// FolderId and Title3 are the fields CopyFrom fills. The rename check compares Title3 in
		/// OriginalRecord against the current title.
		/// </summary>
		public class FolderRecord : DataRecord
		{   public Int64 FolderId;
            public string Title3;

            public FolderRecord()
            {
            }   // End:Constructor

            public void CopyFrom(IPlaylistInfo target)
            {   FolderId = target.Id;
                Title3 = target.Path;
            }   // End:CopyFrom
        }   // End:FolderRecord

        /// <summary>
        /// One step that applies the folder's own change to the device. The constants are
        /// string-table ids passed to StringTable.ReadString for messages.
        /// </summary>
        private class SaveFolderOperation : SingleSyncTask
        {   private const int AP_ID_03505 = 69717;
            private const int TD_ID_04306 = 69619;
            private const int DB_ID_04201 = 69668;

            private VideoFolder folder;
            private SyncItemCompletedHandler callback;
            private SyncItemAction action;

            public SaveFolderOperation(VideoFolder folder, SyncItemCompletedHandler callback, object userState)
                : base(folder, userState, null)
            {   if (folder == null)
                    throw new ArgumentNullException(StringTable.ReadString(AP_ID_03505));

                this.folder = folder;
                this.callback = callback;

            }   // End:Constructor

            protected override void OnStarting(EventArgs e)
            {   base.OnStarting(e);
                // Starting the Media source here and stopping it once the step has started
                // brackets the start-up of the step.
                folder.SyncSession.Media.Start();
            }   // End:OnStarting

            protected override void OnStarted(EventArgs e)
            {   base.OnStarted(e);
                folder.SyncSession.Media.Stop();
            }   // End:OnStarted

            protected override void OnExecute()
            {   IMediaSource source = folder.SyncSession.Media;

                // Each state branch either hands the task to a device call or sets Outcome and
                // calls NotifyComplete itself.
                switch (folder.ItemState)
                {   case DataItemState.Added:
                        {   IPlaylistInfo target;
                            // The task passes itself to the device call. The returned playlist
                            // then replaces the folder's id and title through LoadFromData.
                            source.CreatePlaylist(folder.FolderId, folder.Title, out target, this);
                            folder.LoadFromData(target);

                            action = SyncItemAction.Add;
                        }   break;

                    // Id 0 completes at once, without a device call. Otherwise, deletion goes to
                    // the device only when CanAdd is set; without it, Outcome is Failure with a
                    // string-table message.
                    case DataItemState.Deleted:
                        {   if (folder.FolderId == 0)
                            {   // Cannot modify/delete the base folder
                                NotifyComplete();
                            }
                            else if ((folder.attributes & MediaAttributes.CanAdd) == MediaAttributes.CanAdd)
                            {   source.DeletePlaylist(folder.FolderId, this);
                            }
                            else
                            {   Outcome = SyncResult.Failure;
                                ErrorMessage = StringTable.ReadString(TD_ID_04306);
                                NotifyComplete();
                            }

                            action = SyncItemAction.Delete;
                        }   break;

                    // When CanRename is set and the title differs from OriginalRecord,
                    // RenamePlaylist gets this task and the branch leaves without NotifyComplete.
                    // Otherwise, an unchanged title counts as Success. A changed title without
                    // CanRename fails.
                    case DataItemState.Modified:
                        {   if ((folder.attributes & MediaAttributes.CanRename) == MediaAttributes.CanRename)
                            {   if (!string.Equals(folder.OriginalRecord.Title3, folder.Title))
                                {   // Must check to see if we actually changed the name. otherwise we get errors for the readonly ones
                                    bool retval = source.RenamePlaylist(folder.FolderId, folder.Title, this);
                                    break;
                            }   }

                            if (string.Equals(folder.OriginalRecord.Title3, folder.Title))
                                Outcome = SyncResult.Success;

                            else
                            {   Outcome = SyncResult.Failure;     ErrorMessage = StringTable.ReadString(DB_ID_04201);
                            }

                            NotifyComplete();
                        }   break;
                }

            }   // End:OnExecute

            /// <summary>
            /// AcceptChanges runs only on Success, so a failed outcome leaves the folder's state as
            /// it was. The callback still receives the outcome, the error message and the action
            /// recorded in OnExecute.
            /// </summary>
            protected override void OnCompleting(EventArgs e)
            {   if (Outcome == SyncResult.Success)
                    folder.AcceptChanges();

                if (callback != null)
                    callback(folder, new SyncItemCompletedEventArgs(AsyncState, folder, Outcome, 0, ErrorMessage, action));

                base.OnCompleting(e);

            }   // End:OnCompleting
        }   // End:SaveFolderOperation

    }	// End:VideoFolder

}	// End:Namespace
