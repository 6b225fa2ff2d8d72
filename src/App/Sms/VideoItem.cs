/*
 * VideoItem is one video on the device, wrapping a VideoRecord and linking it to its folder,
 * manager and device file manager. Saving looks at the item state and either settles a local
 * delete or sends a remove or update query. The response handlers then update the record and
 * accept changes. Put uploads content and afterwards refreshes the record from the media scan
 * result. The mAttributes flags track what the item can currently do, with CanDecode and
 * CanGetThumbnail cleared once pending work ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace App.Sms
{
    internal partial class VideoItem : DataItem<VideoItem.VideoRecord>, IVideo
    {
		private VideoFolder mFolder;
		private MediaAttributes mAttributes;

        public VideoItem(VideoFolder folder, VideoNode info)
        {
            this.mFolder = folder;
            this.Record = new VideoRecord(info);
        }

        /// <summary>
        /// Only this constructor sets CanDecode. The node-based constructor leaves the attributes
        /// empty.
        /// </summary>
        public VideoItem(VideoFolder folder, int id, string title, string path, DateTime addedTime, DateTime modifiedTime)
        {
            this.mFolder = folder;

            this.Record.Id = id;

            this.Record.Name = title;

            this.Record.Path = path;
            this.Record.FileName = System.IO.Path.GetFileName(path);
            this.Record.Extension = System.IO.Path.GetExtension(path).TrimStart('.');

            this.Record.AddedTime = addedTime;
            this.Record.ModifiedTime = modifiedTime;

            this.mAttributes = MediaAttributes.CanDecode;
        }

        /// <summary>
        /// Name and path change only when the scan gives a non-empty value. Size, duration,
        /// resolution and times are always overwritten, and duration goes from milliseconds to
        /// seconds.
        /// </summary>
        public void UpdateFromScan(MediaScanResponse.MediaNode info)
        {
            this.Record.Id = info.id;

            if (string.IsNullOrEmpty(info.name) == false)
            {
                this.Record.Name = info.name;
            }

            if (string.IsNullOrEmpty(info.path) == false)
            {
                this.Record.Path = info.path;

                this.Record.FileName = System.IO.Path.GetFileName(info.path);
                this.Record.Extension = System.IO.Path.GetExtension(info.path).TrimStart('.');
            }

            this.Record.Size = info.size;
            this.Record.Duration = (double)info.duration / 1000.0;
            this.Record.Resolution = DataConverter.ParseSize(info.resolution);

            this.Record.AddedTime = DataConverter.FromUnixTimestamp(info.addtime);
            this.Record.ModifiedTime = DataConverter.FromUnixTimestamp(info.lastmodified);
        }

        /// <summary>
        /// The record is replaced wholesale, CanDecode is cleared, and changes are accepted, so the
        /// item counts as unchanged afterwards.
        /// </summary>
        public void ResetFromNode(VideoNode info)
        {
            this.Record = new VideoRecord(info);

            this.mAttributes &= ~MediaAttributes.CanDecode;

            this.AcceptChanges();
        }

        public void ClearPendingFlag()
        {
            this.mAttributes &= ~MediaAttributes.CanDecode;
        }

        /// <summary>
        /// Returns the task from DispatchSave, started on the manager's session, or null when
        /// nothing needs sending.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            IAsyncTask task;
            PageReadTask t = DispatchSave(completed, userState);
            if (t != null)
            {
                task = t.Start(this.mFolder.Manager.Session);
            }
            return t;
        }
        
        /// <summary>
        /// A Deleted item with id 0 was never on the device, so the delete is settled locally:
        /// Success is reported at once and null is returned. A Deleted item with an id sends
        /// remove, and a Modified item with an id sends update. Any other case, including a
        /// Modified item with id 0, returns null without a callback.
        /// </summary>
        public PageReadTask DispatchSave(SyncItemCompletedHandler completed, object userState)
        {
            DataItemState state = this.ItemState;

		    if (state == DataItemState.Deleted)
		    {
			    if (this.RecordId == 0)
			    {
				    this.AcceptChanges();

					if (completed != null)
					{
						completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
					}
					return null;
			    }
			    else
			    {
				    return SetItemTransaction(MediaAction.remove, new IQResponseEventHandler(OnSyncRemoveResponse), completed, userState);
			    }
		    }
            else if (state == DataItemState.Modified)
            {
                if (this.RecordId != 0)
                {
                    return SetItemTransaction(MediaAction.update, new IQResponseEventHandler(OnSyncSaveResponse), completed, userState);
                }
            }

            return null;
        }

        /// <summary>
        /// Only error replies are looked at. An error matching the message below counts as success,
        /// and every other error passes through unchanged.
        /// </summary>
        void OnSyncRemoveResponse(object sender, IQResponseEventArgs e)
        {
			if (e.State == IQResponseType.error)
			{
				string errText = e.ErrorText;
				if (string.IsNullOrEmpty(errText) == false)
				{
                    //There have been no files to manipulate.
                    bool isOk = errText.StartsWith("There have been no files", StringComparison.InvariantCultureIgnoreCase)
                                && errText.EndsWith("manipulate.");
					if (isOk)
					{
						e.State = IQResponseType.response;

						this.AcceptChanges();
					}
				}
			}
		}

        /// <summary>
        /// The node is built from the current state, so a remove carries only the id and an update
        /// carries the id and name.
        /// </summary>
        PageReadTask SetItemTransaction(MediaAction action, IQResponseEventHandler responseProc, SyncItemCompletedHandler completed, object userState)
        {
            VideoNode video = Record.ToVideoNode(this.ItemState);
            IQPacket packet = new IQPacket(IQPacketType.set, new VideoQuery(action, video));
            return new DataItemSyncTask(this, packet, responseProc, completed, userState);
        }

        /// <summary>
        /// After a successful update, the path is rebuilt as the old parent folder plus Name with
        /// the old extension. For example, Name "b" and an old path ending "a.mp4" give a path
        /// ending "b.mp4". Changes are accepted only when that path differs.
        /// </summary>
        void OnSyncSaveResponse(object sender, IQResponseEventArgs e)
        {
			if (e.State == IQResponseType.response)
			{
				string ext = System.IO.Path.GetExtension(this.Record.Path);

                string newPath = DataConverter.CombinePaths(DataConverter.GetParentPath(this.Record.Path), System.IO.Path.ChangeExtension(this.Record.Name, ext));
				if (newPath != this.Record.Path)
				{
                    this.BeginEdit();
					this.Record.Path = newPath;
                    this.EndEdit();

					this.AcceptChanges();
				}
			}
        }

        /// <summary>
        /// Size is taken from the source before the upload starts. OnPutFileCompleted is combined
        /// ahead of the caller's handler, so the record is refreshed before that handler runs.
        /// </summary>
        public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			mAttributes |= MediaAttributes.CanGetThumbnail;		

            this.Record.Size = source.Length;

			SyncCompletedHandler fileCompleted = completed;
			fileCompleted = new SyncCompletedHandler(OnPutFileCompleted) + fileCompleted;

			IAsyncTask fileTask = mFolder.Manager.Device.FileManager.PutFile(Path, source, fileCompleted, userState);

			return fileTask;
		}

		/// <summary>
		/// Both flags are cleared on every completion. The record is refreshed from the scan only
		/// when the sender is a MediaScanTask, the upload succeeded and the item is not detached.
		/// </summary>
		private void OnPutFileCompleted(object sender, SyncCompletedEventArgs e)
		{
			mAttributes &= ~MediaAttributes.CanDecode;
			mAttributes &= ~MediaAttributes.CanGetThumbnail;

			if (sender is MediaScanTask)
			{
				MediaScanTask fileTask = (MediaScanTask)sender;
				if (e.Result == SyncResult.Success)
				{
                    if (this.ItemState != DataItemState.Detached)
                    {
                        if (fileTask.ScanResponse != null && fileTask.ScanResponse.mediascanner != null)
                        {
                            UpdateFromScan(fileTask.ScanResponse.mediascanner);
                        }

                        this.AcceptChanges();
                    }
				}
			}
		}

        public IAsyncTask GetThumbnail(IStreamStorage storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
		{
			return mFolder.Manager.Device.FileManager.CreateThumbnail(RecordId, resolution, Path, storage, this.MediaType, completed, userState);
		}

		public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}

		public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
		{
			return mFolder.Manager.Device.FileManager.GetFile(Path, storage, completed, userState);
		}

        public Stream Open(FileStreamAccess mode, FileOptions options)
        {
			return this.mFolder.Manager.Device.FileManager.Open(Path, mode, options);
        }

        public VideoFolder Folder
        {
            get { return this.mFolder; }
        }

        object IObjectIdKeyDataItem.Id
        {
            get { return this.Record.Id; }
        }

        public int RecordId
        {
            get { return this.Record.Id; }
        }

        /// <summary>
        /// Id 0 is the same test DispatchSave uses for an item that does not exist on the device.
        /// </summary>
        public bool IsNew
        {
            get { return this.Record.Id == 0; }
        }

        public string Title
        {
            get { return this.Record.Name; }
            set { this.Record.Name = value; }
        }

        public string FileName
        {
            get { return this.Record.FileName; }
        }

        public string Extension
        {
            get { return this.Record.Extension; }
        }

        public string Path
        {
            get { return this.Record.Path; }
        }

        public long Size
        {
            get { return this.Record.Size; }
        }

        public DateTime AddedTime
        {
            get { return this.Record.AddedTime; }
        }

        public DateTime ModifiedTime
        {
            get { return this.Record.ModifiedTime; }
            set { this.Record.ModifiedTime = value; }
        }

        /// <summary>
        /// CreateTime reads and writes the same AddedTime field.
        /// </summary>
        public DateTime CreateTime
        {
            get { return this.Record.AddedTime; }
            set { this.Record.AddedTime = value; }
        }

        public double Duration
        {
            get { return this.Record.Duration; }
        }

        public System.Drawing.Size Resolution
        {
            get { return this.Record.Resolution; }
        }

        public StoreMedium StoreMedium
        {
            get { return this.Record.Storage; }
        }

        public MediaType MediaType
        {
            get { return this.Record.Kind; }
        }

        public MediaAttributes Attributes
        {
            get { return this.mAttributes; }
        }

        public MediaCategoryType Category
        {
            get { return this.Record.Category; }
        }

        public string MimeType
        {
            get { return this.Record.MimeType; }
        }

        /// <summary>
        /// Artist, Album, Genre and Year have no backing field: reads give empty or zero and writes
        /// are ignored.
        /// </summary>
        public string Artist
        {
            get { return string.Empty; }
            set { }
        }

        public string Album
        {
            get { return string.Empty; }
            set { }
        }        
        
        public string Genre
        {
            get { return string.Empty; }
            set { }
        }

        public int Year
        {
            get { return 0; }
            set { }
        }
    }
}
