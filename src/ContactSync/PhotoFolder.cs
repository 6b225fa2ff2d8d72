/*
 * Represents one device photo folder as a data item that owns a PhotoCollection and tracks whether
 * it needs saving. Additions, deletions and changes in that collection move the folder from
 * Unchanged to modified. Separately, a Modified attribute bit is set at construction and removed
 * by ClearDirtyFlag. Save runs ExecuteSave on a SyncItemAsyncTask, and on success OnSaveCompleted
 * accepts the pending changes.
 */
using System;
using ZALRELIN.Device;
using System.Drawing;
using System.ComponentModel;
using System.IO;

namespace ContactSync
{
    internal class PhotoFolder : DataItem<PhotoFolder.PhotoFolderRecord>, IPhotoFolder
    {
        /// <summary>
        /// Record type this item is keyed on; Initialize fills its three fields together.
        /// </summary>
        public class PhotoFolderRecord : DataRecord
        {
            public int Key;
            public string Title;
            public MediaFolderCategory Category;

            public PhotoFolderRecord()
            {
            }

            public void Initialize(int key, string title, MediaFolderCategory category)
            {
                this.Key = key;
                this.Title = title;
                this.Category = category;
            }
        }

        /// <summary>
        /// Created in the constructor and kept for the folder's lifetime; exposed both as Photos
        /// and as IPhotoFolder.Items.
        /// </summary>
        private PhotoCollection photoList;
        private PhotoSyncManager manager;
        private MediaAttributes attributes;
        private MediaFolderCategory category;
        private string path = string.Empty;
        private string title = string.Empty;

        public PhotoSyncManager Session
        {
            get
            {
                return manager;
            }
        }

        /// <summary>
        /// Whatever attributes the caller passes, the Modified bit is added, so a new folder starts
        /// dirty until ClearDirtyFlag runs.
        /// </summary>
        internal PhotoFolder(PhotoSyncManager manager, string path, MediaFolderCategory category, MediaAttributes attributes)
        {
            this.manager = manager;
            this.path = path;
            this.category = category;

            // The handler is attached once here, so every list change reaches
            // OnPhotoListItemChanged for this folder's lifetime.
            this.photoList = new PhotoCollection(this);
            this.photoList.ItemChanged += OnPhotoListItemChanged;

            attributes |= MediaAttributes.Modified;
            this.attributes = attributes;
        }

        internal void Refresh(int key)
        {

        }

        /// <summary>
        /// Add, Delete and Change all count as edits; SetModified is called only from the Unchanged
        /// state, so a folder already in another state, such as Deleted, keeps it.
        /// </summary>
        void OnPhotoListItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Delete:
                case DataItemAction.Change:
                    if (this.ItemState == DataItemState.Unchanged)
                    {
                        this.SetModified();
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears only the attribute bit; ItemState is left as it is.
        /// </summary>
        internal void ClearDirtyFlag()
        {
            attributes &= ~MediaAttributes.Modified;
        }

        public MediaFolderCategory Category
        {
            get { return category; }
        }

        #region IPhotoFolder Members

        public MediaAttributes Attributes
        {
            get { return attributes; }
        }

        public PhotoCollection Photos
        {
            get { return photoList; }
        }

        IPhotoList IPhotoFolder.Items
        {
            get { return photoList; }
        }

        object IObjectIdKeyDataItem.Id
        {
            get
            {
                return this.ObjectKey;
            }
        }

        public string ObjectKey
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The getter returns the last segment of path, so a path ending in /DCIM/Camera yields
        /// Camera.
        /// </summary>
        public string Title
        {
            get
            {
                return System.IO.Path.GetFileName(path);
            }
            set
            {
                if(this.Title != value)
                {
                    this.title = value;
                }
            }
        }

        public string Path
        {
            get { return this.path; }
        }

        #endregion

        #region IMobileItemSync Members

        public event SyncItemCompletedHandler ItemSyncCompleted
        {
            add
            {
            }
            remove
            {
            }
        }

        #endregion

        #region IMediaFolder Members

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
        {
            throw new System.NotSupportedException();
        }

        #endregion

        #region IDataItem Members
        ///<summary>
        ///Save work run by the save task.
        ///</summary>
        protected virtual bool ExecuteSave(AsyncTask asyncTask, object argument)
        {
            // Only a Deleted folder accepts its changes inside the task itself; other states wait
            // for OnSaveCompleted. The work always reports true.
            switch (this.ItemState)
            {
                case DataItemState.Deleted:
                    this.AcceptChanges();

                    break;
            }
            return true;
        }

        /// <summary>
        /// Runs after ExecuteSave; any result other than Success leaves the item state pending for
        /// a later Save.
        /// </summary>
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                this.AcceptChanges();
            }
        }

        /// <summary>
        /// Starts the task before returning it, so the caller receives a running task; ExecuteSave
        /// does the work and OnSaveCompleted handles the result.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
        {
            SyncItemAsyncTask asyncTask = new SyncItemAsyncTask(this.ExecuteSave, null, this.OnSaveCompleted, userState, callback, this);
            asyncTask.Start();
            return asyncTask;
        }


        #endregion
    }
}
