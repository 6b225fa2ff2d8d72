/*
 * Wraps media records in data items whose properties read and write fields of the underlying
 * record, in layers: file media, categorized media, playable media, and two kinds of folder.
 * Assign copies metadata from a source object one layer at a time, since each override calls its
 * base first. File transfers go through the abstract Storage and use the item's Path. Thumbnail
 * work and folder syncs run as AsyncTasks that are started before they are returned. The two
 * collections look up items by scanning every item, one by id and the other by path.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using ZALRELIN.Device;
using DORLAVIO;

namespace MobileSync
{
	#region DataItems
	#region BaseMedia
	internal abstract class FileMediaItem<TRecord>
		: SyncableDataItem<TRecord>, ZALRELIN.Device.IMobileAssignable
		where TRecord : MediaFile, new()
	{
		#region Properties

		public abstract ArchiveFileManager Storage
		{
			get;
		}
		#endregion

		#region Methods

		public FileMediaItem()
		{
			// Every file item starts with no attributes and a Local store medium; the path
			// constructor chains here before it fills in anything else.
			base.Record.Attributes = MediaAttributes.None;
			this.StoreMedium2 = StoreMedium.Local;
		}

		public FileMediaItem(string path)
			: this()
		{
			// A null or empty path leaves title, name, extension and path unset, but the times
			// below are still stamped. Example: "music/a.mp3" gives Title "a", FileName "a.mp3",
			// Extension "mp3", and Path "music/a.mp3" as given.
			if (!string.IsNullOrEmpty(path))
			{
				this.Title = System.IO.Path.GetFileNameWithoutExtension(path);
				base.Record.FileName = System.IO.Path.GetFileName(path);
				base.Record.Extension = System.IO.Path.GetExtension(path).TrimStart('.');
				base.Record.Path = path;
			}
			this.AddedTime = DateTime.Now;
			// Reads the stored AddedTime instead of calling DateTime.Now again, so both record
			// times hold the same value, already converted by the AddedTime setter.
			base.Record.ModifiedTime = base.Record.AddedTime;
		}

		public virtual void Assign(object source)
		{
			// A source that is not IFileMedia is ignored. Title, FileName and Path are never
			// copied. A DateTime.MinValue time on the source is treated as unset and keeps the
			// item's current time.
			IFileMedia fileMedia = source as IFileMedia;
			if (fileMedia != null)
			{
				base.Record.Size = fileMedia.Size;
				this.MediaType = fileMedia.MediaType;
				base.Record.Extension = fileMedia.Extension;
				if (fileMedia.AddedTime != DateTime.MinValue)
				{
					this.AddedTime = fileMedia.AddedTime;
				}
				if (fileMedia.ModifiedTime != DateTime.MinValue)
				{
					this.ModifiedTime = fileMedia.ModifiedTime;
				}
			}
		}

		public Stream OpenStream(FileStreamAccess access, FileOptions options)
		{
			return this.Storage.Open(this.Path, access, options);
		}

		public IAsyncTask GetFileAsync(IStreamStorage storage, SyncCompletedHandler callback, object userState)
		{
			return this.Storage.GetFile(this.Path, storage, callback, userState);
		}

		public IAsyncTask PutFileAsync(IStreamSource source, SyncCompletedHandler callback, object userState)
		{
			// The record size is taken from the source length before the storage call begins,
			// whatever the transfer's outcome.
			base.Record.Size = source.Length;
			return this.Storage.PutFile(this.Path, source, callback, userState);
		}

		public IAsyncTask SaveThumbnailAsync(IStreamStorage storage, Size size, SyncCompletedHandler callback, object userState)
		{
			// The work itself runs in SaveThumbnail. The callback and userState are handed to the
			// task, which is already running when the caller gets it.
			AsyncTask task = AsyncTask.NewTask<IStreamStorage, Size>(
				string.Empty, SaveThumbnail,
				storage, size,
				callback, userState);
			task.Start();
            return task;
		}
        private bool SaveThumbnail(AsyncTask task, IStreamStorage storage, Size size)
        {
            // With no thumbnail bytes, nothing is created in the storage and the task result is
            // false.
            byte[] thumbnail = base.Record.Thumbnail;
            bool hasThumbnail = thumbnail != null && thumbnail.Length > 0;
            if (hasThumbnail)
            {
                using (Stream c = storage.Create(FileOptions.SequentialScan))
                {
                    c.Write(thumbnail, 0, thumbnail.Length);
                }
            }
            return hasThumbnail;
        }

		public IAsyncTask ImportThumbnailAsync(IStreamSource source, SyncCompletedHandler callback, object userState)
		{
			AsyncTask task = AsyncTask.NewTask<IStreamSource>(
				string.Empty, ImportThumbnail,
				source, callback, userState);
			task.Start();
            return task;
		}
        private bool ImportThumbnail(AsyncTask task, IStreamSource source)
        {
            // The whole thumbnail must come back from one Read call. Example: a length of 2048
            // with 1024 bytes read gives false, but Record.Thumbnail has still been replaced by
            // the new 2048-byte array.
            int length = (int)source.Length;
            bool imported = length > 0;
            if (imported)
            {
                using (Stream c = source.OpenRead(FileOptions.SequentialScan))
                {
                    base.Record.Thumbnail = new byte[length];
                    int bytesRead = c.Read(base.Record.Thumbnail, 0, length);
                    imported = (bytesRead == length);
                }
            }
            return imported;
        }
		#endregion

		#region Properties

		public MediaType MediaType
		{
			get
			{
				return base.Record.MediaType;
			}
			set
			{
				base.Record.MediaType = value;
			}
		}
		public string Title
		{
			get
			{
				return base.Record.Title;
			}
			set
			{
				base.Record.Title = value;
			}
		}
		public string FileName
		{
			get
			{
				return base.Record.FileName;
			}
		}
		public string Path
		{
			get
			{
				return base.Record.Path;
			}
		}
		public string Extension
		{
			get
			{
				return base.Record.Extension;
			}
		}
		public string MimeType
		{
			get
			{
				return base.Record.MimeType;
			}
		}
		public StoreMedium StoreMedium2
		{
			get
			{
				return base.Record.StoreMedium;
			}
			set
			{
				base.Record.StoreMedium = value;
			}
		}
		public MediaAttributes Attributes
		{
			get
			{
				return base.Record.Attributes;
			}
		}
		public DateTime AddedTime
		{
			get
			{
				// Times are stored through PathHelper.ToUtc and read back through
				// PathHelper.ToLocal, so the record and callers each see their own form of the
				// value.
				return PathHelper.ToLocal(base.Record.AddedTime);
			}
			set
			{
				base.Record.AddedTime = PathHelper.ToUtc(value);
			}
		}
		public DateTime ModifiedTime
		{
			get
			{
				return PathHelper.ToLocal(base.Record.ModifiedTime);
			}
			set
			{
				base.Record.ModifiedTime = PathHelper.ToUtc(value);
			}
		}
		/// <summary>
		/// The archive keeps one creation time for a media item, its added time.
		/// </summary>
		public DateTime CreateTime
		{
			get
			{
				return this.AddedTime;
			}
			set
			{
				this.AddedTime = value;
			}
		}
		public long Size
		{
			get
			{
				return base.Record.Size;
			}
		}
		#endregion
	}
	/// <summary>
	/// Adds the category taken from an IMedia source to the file-level metadata.
	/// </summary>
	internal abstract class CategorizedMediaItem<TRecord> : FileMediaItem<TRecord>
		where TRecord : CategorizedMediaFile, new()
	{
		#region Methods

		public CategorizedMediaItem()
		{
		}

		public CategorizedMediaItem(string path)
			: base(path)
		{
		}

		public override void Assign(object source)
		{
			// Base metadata is copied first. A source that implements both interfaces gets both
			// sets of fields.
			base.Assign(source);
			IMedia media = source as IMedia;
			if (media != null)
			{
				base.Record.Category = media.Category;
			}
		}
		#endregion

		#region Properties

		public MediaCategoryType Category
		{
			get
			{
				return base.Record.Category;
			}
		}
		#endregion
	}
	/// <summary>
	/// Playable items take their category in the constructor, and Assign also copies duration,
	/// artist, album, genre and year from an IPlayableMedia source.
	/// </summary>
	internal abstract class PlayableMediaItem<TRecord> : CategorizedMediaItem<TRecord>
		where TRecord : AudioFile, new()
	{
		#region Methods

		public PlayableMediaItem()
		{
		}

		public PlayableMediaItem(string path, MediaCategoryType category)
			: base(path)
		{
			base.Record.Category = category;
		}

		public override void Assign(object source)
		{
			base.Assign(source);
			IPlayableMedia media = source as IPlayableMedia;
			if (media != null)
			{
				base.Record.Duration = media.Duration;
				base.Record.Artist = media.Artist;
				base.Record.Album = media.Album;
				base.Record.Genre = media.Genre;
				base.Record.Year = media.Year;
			}
		}
		#endregion

		#region Properties

		public object Id
		{
			get
			{
				return base.Record.Id;
			}
			set
			{
				// The setter unboxes to long, so the value must be a boxed long: a boxed int
				// throws InvalidCastException, and null throws NullReferenceException.
				base.Record.Id = (long)value;
			}
		}
		public double Duration
		{
			get
			{
				return base.Record.Duration;
			}
			set
			{
				base.Record.Duration = value;
			}
		}
		public string Artist
		{
			get
			{
				return base.Record.Artist;
			}
			set
			{
				base.Record.Artist = value;
			}
		}
		public string Album
		{
			get
			{
				return base.Record.Album;
			}
			set
			{
				base.Record.Album = value;
			}
		}
		public string Genre
		{
			get
			{
				return base.Record.Genre;
			}
			set
			{
				base.Record.Genre = value;
			}
		}
		public int Year
		{
			get
			{
				return base.Record.Year;
			}
			set
			{
				base.Record.Year = value;
			}
		}
		#endregion
	}
	#endregion

	#region Folder
	/// <summary>
	/// Folder items carry the Folder attribute and start with category None. SyncAsync runs RunWork
	/// on a task and accepts changes only when the task succeeds.
	/// </summary>
	internal abstract class MediaFolder<TRecord> : DataItem<TRecord>
		where TRecord : MediaFolder2, new()
	{
		#region Properties

		protected abstract ArchiveFileManager Storage
		{
			get;
		}
		#endregion

		#region Methods

		public MediaFolder()
		{
			base.Record.Attributes = MediaAttributes.Folder;
			base.Record.Category = MediaFolderCategory.None;
		}

		public MediaFolder(string title, MediaFolderCategory category)
			: this()
		{
			base.Record.Title = title;
			base.Record.Category = category;
		}

		public IAsyncTask SyncAsync(SyncItemCompletedHandler callback, object userState)
		{
			// The inner handler calls AcceptChanges only when the result is Success, so a failed
			// sync leaves pending changes in place. The item itself is passed along with the
			// callback.
			SyncItemAsyncTask task = new SyncItemAsyncTask(
				new AsyncTaskWorkCallback(RunWork), null,
				delegate(object sender, SyncCompletedEventArgs e)
				{
					if (e.Result == SyncResult.Success)
					{
						base.AcceptChanges();
					}
				},
				userState, callback, this);
			task.Start();
			return task;
		}

		protected virtual bool RunWork(AsyncTask task, object userState)
		{
			// Reports failure unless a subclass overrides it, so the base SyncAsync never accepts
			// changes.
			return false;
		}
		#endregion

		#region Properties

		public string Title
		{
			get
			{
				return base.Record.Title;
			}
			set
			{
				base.Record.Title = value;
			}
		}
		public MediaFolderCategory Category
		{
			get
			{
				return base.Record.Category;
			}
		}
		public MediaAttributes Attributes
		{
			get
			{
				return base.Record.Attributes;
			}
		}
		#endregion
	}
	/// <summary>
	/// Directory items are identified by path; syncing creates that directory through
	/// Storage.CreateDirectory.
	/// </summary>
	internal abstract class MediaDirectory<TRecord> : DataItem<TRecord>
		where TRecord : PathMediaFolder, new()
	{
		#region Properties

		protected abstract ArchiveFileManager Storage
		{
			get;
		}
		#endregion

		#region Methods

		public MediaDirectory()
		{
			base.Record.Attributes = MediaAttributes.Folder;
		}

		public MediaDirectory(string path, MediaFolderCategory category)
			: this()
		{
			// Example: "/photos/trip" gives Title "trip" and Path "photos/trip". Every leading
			// slash is trimmed, so the stored path is relative.
			base.Record.Title = System.IO.Path.GetFileNameWithoutExtension(path);
			base.Record.Path = path.TrimStart('/');
			base.Record.Category = category;
		}

		public IAsyncTask SyncAsync(SyncItemCompletedHandler callback, object userState)
		{
			SyncItemAsyncTask task = new SyncItemAsyncTask(
				new AsyncTaskWorkCallback(CreateFolder), null,
				delegate(object sender, SyncCompletedEventArgs e)
				{
					if (e.Result == SyncResult.Success)
					{
						base.AcceptChanges();
					}
				},
				userState, callback, this);
			task.Start();
			return task;
		}

		protected virtual bool CreateFolder(AsyncTask task, object userState)
		{
			return this.Storage.CreateDirectory(this.Path);
		}
		#endregion

		#region Properties

		public string Path
		{
			get
			{
				return base.Record.Path;
			}
		}
		public string Title
		{
			get
			{
				return base.Record.Title;
			}
			set
			{
				base.Record.Title = value;
			}
		}
		public MediaFolderCategory Category
		{
			get
			{
				return base.Record.Category;
			}
		}
		public MediaAttributes Attributes
		{
			get
			{
				return base.Record.Attributes;
			}
		}
		#endregion
	}
	#endregion

	#region DataItemList
	/// <summary>
	/// Lookups walk the list in order and return the first match, or null.
	/// </summary>
	internal class MediaItemCollection<TDataItem, TItem>
		: DataItemList<TDataItem, TItem>
		where TDataItem : class, IDataItem, TItem
		where TItem : class, IObjectIdKeyDataItem
	{
		#region Methods

		public MediaItemCollection()
		{
		}

		public TItem FindById(object id)
		{
			using (IEnumerator<TItem> enumerator = ((IEnumerable<TItem>)this).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					TItem item = enumerator.Current;
					// object.Equals handles null ids but compares boxed types too: a boxed long 5
					// does not equal a boxed int 5.
					if (object.Equals(item.Id, id))
					{
						return item;
					}
				}
			}
			return default(TItem);
		}
		#endregion
	}
	internal class FileMediaCollection<TDataItem, TItem>
		: MediaItemCollection<TDataItem, TItem>
		where TDataItem : class, IDataItem, TItem
		where TItem : class, IObjectIdKeyDataItem, IFileMedia
	{
		#region Methods

		public FileMediaCollection()
		{
		}

		public TItem FindByPath(string path)
		{
			using (IEnumerator<TItem> enumerator = ((IEnumerable<TItem>)this).GetEnumerator())
			{
				TItem item;
				while (enumerator.MoveNext())
				{
					item = enumerator.Current;
					// The comparison uses the current culture and ignores case, so "Music/A.mp3"
					// matches "music/a.MP3".
					if (string.Equals(item.Path, path, StringComparison.CurrentCultureIgnoreCase))
					{
						return item;
					}
				}
			}
			return default(TItem);
		}
		#endregion
	}
	#endregion
	#endregion
}
