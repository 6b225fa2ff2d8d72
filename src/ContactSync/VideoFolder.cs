/*
 * Represents one folder of video items on the device, holding its path, category and a VideoList
 * of its videos, with the id kept in its FolderRecord. Folders are created either from a path and
 * category or from an existing record. AcceptChanges clears pending state on the folder and then
 * on its video list. Save runs SaveItems on a started SyncItemAsyncTask, and when the task reports
 * success OnSaveCompleted accepts changes again.
 */
using System.Diagnostics;
using ZALRELIN.Device;

namespace ContactSync
{
	internal class VideoFolder : DataItem<VideoFolder.FolderRecord>, IVideoFolder, IMediaFolder, IBaseFolder, IObjectIdKeyDataItem, IDataItem, IMobileItemSync
	{
		public VideoFolder(VideoManager manager, string path, MediaFolderCategory category)
		{
			this.manager = manager;
			videos = new VideoList(this);
			// A folder made from a path starts with id 0 in its record.
			base.Record.Id = 0L;
			Category = category;
			this.path = path;
		}

		public VideoFolder(VideoManager manager, VideoFolder.FolderRecord record)
		{
			this.manager = manager;
			videos = new VideoList(this);
			// This constructor sets only the record, so path stays null and category at its
			// default until set; Title then returns null, as Path.GetFileName does for null.
			base.Record = record;
		}

		public override void AcceptChanges()
		{
			base.AcceptChanges();
			// The list is accepted after the folder so one call leaves both the folder and its
			// videos unmodified.
			videos.AcceptChanges();
		}

		public VideoManager Manager
		{
			get
			{
				return manager;
			}
		}

		IVideoList IVideoFolder.Items
		{
			get
			{
				return videos;
			}
		}

		public VideoList Videos
		{
			get
			{
				return videos;
			}
		}

		public object Id
		{
			get
			{
				// The long id is boxed to fit the object-typed key.
				return base.Record.Id;
			}
		}

		public ZALRELIN.Device.IAsyncTask GetThumbnail(ZALRELIN.Device.IStreamStorage storage, System.Drawing.Size resolution, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		public ZALRELIN.Device.MediaFolderCategory Category
		{
			get
			{
				return category;
			}
			set
			{
				category = value;
			}
		}

		public string Path
		{
			get
			{
				return path;
			}
		}

		public ZALRELIN.Device.MediaAttributes Attributes
		{
			get
			{
				return ZALRELIN.Device.MediaAttributes.None;
			}
		}

		protected virtual bool SaveItems(ZALRELIN.Device.AsyncTask task, object state)
		{
			ZALRELIN.Device.DataItemState itemState = base.ItemState;
			// Only a Modified folder is accepted; any other state is left alone, and the method
			// reports success either way.
			if (itemState == ZALRELIN.Device.DataItemState.Modified)
			{
				AcceptChanges();
			}
			return true;
		}

		private void OnSaveCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
		{
			if (e.Result == ZALRELIN.Device.SyncResult.Success)
			{
				AcceptChanges();
			}
		}

		public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState)
		{
			ZALRELIN.Device.SyncItemAsyncTask task = new ZALRELIN.Device.SyncItemAsyncTask(new ZALRELIN.Device.AsyncTaskWorkCallback(SaveItems), null, OnSaveCompleted, userState, callback, this);
			bool started = ((ZALRELIN.Device.AsyncTask)task).Start();
			return task;
		}

		public string Title
		{
			get
			{
				// Title is the last path segment, so a path ending in a segment named Clips gives
				// Clips, and a path ending in a separator gives an empty string.
				return System.IO.Path.GetFileName(path);
			}
			set
			{
			}
		}

		private VideoManager manager;

		private VideoList videos;

		private string path;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private MediaFolderCategory category;

		internal class FolderRecord : DataRecord
		{
			public long Id
			{
				get
				{
					return id;
				}
				set
				{
					id = value;
				}
			}

			[DebuggerBrowsable(DebuggerBrowsableState.Never)]
			private long id;
		}
	}
}
