/*
 * Represents one photo or video as a MediaRecord of name parts, times, location, size, type and
 * resolution, and exposes those fields as properties for the media interfaces it implements. A new
 * item is built from a path: it takes the next id from its folder's manager and a fresh Guid, then
 * calls Initialize on the record. An existing record can be wrapped, or swapped in through
 * SetRecord; both routes then fill a negative size from the file on disk. The _attributes flags
 * start with RestrictPutAsInFile on new items, and sync completion handlers clear bits from them.
 */
using System;
using System.IO;
using System.Drawing;

using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Conversion;

namespace App.Contacts
{
	class MediaItem : DataItem<MediaItem.MediaRecord>, IPhoto, IVideo, IVisualMedia, IMedia, IFileMedia, IBaseMedia, IDataItem, IMobileItemSync, IObjectIdKeyDataItem, IPlayableMedia, IBaseMetaInfo
	{
		public class MediaRecord : DataRecord
		{
			public int Number;
			public Guid ItemGuid;
			public string Title;
			public string FileName;
			public string Extension;
			public string Path;
			/// <summary>
			/// A negative value makes UpdateFileSize read the length from the file; the default of
			/// 0 does not, so only a record that carries a negative size gets it filled.
			/// </summary>
			public long Size;
			public DateTime AddedTime;
			public DateTime ModifiedTime;
			/// <summary>
			/// Both coordinates start at positive infinity, the same value Initialize writes, so a
			/// record that never passes through Initialize also has no location.
			/// </summary>
			public double Longitude = double.PositiveInfinity;
			public double Latitude = double.PositiveInfinity;
			public double Duration;
			public Size Resolution;
			public PhotoOrientation Orientation;
			public StoreMedium StorageLocation = StoreMedium.Memory;
			public MediaType MediaKind = MediaType.Video;
			public string MimeType = string.Empty;
			/// <summary>
			/// Read back through SortIndex; it starts at -1.
			/// </summary>
			public int SortKey = -1;
			/// <summary>
			/// Sets the name parts from the path and resets the location to "unknown". The
			/// modifiedTime argument is stored in ModifiedTime.
			/// </summary>
			public void Initialize(int itemId, Guid itemGuid, string path, MediaType mediaType, DateTime addedTime, DateTime modifiedTime)
			{
				// Invalid characters become '_' before the name parts are split out.
				path = PathUtils.ReplaceFileNameInvalidChars(path, '_');

				// With a null or empty path, Title, FileName, Extension and Path keep their
				// earlier values, but the id, Guid, type, times and location below are still set.
				if(!string.IsNullOrEmpty(path))
				{
					// For "photo.jpg" this gives Title "photo", FileName "photo.jpg" and Extension
					// "jpg", because GetExtension returns ".jpg" and TrimStart drops the dot; a
					// name with no extension gives an empty Extension.
					Title = System.IO.Path.GetFileNameWithoutExtension(path);
					FileName = System.IO.Path.GetFileName(path);
					Extension = System.IO.Path.GetExtension(path).TrimStart('.');
					// Path is set to empty here rather than to the path argument.
					this.Path = string.Empty;
				}

				this.Number = itemId;
				this.ItemGuid = itemGuid;
				this.MediaKind = mediaType;
				this.AddedTime = addedTime;
				this.ModifiedTime = modifiedTime;
				this.Latitude = double.PositiveInfinity;
				this.Longitude = double.PositiveInfinity;
			}
		}

		private MediaFolder _folder;
		private MediaAttributes _attributes;

		public MediaItem(MediaFolder folder, string path, MediaType mediaType, DateTime addedTime, DateTime modifiedTime)
		{
			_folder = folder;
			// New items start with the file restriction set; ClearSyncFlag removes it. The
			// record-wrapping constructor leaves _attributes at the enum's default.
			_attributes = MediaAttributes.RestrictPutAsInFile;

			// folder must be non-null here, since its Manager is read at once; each new item uses
			// up one id.
			int itemId = _folder.Manager.NextItemId();
			Guid itemGuid = Guid.NewGuid();

			Record.Initialize(itemId, itemGuid, path, mediaType, addedTime, modifiedTime);
		}

		public MediaItem(MediaFolder folder, MediaRecord record) : base(record)
		{
			_folder = folder;

			// Runs after base(record) so a loaded record with a negative size gets its length from
			// disk.
			UpdateFileSize();
		}

		internal void SetRecord(MediaRecord record)
		{
			Record = record;

			// Repeated here because the new record may also carry a negative size.
			UpdateFileSize();
		}

		/// <summary>
		/// Reads the file length only when the size is negative. If the file at Path does not
		/// exist, the negative size is kept.
		/// </summary>
		private void UpdateFileSize()
		{
			if(Record.Size < 0)
			{
				FileInfo fileInfo = new FileInfo(Record.Path);

				if (fileInfo.Exists)
				{
					Record.Size = fileInfo.Length;
				}
			}
		}

		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			return null;
		}

		private bool DataSyncStarted(AsyncTask task, object state)
		{
			return true;
		}

		private void DataSyncCompleted(object sender, SyncCompletedEventArgs e)
		{
			// Clears the file and thumbnail restrictions, but not the in-DB one.
			ClearSyncFlag();
		}

		private void InDBSyncCompleted(object sender, SyncCompletedEventArgs e)
		{
			// Removes only the in-DB bit and leaves the other restrictions as they are.
			_attributes &= ~MediaAttributes.RestrictPutAsInDB;
		}

		public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		public IAsyncTask GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}

		public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
		{
			// File access goes through the device's file manager, reached via the folder's
			// manager, using the record's Path.
			return Storage.Device.FileManager.GetFile(Path, storage, completed, userState);
		}

		public Stream Open(FileStreamAccess access, FileOptions options)
		{
			return Storage.Device.FileManager.Open(Path, access, options);
		}

		internal void ClearSyncFlag()
		{
			_attributes &= ~(MediaAttributes.RestrictPutAsInFile | MediaAttributes.RestrictPutAsThumbnail);
		}

		public MediaFolder Folder { get { return _folder; } }
		public PhotoManager Storage { get { return _folder != null ? _folder.Manager : null; } }

		/// <summary>
		/// Returns the same Guid as PersistentId and ObjectId.
		/// </summary>
		object IObjectIdKeyDataItem.Id { get { return ObjectId; } }
		public int RecordNumber { get { return Record.Number; } }
		public Guid PersistentId { get { return Record.ItemGuid; } }
		public Guid ObjectId { get { return Record.ItemGuid; } }
		public string Title { get { return Record.Title; } set { Record.Title = value; } }
		public string FileName { get { return Record.FileName; } }
		public string Extension { get { return Record.Extension; } }
		public string Path { get { return Record.Path; } set { Record.Path = value; } }
		public long Size { get { return Record.Size; } set { Record.Size = value; } }
		public DateTime AddedTime { get { return Record.AddedTime; } set { Record.AddedTime = value; } }
		/// <summary>
		/// Alias of AddedTime; setting either property changes both.
		/// </summary>
		public DateTime CreateTime { get { return Record.AddedTime; } set { Record.AddedTime = value; } }
		public DateTime ModifiedTime { get { return Record.ModifiedTime; } set { Record.ModifiedTime = value; } }
		public double Latitude { get { return Record.Latitude; } set { Record.Latitude = value; } }
		public double Longitude { get { return Record.Longitude; } set { Record.Longitude = value; } }
		public int SortIndex { get { return Record.SortKey; } }
		public PhotoOrientation Orientation { get { return Record.Orientation; } }
		public Guid FolderId { get { return Folder.PersistentId; } }
		public StoreMedium StoreMedium { get { return Record.StorageLocation; } }
		public MediaType MediaType { get { return Record.MediaKind; } set { Record.MediaKind = value; } }
		public string MimeType { get { return Record.MimeType; } }
		public MediaAttributes Attributes { get { return _attributes; } }
		/// <summary>
		/// An image in a folder of category Screenshot gives Screenshot, any other image gives
		/// Photo, and every non-image MediaType, not only video, gives Movie. For images _folder
		/// must be non-null.
		/// </summary>
		public MediaCategoryType Category
		{
			get
			{
				if (MediaType == MediaType.Image)
				{
					if (_folder.Category == MediaFolderCategory.Screenshot)
					{
						return MediaCategoryType.Screenshot;
					}
					
					return MediaCategoryType.Photo;
				}

				return MediaCategoryType.Movie;
			}
		}
		public Size Resolution { get { return Record.Resolution; } set { Record.Resolution = value; } }
		public double Duration { get { return Record.Duration; } }

		/// <summary>
		/// These metadata properties always return empty or zero and ignore assignment.
		/// </summary>
		public string Artist { get { return string.Empty; } set { } }
		public string Album { get { return string.Empty; } set { } }
		public string Genre { get { return string.Empty; } set { } }
		public int Year { get { return 0; } set { } }
	}
}
