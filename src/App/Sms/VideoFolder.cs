/*
 * Represents one video folder on an Android device as a data item whose record holds an id, a name
 * and a path, and turns its pending change state into a device request. A folder is built either
 * locally from a path, where a name with no parent part is placed under the device memory path, or
 * from a folder node in a downloaded listing. SaveItem picks an add, remove or update request from
 * ItemState and returns it unstarted, and Save starts it on the manager's session. A successful
 * add or update runs CreateFolder_Completed, which gives a folder still at id 0 a random id. The
 * hidden flag is a single attribute bit that VideoManager clears when a listing reports files in
 * the folder.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using System.Drawing;

namespace App.Sms
{
    class VideoFolder : DataItem<VideoFolder.VideoFolderRecord>, IVideoFolder, IMediaFolder, IBaseFolder, IObjectIdKeyDataItem, IDataItem, IMobileItemSync
    {
        /// <summary>
        /// Bit mask tested by IsHidden and set or cleared by SetHidden; VideoManager also tests
        /// item attributes against it.
        /// </summary>
        internal const MediaAttributes HiddenAttribute = (MediaAttributes)8;
        /// <summary>
        /// Used by the node constructor for non-reserved folders and by VideoManager for the
        /// default folder; 135 does not include the 8 bit, so such folders start out not hidden.
        /// </summary>
        internal const MediaAttributes DefaultAttributes = (MediaAttributes)135;
        internal const MediaFolderCategory DefaultCategory = MediaFolderCategory.None;
        /// <summary>
        /// These three go together: the path constructor turns the Camera category into id 3, and
        /// the node constructor turns id 3 back into the Camera category with these attributes.
        /// </summary>
        const MediaAttributes ReservedAttributes = (MediaAttributes)132;
        const MediaFolderCategory ReservedCategory = MediaFolderCategory.Camera;
        const int ReservedFolderId = 3;

        VideoManager parent;

        /// <summary>
        /// Video items of this folder; VideoManager empties and refills this list while a listing
        /// downloads.
        /// </summary>
        VideoList fileList;
        MediaFolderCategory category;
        MediaAttributes attributes;

        /// <summary>
        /// Builds a folder that is not yet known from a device listing.
        /// </summary>
        internal VideoFolder(VideoManager parent, string path, MediaFolderCategory category, MediaAttributes attributes)
        {
            this.parent = parent;

            Record.Id = 0;

            // A path with no parent part is taken as relative to device storage, e.g. Movies is
            // joined to MemoryPath by UnixCombine; a path that has a parent part is kept as given.
            if (String.IsNullOrEmpty(DataConverter.GetParentPath(path)))
            {
                string rootPath = parent.Device.StorageInfos.MemoryPath;

                Record.Path = ZALRELIN.Common.PathUtils.UnixCombine(rootPath, path);
            }
            else
            {
                Record.Path = path;
            }

            Record.Name = System.IO.Path.GetFileName(path);

            // Only the Camera category gets a fixed id; every other folder starts at id 0, which
            // SaveItem treats as never sent to the device.
            if (category == ReservedCategory)
            {
                Record.Id = ReservedFolderId;
            }

            this.category = category;
            this.attributes = attributes;

            fileList = new VideoList(this);
        }

        /// <summary>
        /// Id and name come from the node, the path from the argument; category and attributes are
        /// then chosen from the id alone.
        /// </summary>
        internal VideoFolder(VideoManager parent, MediaFolderNode node, string path, MediaFolderCategory category)
        {
            this.parent = parent;

            Record.CopyFrom(node, path);

            if (Record.Id == ReservedFolderId)
            {
                this.category = ReservedCategory;
                attributes = ReservedAttributes;
            }
            else
            {
                this.category = DefaultCategory;
                attributes = DefaultAttributes;
            }
            
            fileList = new VideoList(this);
        }

        /// <summary>
        /// Sets or clears only the HiddenAttribute bit and leaves the other bits as they were.
        /// </summary>
        public void SetHidden(bool bValue)
        {
            if (bValue)
            {
                attributes = attributes | HiddenAttribute;
            }
            else
            {
                attributes = attributes & (~HiddenAttribute);
            }
        }

        #region IVideoFolder Members

        public IAsyncTask GetThumbnail(IStreamStorage storage, Size imageSize, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion

        #region IMobileItemSync Members

        /// <summary>
        /// Returns null when SaveItem has nothing to send, so callers must handle a null task.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            PageReadTask task = SaveItem(completed, userState);

            if (task != null)
            {
                // Start(session) only runs when SaveItem produced a request. An already-settled change
                // returns null.
                task.Start(parent.Session);
            }

            return task;
        }

        /// <summary>
        /// Returns an unstarted task or null; unlike Save it does not start the task, so a caller
        /// using it directly must start it.
        /// </summary>
        public PageReadTask SaveItem(SyncItemCompletedHandler completed, object userState)
        {
            PageReadTask multiAsync = null;

            switch (ItemState)
            {
                case DataItemState.Added:
                    {
                        multiAsync = BeginSync(FileAction.add,
                            new IQResponseEventHandler(CreateFolder_Completed),
                            completed, userState);

                        break;
                    }

                case DataItemState.Deleted:
                    {
                        // A deleted folder with id 0 never reached the device, so the deletion is
                        // settled locally: changes are accepted, completed reports Success with a
                        // Delete action right away, and null is returned.
                        if (FolderId != 0)
                        {
                            multiAsync = BeginSync(FileAction.remove,
                                new IQResponseEventHandler(RemoveFolder_Completed),
                                completed, userState);
                        }
                        else
                        {
                            AcceptChanges();

                            if (completed != null)
                                completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, String.Empty, SyncItemAction.Delete));
                        }
                        break;
                    }

                case DataItemState.Modified:
                    {
                        // A modified folder with id 0 sends nothing and returns null, and
                        // AcceptChanges is not called, so the change stays pending.
                        if (FolderId != 0)
                        {
                            // Update shares CreateFolder_Completed, which acts only on id 0, so
                            // after an update it changes nothing.
                            multiAsync = BeginSync(FileAction.update,
                                new IQResponseEventHandler(CreateFolder_Completed),
                                completed, userState);
                        }
                        break;
                    }
            }

            return multiAsync;
        }

        /// <summary>
        /// Wraps a set IQ packet carrying a CreateFileQuery for the current Path; only the action
        /// tells add, remove and update apart. The task is created here but not started.
        /// </summary>
        private PageReadTask BeginSync(FileAction action,
            IQResponseEventHandler iqResponse,
            SyncItemCompletedHandler completed, object userState)
        {
            IQPacket iq = new IQPacket(IQPacketType.set,
                new CreateFileQuery(action, Path, true));

            return new DataItemSyncTask(this, iq, iqResponse, completed, userState);
        }

        private void CreateFolder_Completed(object sender, IQResponseEventArgs e)
        {
            // A folder that has no id yet gets a random positive id, not one read from the
            // response. This makes FolderId nonzero, so later saves take the removal and
            // update paths.
            if (Record.Id == 0)
            {
                Record.Id = new Random(Guid.NewGuid().GetHashCode()).Next(1, int.MaxValue);
            }
        }

        private void RemoveFolder_Completed(object sender, IQResponseEventArgs e)
        {
        }
        #endregion

        internal VideoManager Manager
        {
            get
            {
                return parent;
            }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return Record.Id; }
        }       

        public int FolderId
        {
            get
            {
                return Record.Id;
            }
        }

        /// <summary>
        /// Renaming rebuilds Path as the old path's parent from DataConverter.GetParentPath, a
        /// slash and the new name; setting the same name leaves both values untouched.
        /// </summary>
        public string Title
        {
            get { return Record.Name; }
            set
            {
                if (Record.Name != value)
                {
                    Record.Name = value;
                    Record.Path = DataConverter.GetParentPath(Record.Path) + "/" + value;
                }
            }
        }

        public string Path
        {
            get { return Record.Path; }
        }

        public MediaFolderCategory Category
        {
            get { return category; }
        }

        public bool IsHidden
        {
            // True only when every bit of HiddenAttribute is set in attributes.
            get
            {
                return (attributes & HiddenAttribute) == HiddenAttribute;
            }
        }

        public MediaAttributes Attributes
        {
            get
            {
                return attributes;
            }
        }

        public VideoList Items
        {
            get
            {
                return fileList;
            }
        }

        IVideoList IVideoFolder.Items
        {
            get { return fileList; }
        }

        /// <summary>
        /// Record kept by the DataItem base; Id 0 means the folder has no device id yet.
        /// </summary>
        public class VideoFolderRecord : ZALRELIN.Device.DataRecord
        {
            public int Id;
            public string Name;
            public string Path;

            public VideoFolderRecord()
            {                
            }

            public void CopyFrom(MediaFolderNode node, string path)
            {
                // Name and path are taken independently here, so Name is not derived from the path
                // argument.
                Id = node.id;
                Name = node.name;                
                Path = path;
            }
        }
    }
}
