/*
 * Holds the video items of one folder. Add gets a track id from the folder's sync session, wraps
 * the file in a new MediaItem and adds it, and OnItemChanged then points each added or initialized
 * item at that folder.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Media
{
	internal class VideoList : DataItemList<MediaItem, IVideo>, IVideoList
	{
		private VideoFolder m_videos;

		public VideoList(VideoFolder videos)
		{
			m_videos = videos;
		}

		public IVideo Add(string fileName)
		{ 
			// Files added without a category are filed as movies.
			return Add(fileName, MediaCategoryType.Movie);
		}

		public IVideo Add(string fileName, MediaCategoryType category)
		{
			long trackId;
			m_videos.SyncSession.Media.TryCreateTrackId(out trackId, MediaLibrarySync.ToInternalCategory(category));

			MediaItem mediaFile = new MediaItem(trackId, fileName, category, DateTime.Now);
			Add(mediaFile);
			return mediaFile;
		}

		protected override void OnItemChanged(DataItemChangeEventArgs e)
		{
			base.OnItemChanged(e);

			if ((e.Action == DataItemAction.Add) || (e.Action == DataItemAction.Initialized))
			{
				MediaItem _Video = (MediaItem)e.DataItem;
				// The owner is the folder passed to the constructor, not this list.
				_Video.Owner = m_videos;
			}
		}

		void IVideoList.Clear()
		{
			base.Clear();
		}

		bool IVideoList.Remove(IVideo item)
		{
			return base.Remove(item);
		}

		void IVideoList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		IVideo IVideoList.this[int index]
		{
			get { return base[index]; }
		}
	}
}
