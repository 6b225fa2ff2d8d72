/*
 * Holds the items of one DevicePlaylist and ties list edits to the playlist's save state: adding,
 * deleting or clearing marks an Unchanged playlist Modified, so the next save takes the update
 * path. Explicit IPlaylistItems members take object ids and cast them to long, so another boxed
 * type throws InvalidCastException.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;

namespace App.Media
{
	internal class PlaylistItemCollection : DataItemList<PlaylistItem2, IPlaylistItem>, IPlaylistItems
	{
		private DevicePlaylist _playlist;

		public PlaylistItemCollection(DevicePlaylist playlist)
		{
			_playlist = playlist;
		}

		protected override void OnItemChanged(DataItemChangeEventArgs e)
		{
			base.OnItemChanged(e);

			switch (e.Action)
			{
				case DataItemAction.Add:
				case DataItemAction.Delete:
				case DataItemAction.Clear:
					// Only Unchanged is promoted; an Added or Deleted playlist keeps its state,
					// and item Modify actions leave the playlist untouched.
					if (_playlist.ItemState == DataItemState.Unchanged)
					{
						_playlist.SetModified();
					}
					break;
			}
		}

		IPlaylistItem IPlaylistItems.Add(object id)
		{
			return AddItem((long)id);
		}

		public IPlaylistItem AddItem(long id)
		{
			PlaylistItem2 item = new PlaylistItem2(_playlist, id);
			Add(item);
			return item;
		}

		/// <summary>
		/// Matches on MediaId exactly as FindItemById does; with duplicates the first match wins.
		/// </summary>
		public IPlaylistItem FindItemForId(long id)
		{
			foreach (PlaylistItem2 item in (IEnumerable<IPlaylistItem>)this)
			{
				if (item.MediaId == id)
				{
					return item;
				}
			}
			return null;
		}

		IPlaylistItem IPlaylistItems.FindById(object id)
		{
			return FindItemById((long)id);
		}

		public IPlaylistItem FindItemById(long id)
		{
			foreach (PlaylistItem2 item in (IEnumerable<IPlaylistItem>)this)
			{
				if (item.MediaId == id)
				{
					return item;
				}
			}
			return null;
		}

		bool IPlaylistItems.RemoveById(object id)
		{
			return RemoveItemById((long)id);
		}

		public bool RemoveItemById(long id)
		{
			// Scans from the end, so with duplicate ids the last match is removed; compares each
			// item's key Id rather than MediaId.
			for (int i = base.Count - 1; i >= 0; i--)
			{
				IPlaylistItem item = base[i];
				if ((long)((IObjectIdKeyDataItem)item).Id == id)
				{
					this.RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		bool IPlaylistItems.Contains(IPlaylistItem item)
		{
			return Contains(item);
		}

		void IPlaylistItems.Clear()
		{
			base.Clear();
		}

		bool IPlaylistItems.Remove(IPlaylistItem item)
		{
			return Remove(item);
		}

		void IPlaylistItems.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		IPlaylistItem IPlaylistItems.this[int index]
		{
			get { return this[index]; }
		}

	} // class PlaylistItemCollection

} // namespace App.Media
