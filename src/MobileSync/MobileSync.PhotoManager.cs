/*
 * Keeps the device's photo albums and their photos in memory and persists them as one
 * FolderCollection object through the device's file manager. Loading rebuilds PhotoFolder and
 * PhotoMedia wrappers from the stored records and marks them unchanged. Syncing gathers the
 * records back from the wrappers and writes the whole collection. Two id counters run side by
 * side: PhotoFolderList numbers folders, and PhotoManager numbers photos across all folders.
 * PhotoList marks its folder modified whenever a photo is added, changed or deleted.
 */
namespace MobileSync {
	using System;
	using System.Collections.Generic;
	using ZALRELIN.Device;
using System.IO;

	/// <summary>
	///
	/// 照片管理。
	/// </summary>
	internal class PhotoManager : PreparableSyncBase, IPhotoManager
	{
		/// <summary>
		/// ExecuteLoad and ExecuteSync both use this one name, so the whole album tree is read and
		/// written as a single object.
		/// </summary>
		private const string ListFileName = "Photos.list";

		private BackupMobileDevice device;
		private PhotoFolderList folders;
		private FavoriteFolderList favoriteFolders;
		/// <summary>
		/// Photo id counter, reached by every PhotoList through Manager, so photo ids are unique
		/// across all folders rather than within one folder.
		/// </summary>
		internal long idCounter;

		public PhotoManager(BackupMobileDevice device)
		{
			this.device = device;
			this.folders = new PhotoFolderList(this);
			this.favoriteFolders = new FavoriteFolderList(this);
		}

		private static string[] supportFileExtensions = new string[] { "jpg", "jpeg", "png", "bmp", "gif" };
		/// <summary>
		/// Clears both lists first, then refills only the folder list; when LoadObject returns null
		/// the manager stays empty and the load still reports success.
		/// </summary>
		protected override bool ExecuteLoad(AsyncTask task, object userState)
		{
			folders.ListClear();
			favoriteFolders.ListClear();

			FolderCollection collection = device.FileManagerInternal.LoadObject<FolderCollection>(ListFileName);
			if (collection != null)
			{
				foreach (PhotoFolder2 folderRecord in collection.Folders)
				{
					PhotoFolder folder = new PhotoFolder(this, folderRecord);
					// ListAdd is used instead of Add and AcceptChanges follows, so loaded folders
					// start unchanged rather than pending.
					folders.ListAdd(folder);
					folder.AcceptChanges();
					// New folders and photos take ids after the highest loaded ones.
					if (folderRecord.Id > folders.idCounter) folders.idCounter = folderRecord.Id;
					foreach (Photo photoRecord in folderRecord.Items)
					{
						PhotoMedia photo = new PhotoMedia(folder, photoRecord);
						folder.Photos.ListAdd(photo);
						// Each photo is accepted on its own because the folder's AcceptChanges
						// above ran while its photo list was still empty.
						photo.AcceptChanges();
						// For example, photo ids 4, 9 and 2 leave idCounter at 9, so the next
						// PhotoList.Add hands out 10.
						if (photoRecord.Id > idCounter) idCounter = photoRecord.Id;
					}
				}
			}

			return true;
		}

		protected override bool ExecuteSync(AsyncTask task, object userState)
		{
			// A fresh collection is built on each sync from the current folder records, and each
			// folder's photo records are attached to its record before saving.
			FolderCollection collection = new FolderCollection();
			collection.Folders = folders.GetRecords<PhotoFolder2>();
			foreach (PhotoFolder folder in Folders)
			{
				PhotoFolder2 folderRecord = folder.Record;
				// Photo changes are accepted here, before SaveObject runs, while folder changes
				// are accepted only when the save returns true.
				folder.Photos.AcceptChanges();
				folderRecord.Items = folder.Photos.GetRecords<Photo>();
			}

			bool saved = device.FileManagerInternal.SaveObject(ListFileName, collection);
			if (saved)
			{
				folders.AcceptChanges();
			}

			return saved;
		}

		/// <summary>
		/// 媒体对象源
		/// </summary>
		public BackupMobileDevice Connection
		{
			get { return device; }
		}

		public IPhotoFolderList Folders
		{
			get
			{
				return folders;
			}
		}

		public int PhotoCount
		{
			get
			{
				// Recounted on every read by summing Items.Count over all folders; zero when no
				// folders are loaded.
				int count = 0;

				foreach (IPhotoFolder folder in folders)
				{
					count += folder.Items.Count;
				}

				return count;
			}
		}

		public IFavoriteFolders FavoriteFolders
		{
			get { return favoriteFolders; }
		}

		public String[] SupportFileExtensions
		{
			get { return supportFileExtensions; }
		}

		public IEncodeParams EncodeParams
		{
			get { return null; }
		}

		public MediaCapacitability Capacitabilities
		{
			get
			{
				return MediaCapacitability.Read | MediaCapacitability.Save | MediaCapacitability.SaveAs | MediaCapacitability.Copy
				   | MediaCapacitability.Paste | MediaCapacitability.Delete | MediaCapacitability.Match;
			}
		}


	}

	/// <summary>
	/// 照片相册管理。
	/// </summary>
	internal class PhotoFolderList : DataItemList<PhotoFolder, IPhotoFolder>, IPhotoFolderList
	{
		private PhotoManager manager;
		internal long idCounter;

		public PhotoFolderList(PhotoManager manager)
		{
			this.manager = manager;
		}

		public IPhotoFolder Add(string path, MediaFolderCategory category)
		{
			// Normalizes slashes and then takes the next folder id; it uses Add rather than
			// ListAdd and does not call AcceptChanges afterwards.
			path = PathHelper.NormalizeSlashes(path);

			PhotoFolder folder = new PhotoFolder(manager, ++idCounter, path, category);
			this.Add(folder);
			return folder;
		}

		public IPhotoFolder Find(string path)
		{
			// Returns the first folder whose path matches case-insensitively under the current
			// culture, or null; the path is compared as given, without the slash normalization
			// that Add applies.
			foreach (IPhotoFolder item in this)
			{
				if (string.Equals(item.Path, path, StringComparison.CurrentCultureIgnoreCase))
				{
					return item;
				}
			}

			return null;
		}

		public PhotoFolder DefaultCameraFolder
		{
			get
			{
				// Returns the first Camera-category folder. If there is none, it creates one named
				// Camera Roll under the storage card's root, adds it with ListAdd and accepts it
				// at once, so later reads find that same folder.
				foreach (PhotoFolder item in this)
				{
					if (item.Category == MediaFolderCategory.Camera) return item;
				}

				PhotoFolder folder = new PhotoFolder(manager, ++idCounter, PathHelper.CombinePath(manager.Connection.StorageInfos.Card.RootPath, "Camera Roll"), MediaFolderCategory.Camera);
				base.ListAdd(folder);
				folder.AcceptChanges();
				return folder;
			}
		}

		IPhotoFolder IPhotoFolderList.CameraFolder
		{
			get
			{
				return DefaultCameraFolder;
			}
		}

		public PhotoFolder FindByCategory(MediaFolderCategory category)
		{
			// Returns the first folder with the category, or null; unlike DefaultCameraFolder it
			// never creates one.
			foreach (PhotoFolder item in this)
			{
				if (item.Category == category) return item;
			}

			return null;
		}

		void IPhotoFolderList.Clear()
		{
			base.Clear();
		}

		bool IPhotoFolderList.Remove(IPhotoFolder item)
		{
			return base.Remove(item);
		}

		void IPhotoFolderList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		IPhotoFolder IPhotoFolderList.this[int index]
		{
			get { return base[index]; }
		}
	}

	/// <summary>
	/// 照片相册。
	/// </summary>
	internal class PhotoFolder : MediaDirectory<PhotoFolder2>, IPhotoFolder
	{
		private PhotoManager manager;
		private PhotoList photos;
		private StoreMedium medium;

		public PhotoFolder(PhotoManager manager, long id, string path, MediaFolderCategory category)
			: base(path, category)
		{
			// Constructor for a new folder: the id goes into the record, and the store medium is
			// looked up once from the path and kept so photos added later can reuse it.
			this.manager = manager;
			this.photos = new PhotoList(this);

			this.Record.Id = id;
			medium = PathHelper.GetStoreMedium(manager.Connection.StorageInfos, Path);
		}

		public PhotoFolder(PhotoManager manager, PhotoFolder2 record)
		{
			// Constructor for a stored folder; Record is assigned before the medium lookup, which
			// reads Path.
			this.manager = manager;
			this.photos = new PhotoList(this);

			this.Record = record;
			medium = PathHelper.GetStoreMedium(manager.Connection.StorageInfos, Path);
		}

		public override void AcceptChanges()
		{
			// Cascades to the photo list, so accepting a folder also accepts its photos.
			base.AcceptChanges();
			photos.AcceptChanges();
		}

		public PhotoManager Manager
		{
			get { return manager; }
		}

		protected override ArchiveFileManager Storage
		{
			get { return manager.Connection.FileManagerInternal; }
		}

		IPhotoList IPhotoFolder.Items
		{
			get { return photos; }
		}

		public PhotoList Photos
		{
			get { return photos; }
		}

		public object Id
		{
			// The record's id boxed as object, coming either from PhotoFolderList's counter or
			// from the loaded record.
			get { return Record.Id; }
		}

		public IAsyncTask GetThumbnail(IStreamStorage storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState)
		{
			// 暂时不获取相片集封面缩略图
			return new DummyAsyncTask(false, completed, userState);
		}

		internal StoreMedium Medium
		{
			get { return medium; }
		}

		string IMediaFolder.Path
		{
			get { return Path; }
		}

		string IBaseFolder.Title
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

		MediaFolderCategory IBaseFolder.Category
		{
			get { return Category; }
		}

		MediaAttributes IBaseFolder.Attributes
		{
			get { return Attributes; }
		}

		IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
		{
			// Saving one folder goes through the base SyncAsync, passing the handler and userState
			// on.
			return SyncAsync(completed, userState);
		}
	}

	internal class PhotoList : FileMediaCollection<PhotoMedia, IPhoto>, IPhotoList
	{
		private PhotoFolder folder;

		public PhotoList(PhotoFolder folder)
		{
			this.folder = folder;
		}

		public IPhoto Add(string destFileName)
		{
			// Files the photo as an Image with both creation and modification times set to the
			// same current local time.
			DateTime now = DateTime.Now;
			return Add(destFileName, MediaType.Image, now, now);
		}

		public IPhoto Add(string destFileName, MediaType mediaType, DateTime createTime, DateTime modifiedTime)
		{
			// The file name has invalid characters replaced and is joined to the folder path. The
			// id comes from the manager's shared counter, so with the counter at 9 the new photo
			// gets 10. The photo takes the folder's cached medium instead of looking it up again.
			string fullName = PathHelper.CombinePath(folder.Path, ZALRELIN.Common.PathUtils.ReplaceFileNameInvalidChars(destFileName));
			PhotoManager manager = folder.Manager;
			PhotoMedia photo = new PhotoMedia(folder, ++manager.idCounter, fullName, mediaType, createTime, modifiedTime);
			photo.StoreMedium2 = folder.Medium;
			this.Add(photo);
			return photo;
		}

		protected override void OnItemChanged(DataItemChangeEventArgs e)
		{
			// After the base handling, an add, change or delete marks the folder modified only
			// while the folder is unchanged, so a folder already in another state keeps that
			// state.
			base.OnItemChanged(e);
			switch (e.Action)
			{
			case DataItemAction.Add:
			case DataItemAction.Change:
			case DataItemAction.Delete:
				if (folder.ItemState == DataItemState.Unchanged)
				{
					folder.SetModified();
				}
				break;
			}
		}

		IPhoto IPhotoList.Find(object id)
		{
			// Looks a photo up by its id through FindById.
			return FindById(id);
		}

		void IPhotoList.Clear()
		{
			base.Clear();
		}

		bool IPhotoList.Remove(IPhoto item)
		{
			return base.Remove(item);
		}

		void IPhotoList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		IPhoto IPhotoList.this[int index]
		{
			get { return base[index]; }
		}
	}
}
