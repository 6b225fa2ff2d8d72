/*
 * Represents one photo or video file as a media item backed by a MediaRecord, whose fields nearly
 * every property reads or writes. An item is built in one of three ways: from a file name, with a
 * fresh id from the folder's manager and a new Guid; from an existing MediaRecord, with a missing
 * size filled in from disk; or from a PhotoManager.PhotoRecord copied in by ApplyInfo. Content is
 * read straight from the file at Path, and sync completion handlers clear flags in the item's
 * attributes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using ZALRELIN.Common;
using ZALRELIN.Device;


namespace DeviceSync
{
	class MediaFileItem : DataItem<MediaFileItem.MediaRecord>, IPhoto, IVideo, IVisualMedia, IMedia, IFileMedia, IBaseMedia, IDataItem, IMobileItemSync, IObjectIdKeyDataItem, IPlayableMedia, IBaseMetaInfo
	{
		/// <summary>
		/// Plain data holder for one item. A Size below zero is treated as unknown by CompleteInfo,
		/// and Longitude and Latitude start at positive infinity.
		/// </summary>
		public class MediaRecord : DataRecord
		{
			public int LocalId;
			public Guid RecordGuid;
			public string Title;
			public string FileName;
			public string Extension;
			public string Path;
			public long Size;
			public DateTime AddedTime;
			public DateTime ModifiedTime;
			public double Longitude = double.PositiveInfinity;
			public double Latitude = double.PositiveInfinity;
			public double Duration;
			public System.Drawing.Size Resolution;
			public PhotoOrientation Orientation;
			public StoreMedium Medium = StoreMedium.Local;
			public MediaType MediaKind = MediaType.Video;
			public string MimeType = string.Empty;
			/// <summary>
			/// Starts at -1 and is exposed unchanged as ItemIndex.
			/// </summary>
			public int ListIndex = -1;

			/// <summary>
			/// Splits the name into title, file name and extension; for "IMG 1.jpg" these are "IMG
			/// 1", "IMG 1.jpg" and "jpg". The passed modified time is stored in ModifiedTime.
			/// </summary>
			public void Initialize(int id, Guid recordGuid, string fullName, MediaType mediaType, DateTime addedTime, DateTime modifiedTime)
			{
				// The name is passed through ReplaceFileNameInvalidChars with '_' before it is
				// split. If the result is null or empty, Title, FileName, Extension and Path keep
				// their earlier values.
				fullName = PathUtils.ReplaceFileNameInvalidChars(fullName, '_');
				if (!string.IsNullOrEmpty(fullName))
				{
					Title = System.IO.Path.GetFileNameWithoutExtension(fullName);
					FileName = System.IO.Path.GetFileName(fullName);
					Extension = System.IO.Path.GetExtension(fullName).TrimStart('.');
					Path = string.Empty;
				}
				LocalId = id;
				RecordGuid = recordGuid;
				MediaKind = mediaType;
				AddedTime = addedTime;
				ModifiedTime = modifiedTime;
				// The coordinates are reset on every call, so a reused record loses any earlier
				// location.
				Longitude = double.PositiveInfinity;
				Latitude = double.PositiveInfinity;
			}
		}

		readonly MediaFolder m_Album;
		MediaAttributes m_Attributes;

		/// <summary>
		/// The item starts with NoExtendedInfo set until ClearSyncedAttribute removes it. The id
		/// comes from the folder's manager, so album and its Manager must not be null here.
		/// </summary>
		public MediaFileItem(MediaFolder album, string fileName, MediaType mediaType, DateTime addedTime, DateTime modifiedTime)
		{
			this.m_Album = album;
			this.m_Attributes = MediaAttributes.NoExtendedInfo;

			int id = m_Album.Manager.NextItemId();
			Guid uuid = Guid.NewGuid();
			Record.Initialize(id, uuid, fileName, mediaType, addedTime, modifiedTime);
		}

		/// <summary>
		/// Adopts an existing record; CompleteInfo then reads the size from disk if the record's
		/// size is negative.
		/// </summary>
		public MediaFileItem(MediaFolder album, MediaRecord record)
			: base(record)
		{
			this.m_Album = album;
			this.CompleteInfo();
		}

		public MediaFileItem(PhotoManager.PhotoRecord record, MediaFolder album)
		{
			ApplyInfo(record);
			this.m_Album = album;
		}

		/// <summary>
		/// Copies a PhotoManager record and marks the item as stored in Memory. An empty source
		/// path leaves Record.Path as it was. Extension must be set before MimeType, because the
		/// MIME type is looked up from it; a path ending in "a.jpg" gives Extension "jpg".
		/// </summary>
		internal void ApplyInfo(PhotoManager.PhotoRecord record)
		{
			Record.LocalId = record.Id;
			Record.AddedTime = record.CreationTime;
			Record.Extension = System.IO.Path.GetExtension(record.Path).TrimStart('.');
			Record.Title = record.Name;
			Record.FileName = System.IO.Path.GetFileName(record.Path);
			Record.Medium = StoreMedium.Memory;
			switch (record.MediaType)
			{
				case MediaType.Photo:
					Record.MediaKind = MediaType.Photo;
					break;
				case MediaType.Video:
					Record.MediaKind = MediaType.Video;
					break;
			}
			if (!string.IsNullOrEmpty(record.Path))
			{
				Record.Path = record.Path;
			}
			Record.MediaKind = record.MediaType;
			Record.Size = record.Length;
			Record.MimeType = MimeTypes.MimeTypeByExtension(Record.Extension);
		}

		/// <summary>
		/// Replaces the whole record, then fills in a negative size from disk, just as the
		/// record-based constructor does.
		/// </summary>
		internal void ApplyRecord(MediaRecord record)
		{
			Record = record;
			CompleteInfo();
		}

		void CompleteInfo()
		{
			// A negative size is read as unknown and replaced by the length of the file at
			// Record.Path.
			if (Record.Size < 0L)
			{
				FileInfo fiFile = new FileInfo(Record.Path);
				if (fiFile != null)
				{
					Record.Size = fiFile.Length;
				}
			}
		}

		#region IMobileItemSync
		public IAsyncTask Save(SyncItemCompletedHandler callback, object userState)
		{
			return null;
		}

		bool OnSyncItemPutCompleted(AsyncTask task, object userState)
		{
			return true;
		}

		/// <summary>
		/// A single put completing clears both Dirty and NoExtendedInfo.
		/// </summary>
		void OnSyncItemPutCompleted(object sender, SyncCompletedEventArgs e)
		{
			ClearSyncedAttribute();
		}

		void OnSyncItemPutManyCompleted(object sender, SyncCompletedEventArgs e)
		{
			// Only NewAdded is cleared here; Dirty and NoExtendedInfo stay set.
			m_Attributes &= ~MediaAttributes.NewAdded;
		}
		#endregion

		#region IVisualMedia Members
		public IAsyncTask Put(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			return null;
		}

		public IAsyncTask GetThumbnail(IStreamStorage storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
		{
			return null;
		}
		public IAsyncTask SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			throw new NotSupportedException();
		}
		#endregion

		#region IMedia Members
		/// <summary>
		/// Copies the file at Path into storage. The task is started before it is returned, so the
		/// caller must not start it again.
		/// </summary>
		public IAsyncTask Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
		{
			AsyncTask task = IStreamSourceHelper.CopyToAsync(new FileSource(Path), storage, completed, userState);
			task.Start();
			return task;
		}

		public Stream Open(FileStreamAccess access, FileOptions options)
		{
			// Always opens the existing file read-only, whatever access and options are passed.
			// The caller owns the returned stream and must dispose it.
			return System.IO.File.Open(Path, FileMode.Open, FileAccess.Read);
		}
		#endregion

		internal void ClearSyncedAttribute()
		{
			m_Attributes &= ~(MediaAttributes.Dirty | MediaAttributes.NoExtendedInfo);
		}

		public MediaFolder Folder
		{
			get { return m_Album; }
		}

		/// <summary>
		/// Null when the item has no folder. FolderGuid and Category, by contrast, read the folder
		/// without a check.
		/// </summary>
		public PhotoManager Storage
		{
			get
			{
				if (m_Album != null)
					return m_Album.Manager;
				return null;
			}
		}

		/// <summary>
		/// The object key is the record's Guid, the same value that ItemGuid and ObjectGuid return.
		/// </summary>
		object ZALRELIN.Device.IObjectIdKeyDataItem.Id
		{
			get { return ObjectGuid; }
		}

		public int LocalId
		{
			get { return Record.LocalId; }
		}

		public Guid ItemGuid
		{
			get { return Record.RecordGuid; }
		}

		public Guid ObjectGuid
		{
			get { return Record.RecordGuid; }
		}

		#region IPhoto members
		public string Title
		{
			get { return Record.Title; }
			set { Record.Title = value; }
		}
		public string FileName
		{
			get { return Record.FileName; }
		}
		public string Extension
		{
			get { return Record.Extension; }
		}
		public string Path
		{
			get { return Record.Path; }
			set { Record.Path = value; }
		}

		public long Size
		{
			get { return Record.Size; }
			set { Record.Size = value; }
		}

		public DateTime AddedTime
		{
			get { return Record.AddedTime; }
			set { Record.AddedTime = value; }
		}

		/// <summary>
		/// The file's creation time, held as its added time.
		/// </summary>
		public DateTime CreateTime
		{
			get { return Record.AddedTime; }
			set { Record.AddedTime = value; }
		}

		public DateTime ModifiedTime
		{
			get { return Record.ModifiedTime; }
			set { Record.ModifiedTime = value; }
		}

		public double Latitude
		{
			get { return Record.Latitude; }
			set { Record.Latitude = value; }
		}

		public double Longitude
		{
			get { return Record.Longitude; }
			set { Record.Longitude = value; }
		}

		public int ItemIndex
		{
			get { return Record.ListIndex; }
		}

		public PhotoOrientation Orientation
		{
			get { return Record.Orientation; }
		}

		public Guid FolderGuid
		{
			get
			{
				return Folder.ItemGuid;
			}
		}

		public StoreMedium StoreMedium
		{
			get
			{
				return Record.Medium;
			}
		}
		public MediaType MediaType
		{
			get
			{
				return Record.MediaKind;
			}
			set
			{
				Record.MediaKind = value;
			}
		}
		public string MimeType
		{
			get
			{
				return Record.MimeType;
			}
		}

		/// <summary>
		/// Gets the media attributes.
		/// </summary>
		/// <value>The media attributes.</value>
		public MediaAttributes Attributes
		{
			get
			{
				return m_Attributes;
			}
		}

		/// <summary>
		/// The type of Photo and video category.
		/// </summary>
		public MediaCategoryType Category
		{
			// A photo in a Camera folder is CameraPhoto and any other photo is Photo. Every
			// non-photo kind, video or otherwise, is CameraVideo.
			get
			{
				if (MediaType == MediaType.Photo)
				{
					if (m_Album.Category == MediaFolderCategory.Camera)
						return MediaCategoryType.CameraPhoto;
					return MediaCategoryType.Photo;
				}
				return MediaCategoryType.CameraVideo;
			}
		}

		public System.Drawing.Size Resolution
		{
			get { return Record.Resolution; }
			set { Record.Resolution = value; }
		}
		#endregion

		#region IVideo members
		public double Duration
		{
			get { return Record.Duration; }
		}
		#endregion

		#region IAudio members
		/// <summary>
		/// Audio fields are not kept: the getters return empty text or zero, and the setters
		/// discard the value.
		/// </summary>
		public string Artist
		{
			get 
			{ 
				return string.Empty;
			}
			set { }
		}
		public string Album
		{
			get 
			{ 
				return string.Empty;
			}
			set { }
		}
		public string Genre
		{
			get 
			{ 
				return string.Empty; 
			}
			set { }
		}
		public int Year
		{
			get { return 0; }
			set { }
		}
		#endregion
	}
}
