/*
 * Keeps the manager's list of video folders and normalizes paths as they are added. Add turns an
 * empty path into the storage root plus a fixed suffix, prefixes any path not already under the
 * storage root, then appends a new VideoFolder. Find looks up a folder by path and FindByCategory
 * by category, each returning the first match or null. The explicit IVideoFolderList members
 * forward to the base list.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ContactSync
{
	internal class VideoFolderList : DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList, System.Collections.ICollection, System.Collections.IEnumerable
	{
		public VideoFolderList(VideoManager manager)
		{
			this.manager = manager;
		}

		public IVideoFolder Add(string path, MediaFolderCategory category)
		{
			string prefix;
			// Every branch reads StorageMtpObject.FullPath, so the device's storage object must be
			// present before Add is called.
			if (path == null || path.Length <= 0)
			{
				path = manager.MtpDevice.Storage.StorageMtpObject.FullPath + StringResources.GetString(3993);
			}
			else
			{
				bool isUnderRoot = false;
				// A path counts as under the root when its first root-length characters equal the
				// root path under a case-sensitive culture comparison; a path shorter than the
				// root never does, while the root itself and any longer path starting with the
				// same characters both pass.
				if (path.Length >= manager.MtpDevice.Storage.StorageMtpObject.FullPath.Length)
				{
					if (path.Length == manager.MtpDevice.Storage.StorageMtpObject.FullPath.Length)
					{
						prefix = path;
					}
					else
					{
						prefix = path.Substring(0, manager.MtpDevice.Storage.StorageMtpObject.FullPath.Length);
					}
					if (string.Compare(prefix, manager.MtpDevice.Storage.StorageMtpObject.FullPath) == 0)
					{
						isUnderRoot = true;
					}
				}
				if (!isUnderRoot)
				{
					// A path outside the root first gets the resource-16 prefix if it lacks it,
					// then is placed after the root and the same suffix used for an empty path.
					if (!path.StartsWith(StringResources.GetString(16)))
					{
						path = StringResources.GetString(16) + path;
					}
					path = manager.MtpDevice.Storage.StorageMtpObject.FullPath + StringResources.GetString(3993) + path;
				}
			}
			VideoFolder folder = new VideoFolder(manager, path, category);
			// Add does not call Find first, so adding the same path twice yields two folders.
			Add(folder);
			return folder;
		}

		public IVideoFolder Find(string path)
		{
			IEnumerator<IVideoFolder> enumerator = ((System.Collections.Generic.IEnumerable<IVideoFolder>)this).GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					IVideoFolder folder = enumerator.Current;
					// Matching ignores case under the current culture; the first matching folder
					// wins.
					if (string.Equals(folder.Path, path, StringComparison.CurrentCultureIgnoreCase))
					{
						return folder;
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
			return null;
		}

		public VideoFolder FindByCategory(MediaFolderCategory category)
		{
			IEnumerator<IVideoFolder> enumerator = ((System.Collections.Generic.IEnumerable<IVideoFolder>)this).GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					IVideoFolder current = enumerator.Current;
					// The cast expects every item to be a VideoFolder, which is what Add appends;
					// any other item type would throw here.
					VideoFolder folder = (VideoFolder)current;
					if (folder.Category == category)
					{
						return folder;
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
			return null;
		}

		public IVideoFolder CameraFolder
		{
			get
			{
				return null;
			}
		}

		void IVideoFolderList.Clear()
		{
			base.Clear();
		}

		bool IVideoFolderList.Remove(IVideoFolder folder)
		{
			return base.Remove(folder);
		}

		void IVideoFolderList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		IVideoFolder IVideoFolderList.this[int index]
		{
			get
			{
				return base[index];
			}
		}

		private VideoManager manager;
	}
}
