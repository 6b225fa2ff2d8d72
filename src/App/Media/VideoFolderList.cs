using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Media
{
	/// <summary>
	/// Folder list for one device; each folder added or initialized here gets this list as its
	/// owner.
	/// </summary>
	internal class VideoFolderList : DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList
	{
		private MobileVideoManager m_videos;

		internal VideoFolderList(MobileVideoManager videos)
		{
			m_videos = videos;
		}

		public IVideoFolder Add(string path, MediaFolderCategory category)
		{
			long trackId;
			// When the call reports failure no folder is created, and null is returned.
			bool bRet = m_videos.Media.TryCreatePlaylistId(out trackId);
			if (!bRet)
				return null;

			VideoFolder folder = new VideoFolder(trackId, path, category, MediaAttributes.CanAdd | MediaAttributes.CanModify | MediaAttributes.CanRead);
			Add(folder);
			return folder;
		}

		public VideoFolder CameraFolder
		{
			get
			{
				// Look for an existing camera folder.
				foreach (IVideoFolder IVideoFolder in this)
				{
					VideoFolder _VideoFolder = (VideoFolder)IVideoFolder;
					// Only the first folder with the Camera category is returned, so a duplicate
					// camera folder is never reached.
					if (_VideoFolder.Category == MediaFolderCategory.Camera)
						return _VideoFolder;
				}

				// Create a new camera folder.
				VideoFolder cameraFolder = (VideoFolder)Add(Resources.CameraFolder, MediaFolderCategory.Camera);
				// Reading this property creates and registers a camera folder when none exists, so
				// even a lookup can change the list; it gives null when Add creates none.
				return cameraFolder;
			}
		}

		IVideoFolder IVideoFolderList.CameraFolder
		{
			get { return CameraFolder; }
		}

		public VideoFolder FindByPath(string folderPath)
		{
			foreach (VideoFolder folder in this)
			{
				// Paths match case-insensitively; null is returned when no folder matches.
				if (string.Compare(folder.Path, folderPath, true) == 0)
					return folder;
			}

			return null;
		}

		IVideoFolder IVideoFolderList.Find(string path)
		{
			return FindByPath(path);
		}

		protected override void OnItemChanged(DataItemChangeEventArgs e)
		{
			base.OnItemChanged(e);

			// Initialized items are linked too, so folders loaded from the device get an owner as
			// well as newly added ones.
			if ((e.Action == DataItemAction.Add) || (e.Action == DataItemAction.Initialized))
			{
				VideoFolder _VideoFolder = (VideoFolder)e.DataItem;
				_VideoFolder.Owner = this;
			}
		}

		public MobileVideoManager Device
		{
			get { return m_videos; }
		}

		void IVideoFolderList.Clear()
		{
			base.Clear();
		}

		bool IVideoFolderList.Remove(IVideoFolder item)
		{
			return base.Remove(item);
		}

		void IVideoFolderList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		IVideoFolder IVideoFolderList.this[int index]
		{
			get { return base[index]; }
		}
	}
}
