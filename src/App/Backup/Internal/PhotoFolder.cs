/*
 * Represents one device album as a record-backed folder that owns a PhotoList of its items. The
 * constructor subscribes to the list's ItemChanged event, so an add, a change or a rollback in the
 * list marks an unchanged folder as modified. Attributes carry NewAdded from construction until
 * ClearDirtyFlag runs or LoadAlbum resets them to None. PhotoList, defined alongside, supports
 * lookup by id and removal, but rejects adding files.
 */
namespace App.Backup.Internal
{
	partial class PhotoFolder : ZALRELIN.Device.DataItem<PhotoFolder.FolderRecord>, ZALRELIN.Device.IPhotoFolder, ZALRELIN.Device.IMediaFolder, ZALRELIN.Device.IBaseFolder, ZALRELIN.Device.IObjectIdKeyDataItem, ZALRELIN.Device.IDataItem, ZALRELIN.Device.IMobileItemSync, ZALRELIN.Device.IPhotoAlbum
	{
		private PhotoList photos;

		private PhotoManager storage;

		private ZALRELIN.Device.MediaAttributes attributes;

		/// <summary>
		/// Never assigned beyond its initializer, so Path always returns an empty string.
		/// </summary>
		private readonly string path = string.Empty;

		/// <summary>
		/// Holds the folder's id, title and category. Assign sets all three at once for the
		/// constructor.
		/// </summary>
		public class FolderRecord : ZALRELIN.Device.DataRecord
		{
			public int Id;

			public string Title;

			public ZALRELIN.Device.MediaFolderCategory Category;

			public void Assign(int id, string title, ZALRELIN.Device.MediaFolderCategory category)
			{
				this.Id = id;
				this.Title = title;
				this.Category = category;
			}
		}

		/// <summary>
		/// New folders start with NewAdded set on top of the given attributes, so they count as
		/// changed until ClearDirtyFlag runs.
		/// </summary>
		internal PhotoFolder(PhotoManager storage, int id, string title, ZALRELIN.Device.MediaFolderCategory category, ZALRELIN.Device.MediaAttributes attributes)
		{
			this.storage = storage;
			// The list is created and its ItemChanged event is hooked before any item exists, so
			// every later add is reported to OnItemChanged.
			photos = new PhotoList(this);
			((ZALRELIN.Device.DataItemListInternal)photos).ItemChanged += new ZALRELIN.Device.DataItemChangeEventHandler(OnItemChanged);
			base.Record.Assign(id, title, category);
			this.attributes = (attributes | ZALRELIN.Device.MediaAttributes.NewAdded);
		}

		/// <summary>
		/// For example, adding a photo to an Unchanged folder calls SetModified. A second Add then
		/// finds the folder no longer Unchanged and does nothing, and an action other than
		/// Rollback, Change or Add returns at once.
		/// </summary>
		private void OnItemChanged(object sender, ZALRELIN.Device.DataItemChangeEventArgs e)
		{
			ZALRELIN.Device.DataItemAction action = e.Action;
			ZALRELIN.Device.DataItemAction dataItemAction = action;
			// Only Rollback (an item recovered), Change and Add go on to mark the folder; every
			// other action returns without changes.
			if (dataItemAction != ZALRELIN.Device.DataItemAction.Rollback)
			{
				switch (dataItemAction)
				{
				case ZALRELIN.Device.DataItemAction.Change:
				case ZALRELIN.Device.DataItemAction.Add:
					break;
				default:
					return;
				}
			}
			// Only an Unchanged folder is marked, so a folder already in another state keeps that
			// state.
			if (base.ItemState == ZALRELIN.Device.DataItemState.Unchanged)
			{
				base.SetModified();
			}
		}

		/// <summary>
		/// Loading from the device replaces all attributes with None, which also drops
		/// NewAdded, and always sets the category to Virtual.
		/// </summary>
		internal void LoadAlbum(ZALRELIN.Device.BlackBerry.IAlbumInfo album)
		{
			base.Record.Id = album.Id;
			base.Record.Title = album.Title;
			base.Record.Category = ZALRELIN.Device.MediaFolderCategory.Virtual;
			this.attributes = ZALRELIN.Device.MediaAttributes.None;
		}

		/// <summary>
		/// Replaces only the id; title, category and attributes keep their values.
		/// </summary>
		internal void LoadId(int id)
		{
			base.Record.Id = id;
		}

		/// <summary>
		/// Removes only NewAdded and leaves any other attribute bits as they are.
		/// </summary>
		internal void ClearDirtyFlag()
		{
			attributes &= ~ ZALRELIN.Device.MediaAttributes.NewAdded;
		}

		public PhotoManager Storage
		{
			get
			{
				return storage;
			}
		}

		public ZALRELIN.Device.MediaFolderCategory Category
		{
			get
			{
				return base.Record.Category;
			}
		}

		public ZALRELIN.Device.MediaAttributes Attributes
		{
			get
			{
				return attributes;
			}
		}

		public PhotoList Photos
		{
			get
			{
				return photos;
			}
		}

		ZALRELIN.Device.IPhotoList ZALRELIN.Device.IPhotoFolder.Items
		{
			get
			{
				return photos;
			}
		}

		object ZALRELIN.Device.IObjectIdKeyDataItem.Id
		{
			get
			{
				return base.Record.Id;
			}
		}

		public int ItemId
		{
			get
			{
				return base.Record.Id;
			}
		}

		public string Title
		{
			get
			{
				return base.Record.Title;
			}
			// An equal value is skipped without writing. A changed title is stored without calling
			// SetModified.
			set
			{
				if (Title != value)
				{
					base.Record.Title = value;
				}
			}
		}

		public string Path
		{
			get
			{
				return path;
			}
		}

		/// <summary>
		/// Both accessors are empty, so handlers are discarded and the event is never raised.
		/// </summary>
		public event ZALRELIN.Device.SyncItemCompletedHandler SyncItemCompleted
		{
			add
			{
			}
			remove
			{
			}
		}
	}
}
namespace App.Backup.Internal
{
	/// <summary>
	/// Photos of one folder, keyed by their int ItemId. Lookup is linear, and the two Add overloads
	/// throw NotSupportedException.
	/// </summary>
	class PhotoList : ZALRELIN.Device.DataItemList<Photo, ZALRELIN.Device.IPhoto>, ZALRELIN.Device.IPhotoList, System.Collections.ICollection, System.Collections.IEnumerable
	{
		private PhotoFolder folder;

		public PhotoList(PhotoFolder folder)
		{
			this.folder = folder;
		}

		/// <summary>
		/// Scans the list in order and returns the first photo with a matching ItemId, or null when
		/// none matches. The id must be a boxed int, or the cast throws InvalidCastException.
		/// </summary>
		public ZALRELIN.Device.IPhoto Find(object id)
		{
			System.Collections.Generic.IEnumerator<ZALRELIN.Device.IPhoto> enumerator = ((System.Collections.Generic.IEnumerable<ZALRELIN.Device.IPhoto>)this).GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					Photo photo = (Photo)enumerator.Current;
					if (photo.ItemId == (int)id)
					{
						return photo;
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

		public ZALRELIN.Device.IPhoto Add(string destFileName)
		{
			throw new System.NotSupportedException();
		}

		public ZALRELIN.Device.IPhoto Add(string destFileName, ZALRELIN.Device.MediaType mediaType, System.DateTime createTime, System.DateTime modifiedTime)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// The explicit interface members forward directly to the base list operations.
		/// </summary>
		void ZALRELIN.Device.IPhotoList.Clear()
		{
			base.Clear();
		}

		bool ZALRELIN.Device.IPhotoList.Remove(ZALRELIN.Device.IPhoto photo)
		{
			return base.Remove(photo);
		}

		void ZALRELIN.Device.IPhotoList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		ZALRELIN.Device.IPhoto ZALRELIN.Device.IPhotoList.this[int index]
		{
			get
			{
				return base[index];
			}
		}
	}
}
