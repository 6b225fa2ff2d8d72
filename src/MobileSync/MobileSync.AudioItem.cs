/*
 * Wraps a Music record as a playable file item and exposes it through IAudio and the media
 * interfaces that come with it. Each explicit interface member forwards to the same-named member
 * of PlayableMediaItem, so reads, writes, transfers, thumbnails and saves all run through the base
 * class. The MusicManager supplies two things: the host's storage descriptions, used once in each
 * constructor to pick the storage medium, and the host's file manager, which serves as Storage.
 */
namespace MobileSync {
	using System;
	using System.IO;
	using ZALRELIN.Device;

	/// <summary>
	/// 音乐文件
	/// </summary>
	internal class AudioItem : PlayableMediaItem<Music>, IAudio
	{
		private MusicManager manager;

		/// <summary>
		/// Builds an item for an existing record; Record is assigned first because the medium
		/// lookup that follows reads Path.
		/// </summary>
		public AudioItem(MusicManager manager, Music record)
		{
			this.manager = manager;
			this.Record = record;
			StoreMedium2 = PathHelper.GetStoreMedium(manager.Host.StorageInfos, Path);
		}

		/// <summary>
		/// Builds a new item from a path, with the long id boxed into the object-typed Id and the
		/// media type fixed to Music.
		/// </summary>
		public AudioItem(MusicManager manager, long id, string path, MediaCategoryType category)
			: base(path, category)
		{
			this.manager = manager;

			Id = (object)id;
			MediaType = MediaType.Music;
			StoreMedium2 = PathHelper.GetStoreMedium(manager.Host.StorageInfos, Path);
		}

		/// <summary>
		/// 设备源
		/// </summary>
		public override ArchiveFileManager Storage
		{
			get
			{
				// Read from the manager's host on every access instead of being kept in a field.
				return manager.Host.FileManagerInternal;
			}
		}

		/// <summary>
		/// 时长
		/// </summary>
		double IPlayableMedia.Duration
		{
			get { return Duration; }
		}

		MediaCategoryType IMedia.Category
		{
			get { return Category; }
		}

		#region IFileMedia 成员

		string IFileMedia.FileName
		{
			get { return FileName; }
		}

		string IFileMedia.Path
		{
			get { return Path; }
		}

		string IFileMedia.Extension
		{
			get { return Extension; }
		}

		string IFileMedia.MimeType
		{
			get { return MimeType; }
		}

		StoreMedium IFileMedia.StoreMedium
		{
			// The interface's StoreMedium maps to StoreMedium2, the value worked out in the
			// constructors.
			get { return StoreMedium2; }
		}

		MediaAttributes IFileMedia.Attributes
		{
			get { return Attributes; }
		}

		Stream IFileMedia.Open(FileStreamAccess access, FileOptions options)
		{
			return OpenStream(access, options);
		}

		IAsyncTask IFileMedia.Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
		{
			return GetFileAsync(storage, completed, userState);
		}

		IAsyncTask IFileMedia.Put(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			return PutFileAsync(source, completed, userState);
		}

		IAsyncTask IFileMedia.GetThumbnail(IStreamStorage storage, System.Drawing.Size size, SyncCompletedHandler completed, object userState)
		{
			return SaveThumbnailAsync(storage, size, completed, userState);
		}

		IAsyncTask IFileMedia.SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			return ImportThumbnailAsync(source, completed, userState);
		}

		#endregion

		string IBaseMedia.Title
		{
			get
			{
				return Title;
			}
			set
			{
				Title = value;
			}
		}

		MediaType IBaseMedia.MediaType
		{
			get { return MediaType; }
		}

		long IBaseMedia.Size
		{
			get { return Size; }
		}

		DateTime IBaseMedia.AddedTime
		{
			get { return AddedTime; }
		}

		DateTime IBaseMedia.ModifiedTime
		{
			get { return ModifiedTime; }
		}

		IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
		{
			// Saving through IMobileItemSync starts the base BeginSync, passes the handler and
			// userState on unchanged, and returns its task.
			return BeginSync(completed, userState);
		}

		string IBaseMetaInfo.Artist
		{
			get
			{
				return Artist;
			}
			set
			{
				Artist = value;
			}
		}

		string IBaseMetaInfo.Album
		{
			get
			{
				return Album;
			}
			set
			{
				Album = value;
			}
		}

		string IBaseMetaInfo.Genre
		{
			get
			{
				return Genre;
			}
			set
			{
				Genre = value;
			}
		}

		int IBaseMetaInfo.Year
		{
			get
			{
				return Year;
			}
			set
			{
				Year = value;
			}
		}

		object IObjectIdKeyDataItem.Id
		{
			get
			{
				// For new items this is the boxed long set in the path constructor; the record
				// constructor does not set Id itself.
				return Id;
			}
		}
	}
}
