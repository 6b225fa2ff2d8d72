/*
 * Keeps the list of video folders and their videos for a backup device, and loads and saves that
 * list as one object through the device's archive file manager. VideoManager owns a
 * VideoFolderList. Each VideoFolder2 in it wraps a VideoFolder record and owns a VideoList of
 * Video items. ExecuteLoad rebuilds this tree from the stored VideoFolderList2 and accepts each
 * node. ExecuteSync copies each folder's items back into its record, saves, and accepts the folder
 * list only when the save succeeds. PathHelper normalizes and joins slash paths, and maps a path
 * to a storage medium by comparing it with the device's root paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN;
using ZALRELIN.Device;

namespace MobileSync
{
	internal static class PathHelper
	{
		/// <summary>
		/// DateTime.MinValue is passed through unconverted, so an unset time stays MinValue instead
		/// of being shifted by the local offset.
		/// </summary>
		public static DateTime ToUtc(DateTime time)
		{
			return (!(time == DateTime.MinValue)) ? time.ToUniversalTime() : time;
		}

		/// <summary>
		/// Same MinValue rule as ToUtc, converting the other way.
		/// </summary>
		public static DateTime ToLocal(DateTime time)
		{
			return (!(time == DateTime.MinValue)) ? time.ToLocalTime() : time;
		}

		/// <summary>
		/// Returns the text before the last '/', so "a/b/c" gives "a/b". Null, empty, a path with
		/// no slash, or one whose only slash is at index 0 (as in "/a") all give an empty string.
		/// </summary>
		public static string GetParentFolder(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				int lastSlash = path.LastIndexOf('/');
				if (lastSlash > 0)
				{
					return path.Substring(0, lastSlash);
				}
				return string.Empty;
			}
			return string.Empty;
		}

		/// <summary>
		/// Both inputs are normalized first, and if either side is null or empty the other is
		/// returned as normalized. A string from the string table is placed between them only when
		/// path does not end in '/' and relativePath does not start with one; otherwise the two are
		/// simply concatenated.
		/// </summary>
		public static string CombinePath(string path, string relativePath)
		{
			path = NormalizeSlashes(path);
			relativePath = NormalizeSlashes(relativePath);
			if (!string.IsNullOrEmpty(path))
			{
				if (!string.IsNullOrEmpty(relativePath))
				{
					if (path[path.Length - 1] != '/')
					{
						if (relativePath[0] != '/')
						{
							return path + StringTable.GetString(112) + relativePath;
						}
					}
					return path + relativePath;
				}
				return path;
			}
			return relativePath;
		}

		/// <summary>
		/// Null or empty input comes back unchanged; otherwise every backslash becomes a forward
		/// slash.
		/// </summary>
		public static string NormalizeSlashes(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				return path.Replace('\\', '/');
			}
			return path;
		}

		/// <summary>
		/// Prefixes are checked in the order Card, ExternalCard, Memory, and the first match wins;
		/// both card roots map to SDCard. StartsWith here is case-sensitive and culture-sensitive,
		/// and an empty root path matches every path. A null or empty path, or no match, gives
		/// Unknown.
		/// </summary>
		public static ZALRELIN.Device.StoreMedium GetStoreMedium(ZALRELIN.Device.IStorageSpaceInfos infos, string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				if (path.StartsWith(infos.Card.RootPath))
				{
					return ZALRELIN.Device.StoreMedium.SDCard;
				}
				if (path.StartsWith(infos.ExternalCard.RootPath))
				{
					return ZALRELIN.Device.StoreMedium.SDCard;
				}
				if (path.StartsWith(infos.Memory.RootPath))
				{
					return ZALRELIN.Device.StoreMedium.Memory;
				}
				return ZALRELIN.Device.StoreMedium.Unknown;
			}
			return ZALRELIN.Device.StoreMedium.Unknown;
		}
	}

	/// <summary>
	/// Supplies the load, save and clear steps that PreparableSyncBase calls, working on the folder
	/// list created in the constructor.
	/// </summary>
	internal class VideoManager : PreparableSyncBase, ZALRELIN.Device.IVideoManager, ZALRELIN.Device.IMobilePrepareSaveSync, ZALRELIN.Device.IMobileListSync, ZALRELIN.Device.IMobileSync, ZALRELIN.Device.IMobileReadSync, ZALRELIN.Device.IMobileWriteSync, ZALRELIN.Device.IMediaCapacitability
	{
		private const string VideoListFileName = "Videos.list";

		private BackupMobileDevice device;

		private VideoFolderList folders;

		/// <summary>
		/// SupportFileExtensions hands out this same static array instance, so a caller that writes
		/// into it changes it for every VideoManager.
		/// </summary>
		private static string[] supportedExtensions = new string[6]
		{
			StringTable.GetString(16),
			StringTable.GetString(1473),
			StringTable.GetString(1480),
			StringTable.GetString(1487),
			StringTable.GetString(1494),
			StringTable.GetString(1501)
		};

		public BackupMobileDevice Host
		{
			get
			{
				return device;
			}
		}

		public ZALRELIN.Device.IVideoFolderList Folders
		{
			get
			{
				return folders;
			}
		}

		/// <summary>
		/// Walks every folder on each read and sums the counts of their item lists.
		/// </summary>
		public int VideoCount
		{
			get
			{
				int count = 0;
				foreach (ZALRELIN.Device.IVideoFolder item in (IEnumerable<ZALRELIN.Device.IVideoFolder>)folders)
				{
					count += ((ICollection)item.Items).Count;
				}
				return count;
			}
		}

		/// <summary>
		/// Always returns null.
		/// </summary>
		public ZALRELIN.Device.IFavoriteFolders FavoriteFolders
		{
			get
			{
				return null;
			}
		}

		public string[] SupportFileExtensions
		{
			get
			{
				return supportedExtensions;
			}
		}

		/// <summary>
		/// Built anew on each read from the device screen size, for video on the backup platform
		/// kind.
		/// </summary>
		public IEncodeParams EncodeParams
		{
			get
			{
				return ZALRELIN.Conversion.EPEncodeParams.Build(device.DeviceInfo.ScreenSize, MediaType.Video, App.Embedded.PlatformKind.Backup);
			}
		}

		public ZALRELIN.Device.MediaCapacitability Capacitabilities
		{
			get
			{
				return ZALRELIN.Device.MediaCapacitability.All;
			}
		}

		public VideoManager(BackupMobileDevice device)
		{
			this.device = device;
			// The folder list gets a back reference to this manager, which its folders use for
			// ids, storage roots and the file manager.
			folders = new VideoFolderList(this);
		}

		/// <summary>
		/// Every entry in Folders must be a VideoFolder2, because the loop casts to it. Each
		/// folder's item list is accepted before the save result is known. The folder list is
		/// accepted only when SaveObject returns true, so on failure the folder-level changes stay
		/// pending.
		/// </summary>
		protected override bool ExecuteSync(ZALRELIN.Device.AsyncTask task, object userState)
		{
			VideoFolderList2 list = new VideoFolderList2();
			list.Folders = folders.GetRecords<VideoFolder>();
			foreach (VideoFolder2 item in Folders)
			{
				VideoFolder record = item.Record;
				item.ItemList.AcceptChanges();
				record.Items = item.ItemList.GetRecords<Video2>();
			}
			// The save key comes from the string table, and the boolean result becomes the task
			// result.
			bool saved = device.FileManagerInternal.SaveObject(StringTable.GetString(1450), list);
			if (saved)
			{
				folders.AcceptChanges();
			}
			return saved;
		}

		/// <summary>
		/// Clearing first makes a reload replace the list rather than append to it. If no stored
		/// object is found (null), the list stays empty and the load still reports success. Each
		/// folder and video is accepted right after it is added.
		/// </summary>
		protected override bool ExecuteLoad(ZALRELIN.Device.AsyncTask task, object userState)
		{
			folders.ListClear();
			VideoFolderList2 list = device.FileManagerInternal.LoadObject<VideoFolderList2>(StringTable.GetString(1450));
			if (list != null)
			{
				foreach (VideoFolder folder in list.Folders)
				{
					VideoFolder2 videoFolder = new VideoFolder2(this, folder);
					folders.ListAdd(videoFolder);
					videoFolder.AcceptChanges();
					// Video records come from the folder record's Items, and each is wrapped in a
					// Video that points back to its VideoFolder2.
					foreach (Video2 item in folder.Items)
					{
						Video video = new Video(videoFolder, item);
						videoFolder.ItemList.ListAdd(video);
						video.AcceptChanges();
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Empties only the in-memory folder list and reports success; nothing is written to
		/// storage here.
		/// </summary>
		protected override bool CanClearAll(ZALRELIN.Device.AsyncTask task, object userState)
		{
			folders.ListClear();
			return true;
		}
	}

	/// <summary>
	/// Folder collection for VideoManager; the explicit interface members pass straight through to
	/// the base list.
	/// </summary>
	internal class VideoFolderList : ZALRELIN.Device.DataItemList<VideoFolder2, ZALRELIN.Device.IVideoFolder>, ZALRELIN.Device.IVideoFolderList, ICollection, IEnumerable
	{
		private VideoManager manager;

		/// <summary>
		/// Ids come from this counter, which starts at 0 and is moved past the ids of folders
		/// already in the list before a new folder takes the next one.
		/// </summary>
		private long lastId;

		/// <summary>
		/// Returns the first Camera folder. If there is none, this getter adds one, so reading it can
		/// change the list.
		/// </summary>
		public VideoFolder2 DefaultCameraFolder
		{
			get
			{
				foreach (VideoFolder2 item in (IEnumerable<ZALRELIN.Device.IVideoFolder>)this)
				{
					if (item.Category == ZALRELIN.Device.MediaFolderCategory.Camera)
					{
						return item;
					}
				}
				// A new Camera folder is placed under the card root, with a sub path taken from
				// the string table. It is accepted at once after being added.
				VideoFolder2 folder = new VideoFolder2(manager, NextId(), PathHelper.CombinePath(manager.Host.StorageInfos.Card.RootPath, StringTable.GetString(1508)), ZALRELIN.Device.MediaFolderCategory.Camera);
				base.ListAdd(folder);
				folder.AcceptChanges();
				return folder;
			}
		}

		ZALRELIN.Device.IVideoFolder ZALRELIN.Device.IVideoFolderList.CameraFolder
		{
			get
			{
				return DefaultCameraFolder;
			}
		}

		public VideoFolderList(VideoManager manager)
		{
			this.manager = manager;
		}

		/// <summary>
		/// Backslashes are replaced before the folder is built, so its medium is worked out from
		/// the normalized path. Unlike DefaultCameraFolder, this goes through Add rather than
		/// ListAdd and does not call AcceptChanges.
		/// </summary>
		public ZALRELIN.Device.IVideoFolder Add(string path, ZALRELIN.Device.MediaFolderCategory category)
		{
			path = PathHelper.NormalizeSlashes(path);
			VideoFolder2 folder = new VideoFolder2(manager, NextId(), path, category);
			Add(folder);
			return folder;
		}

		/// <summary>
		/// Raises lastId to the largest record id in the list, then increments it. For example,
		/// with lastId 2 and folders 3 and 7, the result is 8 and lastId becomes 8. Convert.ToInt64
		/// turns a null id into 0 and throws on an id it cannot convert.
		/// </summary>
		private long NextId()
		{
			foreach (VideoFolder2 item in (IEnumerable<ZALRELIN.Device.IVideoFolder>)this)
			{
				long id = Convert.ToInt64(item.Record.Id);
				if (id > lastId)
				{
					lastId = id;
				}
			}
			return lastId = lastId + 1;
		}

		/// <summary>
		/// Matches paths ignoring case under the current culture and returns the first hit, or
		/// null. The argument is not normalized here, so backslashes in it are compared as they
		/// stand.
		/// </summary>
		public ZALRELIN.Device.IVideoFolder Find(string path)
		{
			foreach (ZALRELIN.Device.IVideoFolder item in (IEnumerable<ZALRELIN.Device.IVideoFolder>)this)
			{
				if (string.Equals(item.Path, path, StringComparison.CurrentCultureIgnoreCase))
				{
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first folder with the given category, or null; unlike DefaultCameraFolder it
		/// never adds a folder.
		/// </summary>
		public VideoFolder2 FindByCategory(ZALRELIN.Device.MediaFolderCategory category)
		{
			foreach (VideoFolder2 item in (IEnumerable<ZALRELIN.Device.IVideoFolder>)this)
			{
				if (item.Category == category)
				{
					return item;
				}
			}
			return null;
		}

		void ZALRELIN.Device.IVideoFolderList.Clear()
		{
			Clear();
		}

		bool ZALRELIN.Device.IVideoFolderList.Remove(ZALRELIN.Device.IVideoFolder item)
		{
			return Remove(item);
		}

		void ZALRELIN.Device.IVideoFolderList.RemoveAt(int index)
		{
			RemoveAt(index);
		}

		/// <summary>
		/// The index goes straight to the base indexer, so the base indexer's range checks apply.
		/// </summary>
		ZALRELIN.Device.IVideoFolder ZALRELIN.Device.IVideoFolderList.this[int index]
		{
			get
			{
				return base[index];
			}
		}
	}

	/// <summary>
	/// Wraps one VideoFolder record together with its VideoList and the storage medium worked out
	/// from its path.
	/// </summary>
	internal class VideoFolder2 : MediaDirectory<VideoFolder>, ZALRELIN.Device.IVideoFolder, ZALRELIN.Device.IMediaFolder, ZALRELIN.Device.IBaseFolder, ZALRELIN.Device.IObjectIdKeyDataItem, ZALRELIN.Device.IDataItem, ZALRELIN.Device.IMobileItemSync
	{
		private VideoManager manager;

		private VideoList items;

		/// <summary>
		/// Set only in the constructors, from Path as it was at construction.
		/// </summary>
		private ZALRELIN.Device.StoreMedium medium;

		public VideoManager Manager
		{
			get
			{
				return manager;
			}
		}

		protected override ArchiveFileManager Storage
		{
			get
			{
				return manager.Host.FileManagerInternal;
			}
		}

		ZALRELIN.Device.IVideoList ZALRELIN.Device.IVideoFolder.Items
		{
			get
			{
				return items;
			}
		}

		public VideoList ItemList
		{
			get
			{
				return items;
			}
		}

		public object Id
		{
			get
			{
				return Record.Id;
			}
		}

		internal ZALRELIN.Device.StoreMedium Medium
		{
			get
			{
				return medium;
			}
		}

		string ZALRELIN.Device.IMediaFolder.Path
		{
			get
			{
				return Path;
			}
		}

		string ZALRELIN.Device.IBaseFolder.Title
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

		ZALRELIN.Device.MediaFolderCategory ZALRELIN.Device.IBaseFolder.Category
		{
			get
			{
				return Category;
			}
		}

		ZALRELIN.Device.MediaAttributes ZALRELIN.Device.IBaseFolder.Attributes
		{
			get
			{
				return Attributes;
			}
		}

		/// <summary>
		/// Used for new folders: the base builds the record from path and category, then the given
		/// id is written into that record.
		/// </summary>
		public VideoFolder2(VideoManager manager, long id, string path, ZALRELIN.Device.MediaFolderCategory category)
			: base(path, category)
		{
			this.manager = manager;
			items = new VideoList(this);
			base.Record.Id = id;
			medium = PathHelper.GetStoreMedium(manager.Host.StorageInfos, Path);
		}

		/// <summary>
		/// Used when loading: the existing record supplies id, path and category, while the item
		/// list starts new and ExecuteLoad fills it.
		/// </summary>
		public VideoFolder2(VideoManager manager, VideoFolder record)
		{
			this.manager = manager;
			items = new VideoList(this);
			base.Record = record;
			medium = PathHelper.GetStoreMedium(manager.Host.StorageInfos, Path);
		}

		/// <summary>
		/// Base state is accepted first, then the folder's video list.
		/// </summary>
		public override void AcceptChanges()
		{
			base.AcceptChanges();
			items.AcceptChanges();
		}

		/// <summary>
		/// Reads no thumbnail; it returns a DummyAsyncTask built with false, the callback and the
		/// user state.
		/// </summary>
		public ZALRELIN.Device.IAsyncTask GetThumbnail(ZALRELIN.Device.IStreamStorage storage, System.Drawing.Size resolution, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			return new ZALRELIN.Device.DummyAsyncTask(false, completed, userState);
		}

		/// <summary>
		/// Saving a single folder goes through the base SyncAsync with the same callback and user
		/// state.
		/// </summary>
		ZALRELIN.Device.IAsyncTask ZALRELIN.Device.IMobileItemSync.Save(ZALRELIN.Device.SyncItemCompletedHandler completed, object userState)
		{
			return SyncAsync(completed, userState);
		}
	}
}
