/*
 * VideoFolderList keeps the video folders of one VideoManager. Add normalizes the path and creates
 * a folder with full add, remove and decode rights. DefaultFolder finds the camera folder, or
 * creates one under the card root with a name chosen by device language. The explicit interface
 * members pass through to the typed list.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace App.Sms
{
    internal class VideoFolderList : DataItemList<VideoFolder, IVideoFolder>, IVideoFolderList
    {
		private VideoManager mManager;

		internal VideoFolderList(VideoManager manager)
		{
			this.mManager = manager;
		}

        /// <summary>
        /// The slashes are normalized before the folder is built, so lookups see one consistent
        /// form. Existing paths are not checked, so adding the same path twice gives two entries.
        /// </summary>
        public IVideoFolder Add(string path, MediaFolderCategory category)
        {
            path = DataConverter.NormalizeSlashes(path);

            VideoManager manager = this.mManager;

            VideoFolder folder = new VideoFolder(manager, path, category, MediaAttributes.CanAdd | MediaAttributes.CanRemove | MediaAttributes.CanDecode | MediaAttributes.CanAddItems | MediaAttributes.CanRemoveItems);
            this.Add(folder);

            return folder;
        }

		/// <summary>
		/// The first folder in list order with Camera category wins. If there is none, a folder is
		/// built from the card root and the localized name, for example English gives the root
		/// combined with "Camera". This folder lacks CanDecode, unlike ones created by Add.
		/// </summary>
		public VideoFolder DefaultFolder
		{
			get 
			{
				foreach (VideoFolder folder in this)
				{
					if (folder.Category == MediaFolderCategory.Camera)
					{
						return folder;
					}
				}

				VideoFolder r = new VideoFolder(mManager, DataConverter.CombinePaths(this.mManager.Device.StorageInfos.Card.RootPath, 
					global::Device.Environment.GetVideoFolderNameByLanguage(this.mManager.Device.SystemLanguage)), MediaFolderCategory.Camera, MediaAttributes.CanAdd | MediaAttributes.CanRemove | MediaAttributes.CanAddItems | MediaAttributes.CanRemoveItems);
				
				// The folder goes in through ListAdd and then AcceptChanges, so the created camera
				// folder is not left in a pending-change state.
				this.ListAdd(r);
				r.AcceptChanges();

				return r;
			}
		}

		IVideoFolder IVideoFolderList.CameraFolder
		{
			get { return DefaultFolder; }
		}

        /// <summary>
        /// The match ignores case, but the path is not normalized here. Callers must pass the same
        /// slash form that Add stored. The first match is returned, or null if there is none.
        /// </summary>
        public VideoFolder FindByPath(string path)
		{
			foreach(VideoFolder m in this)
			{
				if (string.Compare(m.Path, path, true) == 0)
				{
					return m;
				}
			}

			return null;
		}

        IVideoFolder IVideoFolderList.Find(string path)
        {
            return FindByPath(path);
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
            get { return this[index]; }
        }
    }
}
