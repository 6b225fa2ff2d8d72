using System;
using System.Collections.Generic;

using ZALRELIN.Device;

namespace App.Media
{
    /// <summary>
    /// Holds the SyncMediaItem entries tied to one MediaLibrarySync; the explicit
    /// IPlayableMediaList members forward to the base list.
    /// </summary>
    internal class PlayableMediaList : DataItemList<SyncMediaItem, IPlayableMedia>, IPlayableMediaList
    {
        /// <summary>
        /// Library that Add asks for a track ID for each new item; the Library property exposes it.
        /// </summary>
        private MediaLibrarySync m_Device;

        public PlayableMediaList(MediaLibrarySync device)
        {
            this.m_Device = device;
        }

        #region IPlayableMediaList Members

        IPlayableMedia IPlayableMediaList.Find(object id)
        {
            // The unboxing cast needs a boxed long, so any other boxed type, even an int, throws
            // InvalidCastException before the search runs.
            return FindById((long)id);
        }

        public IPlayableMedia FindById(long id)
        {
            // Linear scan that returns the first item whose PersistentId matches, or null if none
            // does.
            foreach (SyncMediaItem media in this)
			{
				if (media.PersistentId == id)
				{
					return media;
				}
			}
            return null;
        }

        public IPlayableMedia Find(string path)
        {
			foreach (SyncMediaItem media in this)
			{
				// String.Compare with no options compares case-sensitively using the current
				// culture, so paths differing only in case don't match.
				if (String.Compare(media.Path, path) == 0)
				{
					return media;
				}
			}
            return null;
        }

		public IPlayableMedia Add(string destFileName, MediaCategoryType category)
		{
			SyncMediaItem media = new SyncMediaItem(destFileName, category);

			long dbid;
            // The track is registered in the device database before the item joins the list, so
            // the item never appears here without a persistent ID; if TryCreateTrackId throws, nothing is
            // added.
            m_Device.Media.TryCreateTrackId(out dbid, MediaLibrarySync.ToInternalCategory(category));
			// The ID is set before base.Add, so FindById can find the item as soon as it is in the
			// list.
			media.SetPersistentId(dbid);
			
			base.Add(media);

			return media;
		}

        protected override void OnItemChanged(DataItemChangeEventArgs e)
        {
            base.OnItemChanged(e);

            // Only Add and Clear notifications set the item's Owner to this list; the cast assumes
            // every item is a SyncMediaItem.
            if (e.Action == DataItemAction.Add || e.Action == DataItemAction.Clear)
            {
                SyncMediaItem media = (SyncMediaItem)e.DataItem;
                media.Owner = this;
            }
        }

		public MediaLibrarySync Library
		{
			get
			{
				return this.m_Device;
			}
		}

        bool IPlayableMediaList.Contains(IPlayableMedia media)
        {
            return base.Contains(media);
        }

        void IPlayableMediaList.Clear()
        {
            base.Clear();
        }

        bool IPlayableMediaList.Remove(IPlayableMedia media)
        {
            return base.Remove(media);
        }

        void IPlayableMediaList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IPlayableMedia IPlayableMediaList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion
    }
}
