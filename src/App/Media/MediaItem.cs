/*
 * Represents one video in a device media library and turns edits to it into queued device
 * operations. An item is built either from a library entry (MediaMetaInfo) or from a local path,
 * and keeps its fields in a MediaRecord, while artist, album and genre live in the entry's
 * property table. Saves and thumbnail writes become SaveTask objects on the session's secondary
 * queue, and thumbnail reads become ThumbnailTask objects on the primary queue. The attributes
 * flags link these paths: a pending thumbnail write is handed out again by the next save, and
 * SaveTask clears the flags and accepts changes when it completes. Owner must be set before any
 * queued operation, because Platform reads the session through it.
 */
using System;
using System.Drawing;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Device.IOS;

namespace App.Media
{
	class MediaItem : DataItem<MediaItem.MediaRecord>, IVideo, IPlayableMedia, IMedia, IFileMedia, IBaseMedia, IDataItem, IMobileItemSync, IBaseMetaInfo, IObjectIdKeyDataItem, IVisualMedia
	{
		/// <summary>
		/// Folder holding this item; Platform reads the sync session through it, so it must be
		/// assigned before any save, get or thumbnail call.
		/// </summary>
		private VideoFolder owner;
		/// <summary>
		/// Modified and ThumbnailChanged flags; set by the path constructor and Put, cleared by
		/// ReplaceRecord, ClearRecordChanged and SaveTask completion.
		/// </summary>
		private MediaAttributes attributes;
		/// <summary>
		/// Thumbnail-writing SaveTask created by Put; CreateSaveTask returns it again while
		/// ThumbnailChanged is set.
		/// </summary>
		private SaveTask writeThumbnailTask;

		public MediaItem(MediaMetaInfo info)
		{
			Record = new MediaRecord(info);
		}

		/// <summary>
		/// Builds an item from a file path: for "C:\v\clip.mp4" the title is "clip", the file name
		/// "clip.mp4" and the extension ".mp4" with its dot, unlike the dot-less extension
		/// MediaRecord stores from a library entry. The item starts flagged Modified.
		/// </summary>
		public MediaItem(long id, string path, MediaCategoryType category, DateTime created)
		{
			Record.ItemId = id;
			Record.Title4 = System.IO.Path.GetFileNameWithoutExtension(path);
			Record.FileNameWithExtension = System.IO.Path.GetFileName(path);
			Record.Extension3 = System.IO.Path.GetExtension(path);
			Record.Path3 = path;
			Record.AddedTime3 = created;
			Record.Category3 = category;

			attributes = MediaAttributes.Modified;
		}

		/// <summary>
		/// Swaps in the library's view of the item, as SaveTask does after a successful import, and
		/// drops Modified since the record now matches the library.
		/// </summary>
		internal void ReplaceRecord(MediaMetaInfo info)
		{
			Record = new MediaRecord(info);
			attributes &= ~MediaAttributes.Modified;
		}

		public void ClearRecordChanged()
		{
			attributes &= ~MediaAttributes.Modified;
		}

		/// <summary>
		/// Queues the save on the secondary source and returns the same task so the caller can
		/// track it.
		/// </summary>
		public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
		{
			IDeviceOperation task = CreateSaveTask(completed, userState);
			Platform.SecondarySource.Enqueue((IRefreshable)task);
			return task;
		}

		internal IDeviceOperation CreateSaveTask(SyncItemCompletedHandler completed, object userState)
		{
			// While a thumbnail write from Put is pending, no new task is made; that task is
			// returned with its completion handler replaced, so it reports the save callback.
			if ((attributes & MediaAttributes.ThumbnailChanged) == MediaAttributes.ThumbnailChanged)
			{
				writeThumbnailTask.CompletedHandler = completed;
				return writeThumbnailTask;
			}

			SaveTask task = new SaveTask(this, completed, userState);
			return task;
		}

		private void SaveTask_Completed(object sender, EventArgs e)
		{
			Platform.Media.Stop();
		}

		private void SaveTask_Starting(object sender, EventArgs e)
		{
			Platform.Media.Start();
		}

		/// <summary>
		/// While a thumbnail write is already pending, returns null instead of queuing a second
		/// one; the flag is cleared again only when a SaveTask completes.
		/// </summary>
		public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			if ((attributes & MediaAttributes.ThumbnailChanged) == MediaAttributes.ThumbnailChanged)
			{
				return null;
			}

			attributes |= MediaAttributes.ThumbnailChanged;
			writeThumbnailTask = new SaveTask(this, source, completed, userState);
			Platform.SecondarySource.Enqueue((IRefreshable)writeThumbnailTask);
			return writeThumbnailTask;
		}

		/// <summary>
		/// Thumbnail reads go on the primary queue, apart from saves on the secondary one.
		/// </summary>
		public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
		{
			ThumbnailTask task = new ThumbnailTask(this, storage, completed, userState);
			Platform.PrimarySource.Enqueue((IRefreshable)task);
			return task;
		}

		public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Downloads the file at Path through the active session's file session into storage.
		/// </summary>
		public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
		{
			return DeviceFileManager.StartDownloadTask(Platform.Device.ActiveSession.FileSession, Path, storage, completed, userState);
		}

		public Stream Open(FileStreamAccess access, FileOptions options)
		{
			return Platform.Device.FileManager.Open(Path, access, options);
		}

		public void DeleteItem()
		{
			base.Delete();
		}

		/// <summary>
		/// Returns String.Empty both when there is no library entry and when the entry lacks the
		/// property, so callers cannot tell the two apart.
		/// </summary>
		protected string GetMediaProperty(MediaPropertyKind kind)
		{
			if (Record.Source != null)
			{
				string value;
				if (Record.Source.Properties.TryGetValue(kind, out value))
				{
					return value;
				}
			}

			return String.Empty;
		}

		/// <summary>
		/// Without a library entry (Record.Source null) the value is dropped silently.
		/// </summary>
		protected void SetMediaProperty(MediaPropertyKind kind, string value)
		{
			if (Record.Source != null)
			{
				Record.Source.Properties[kind] = value;
			}
		}

		object IObjectIdKeyDataItem.Id
		{
			get { return Record.ItemId; }
		}

		public long ItemId
		{
			get { return Record.ItemId; }
		}

		public string Title
		{
			get { return Record.Title4; }
			set { Record.Title4 = value; }
		}

		public string FileName
		{
			get { return Record.FileNameWithExtension; }
		}

		public string Extension
		{
			get { return Record.Extension3; }
		}

		public string Path
		{
			get { return Record.Path3; }
		}

		public long Size
		{
			get { return Record.Size3; }
		}

		public DateTime AddedTime
		{
			get { return Record.AddedTime3; }
		}

		public DateTime ModifiedTime
		{
			get { return Record.ModifiedTime3; }
			set { Record.ModifiedTime3 = value; }
		}

		/// <summary>
		/// CreateTime and AddedTime share one field, so setting either changes both.
		/// </summary>
		public DateTime CreateTime
		{
			get { return Record.AddedTime3; }
			set { Record.AddedTime3 = value; }
		}

		public double Duration
		{
			get { return Record.Duration4; }
		}

		public Size Resolution
		{
			get { return Record.Resolution2; }
		}

		public StoreMedium StoreMedium
		{
			get { return Record.StoreMedium3; }
		}

		public MediaType MediaType
		{
			get { return Record.MediaType3; }
		}

		public MediaAttributes Attributes
		{
			get { return attributes; }
		}

		public string MimeType
		{
			get { return String.Empty; }
		}

		public string Artist
		{
			get { return GetMediaProperty(MediaPropertyKind.Artist); }
			set { SetMediaProperty(MediaPropertyKind.Artist, value); }
		}

		public string Album
		{
			get { return GetMediaProperty(MediaPropertyKind.Album); }
			set { SetMediaProperty(MediaPropertyKind.Album, value); }
		}

		public string Genre
		{
			get { return GetMediaProperty(MediaPropertyKind.Genre); }
			set { SetMediaProperty(MediaPropertyKind.Genre, value); }
		}

		/// <summary>
		/// Unlike the other metadata properties, Year reads and writes Record.Source directly, so
		/// it needs an item that has a library entry.
		/// </summary>
		public int Year
		{
			get { return Record.Source.Year; }
			set { Record.Source.Year = value; }
		}

		public MediaCategoryType Category
		{
			get { return Record.Category3; }
		}

		public VideoFolder Owner
		{
			get { return owner; }
			internal set { owner = value; }
		}

		/// <summary>
		/// Session that owns the media source and both queues; requires Owner to be set.
		/// </summary>
		public MobileVideoManager Platform
		{
			get { return owner.SyncSession; }
		}

		/// <summary>
		/// Flat field set behind the item; when built from a library entry it also keeps that entry
		/// as Source.
		/// </summary>
		public class MediaRecord : DataRecord
		{
			public long ItemId;
			public string Title4;
			public string FileNameWithExtension;
			public string Extension3;
			public string Path3;
			public long Size3;
			public DateTime AddedTime3;
			public DateTime ModifiedTime3;
			public double Duration4;
			public Size Resolution2;
			public StoreMedium StoreMedium3;
			internal MediaMetaInfo Source;
			/// <summary>
			/// These defaults hold for records made without an entry; the entry constructor
			/// overwrites Category3 but leaves MediaType3 as Video.
			/// </summary>
			public MediaType MediaType3 = MediaType.Video;
			public MediaCategoryType Category3 = MediaCategoryType.Movie;

			public MediaRecord()
			{
			}

			public MediaRecord(MediaMetaInfo source)
			{
				this.ItemId = source.PersistentId;
				this.Title4 = source.Name;
				this.Path3 = source.FilePath;
				this.FileNameWithExtension = System.IO.Path.GetFileName(this.Path3);
				// Extension is stored without its dot: "clip.mp4" gives "mp4".
				this.Extension3 = System.IO.Path.GetExtension(this.Path3).TrimStart('.');
				this.Size3 = source.FileSize2;
				// Duration4 is Gain divided by 1000, so a Gain of 90500 gives 90.5; ToSourceInfo
				// multiplies back.
				this.Duration4 = (double)source.Gain / 1000d;
				this.Resolution2 = source.ArtworkSize2;
				this.StoreMedium3 = StoreMedium.Memory;
				this.AddedTime3 = source.DateAdded;
				this.Source = source;
				this.Category3 = MediaLibrarySync.ToMediaCategoryType(source.Format);
			}

			/// <summary>
			/// Builds a fresh entry carrying only id, path, size, duration, artwork size and date
			/// added; title, category and the property table are not copied. The cast truncates, so
			/// a duration of 90.5004 gives a Gain of 90500.
			/// </summary>
			public MediaMetaInfo ToSourceInfo(DataItemState itemState)
			{
				MediaMetaInfo record = new MediaMetaInfo();
				record.PersistentId = ItemId;
				record.FilePath = Path3;
				record.FileSize2 = Size3;
				record.Gain = (long)(Duration4 * 1000d);
				record.ArtworkSize2 = Resolution2;
				record.DateAdded = AddedTime3;
				return record;
			}
		}

		/// <summary>
		/// Applies the item's pending state (added, deleted or modified) to the media source, then
		/// on completion resets the item's flags and reports to the item-level callback.
		/// </summary>
		public class SaveTask : SingleSyncTask
		{
			private MediaItem video;
			private IStreamSource source;
			private SyncItemCompletedHandler callback;
			private SyncItemAction action;

			/// <summary>
			/// Thumbnail-write form used by Put: the callback goes to the base task, and
			/// CompletedHandler stays null until CreateSaveTask sets it.
			/// </summary>
			public SaveTask(MediaItem video, IStreamSource source, SyncCompletedHandler callback, object userState)
				: base(video, userState, callback)
			{
				if (video == null || source == null)
				{
					throw new ArgumentNullException();
				}

				this.video = video;
				this.source = source;
			}

			/// <summary>
			/// Plain save form used by CreateSaveTask; it has no stream source and keeps the
			/// item-level callback for OnCompleting.
			/// </summary>
			public SaveTask(MediaItem video, SyncItemCompletedHandler callback, object userState)
				: base(userState)
			{
				if (video == null)
				{
					throw new ArgumentNullException("video");
				}

				this.video = video;
				this.callback = callback;
			}

			protected override void OnExecute()
			{
				// A failed remove or update below sets ErrorMessage and Outcome to Failure.
				SyncResult = SyncResult.Success;
				IMediaSource media = video.Platform.Media;
				media.Start();
				switch (video.ItemState)
				{
				case DataItemState.Added:
					media.ImportTrack(video.ItemId, video.Title, video.FileName, source, MediaLibrarySync.ToInternalCategory(video.Category), this);
					break;
				case DataItemState.Deleted:
					// With id 0 no remove is attempted, but the action is still recorded as
					// Delete.
					if (video.ItemId != 0)
					{
						if (!media.RemoveTrack(video.ItemId, this))
						{
							ErrorMessage = Local.Strings.ERR_UNABLE_TO_WRITE_THUMBNAIL;
							Outcome = SyncResult.Failure;
						}
					}
					action = SyncItemAction.Delete;
					break;
				case DataItemState.Modified:
					// With a nonzero id the update is issued and the method returns at once,
					// before media.Stop() and without setting action; with id 0 only action Modify
					// is recorded.
					if (video.ItemId != 0)
					{
						if (!media.UpdateTrack(video.Record.ToSourceInfo(video.ItemState), this))
						{
							ErrorMessage = Local.Strings.ERR_UNABLE_TO_WRITE_THUMBNAIL;
							Outcome = SyncResult.Failure;
						}
						return;
					}
					action = SyncItemAction.Modify;
					break;
				default:
					// Other states have nothing to write, so the task completes immediately.
					NotifyComplete();
					break;
				}

				media.Stop();
			}

			private IMediaSource GetMediaSource()
			{
				IMediaSource media = video.Owner.SyncSession.Media;
				return media;
			}

			protected override void OnCompleting(EventArgs e)
			{
				// Both flags are cleared whatever the result, so a later Put can start a new
				// thumbnail write even after a failure.
				video.attributes &= ~(MediaAttributes.Modified | MediaAttributes.ThumbnailChanged);
				if (SyncResult == SyncResult.Success)
				{
					// For an import, the item id is mapped to the library track id, and the entry
					// found for it replaces the record.
					if (video.ItemState == DataItemState.Added)
					{
						IMediaSource media = GetMediaSource();
						long trackId;
						media.TryMapTrackId(video.ItemId, MediaLibrarySync.ToInternalCategory(video.Category), out trackId);
						MediaMetaInfo info = media.FindTrackEntry(trackId);
						if (info != null)
						{
							video.ReplaceRecord(info);
						}
					}
					video.AcceptChanges();
				}

				if (callback != null)
				{
					// The callback receives the outcome, the error message and the Delete or
					// Modify action recorded in OnExecute.
					callback(this, new SyncItemCompletedEventArgs(AsyncState, this, Outcome, 0, ErrorMessage, action));
				}

				base.OnCompleting(e);
			}

			public SyncItemCompletedHandler CompletedHandler
			{
				get { return callback; }
				set { callback = value; }
			}
		}

		/// <summary>
		/// Reads the item's artwork from the media source into the destination storage given to
		/// GetThumbnail.
		/// </summary>
		private class ThumbnailTask : SingleSyncTask
		{
			private MediaItem video;
			private IStreamStorage storage;

			public ThumbnailTask(MediaItem video, IStreamStorage dstStorage, SyncCompletedHandler callback, object userState)
				: base(video, userState, callback)
			{
				if (video == null || dstStorage == null)
				{
					throw new ArgumentNullException();
				}

				this.video = video;
				this.storage = dstStorage;
			}

			protected override void OnExecute()
			{
				video.Platform.Media.SendArtwork(video.ItemId, storage, Int32.MaxValue, Int32.MaxValue, this);
			}
		}
	}
}
