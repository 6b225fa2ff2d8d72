/*
 * Presents a favourites record as a photo album and base folder, mapping id, cover, default folder
 * and subtype onto the MusicFolder record it wraps. A FavoriteItemList bound to this folder holds
 * its items and is accepted together with the folder. Saving goes through the base SyncAsync,
 * whose work step succeeds at once, and archive access comes from the photo manager's connection.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Backup.Archive;


namespace MobileSync {
	class FavoriteFolder
		: MediaFolder<MusicFolder>, IFavoriteFolder, IBaseFolder, IPhotoAlbum, IMobileItemSync {
		private PhotoManager store_;
		private FavoriteItemList items_;

		public FavoriteFolder( PhotoManager store ) {
			store_ = store;
			items_ = new FavoriteItemList( this );
		}

		public FavoriteFolder( PhotoManager store, MusicFolder entity )
			: this( store ) {
			// A record with no subtype is treated as a file favourite, so the wrapped entity
			// itself is changed and SubClass is not None after this constructor.
			if ( entity.SubClass == FavoriteSubClass.None )
				entity.SubClass = FavoriteSubClass.File;
			Record = entity;
		}

		#region IBaseFolder members
		public object DefaultFolderId {
			get { return this.Record.DefaultFolderId; }
			// A null value is ignored and keeps the current id; any other value must be a boxed
			// long or the cast throws.
			set { if ( value != null ) this.Record.DefaultFolderId = (long)value; }
		}

		public FavoriteSubClass SubClass { 
			get { return this.Record.SubClass; }
			set { this.Record.SubClass = value; }
		}

		public object CoverMediaId {
			get { return this.Record.CoverMediaId; }
			// Unlike DefaultFolderId, null is not filtered here; the value must be a boxed long.
			set { this.Record.CoverMediaId = (long)value; }
		}
		#endregion

		public FavoriteItemList FavoriteItems {
			get { return items_; }
		}

		#region IFavoriteFolder members
		IFavoriteItems IFavoriteFolder.Items { get{ return items_; } }
		#endregion

		#region IPhotoAlbum members
		/// <summary>
		/// A favourite folder only links media stored elsewhere; it has no folder of its own.
		/// </summary>
		string IMediaFolder.Path {
			get { return string.Empty; }
		}

		public IAsyncTask GetThumbnail( IStreamStorage storage, System.Drawing.Size resolution, SyncCompletedHandler completed, object userState ) {
			// No image is made; a dummy task created with a false result is returned to the
			// caller.
			return new DummyAsyncTask( false, completed, userState );
		}
		#endregion

		#region override method
		protected override bool RunWork( AsyncTask task, object userState ) {
			// No work runs for this folder; the sync step reports success outright.
			return true;
		}

		protected override ArchiveFileManager Storage {
			// Files are reached through the photo manager's connection, so this folder shares that
			// file manager.
			get { return store_.Connection.FileManagerInternal; }
		}
		#endregion

		public override void AcceptChanges() {
			base.AcceptChanges();
			// Accepting the folder also accepts the pending changes in its item list.
			items_.AcceptChanges();
		}

		#region Property
		/// <summary>
		/// 获取或设置 Id 的值
		/// </summary>
		public object Id {
			get { return this.Record.Id; }
			// Like CoverMediaId, the value must be a boxed long.
			set { this.Record.Id = (long)value; }
		}

		string IBaseFolder.Title {
			get { return Title; }
			set { Title = value; }
		}

		MediaFolderCategory IBaseFolder.Category {
			get { return Category; }
		}

		MediaAttributes IBaseFolder.Attributes {
			get { return Attributes; }
		}
		#endregion

		#region IMobileItemSync Members
		IAsyncTask IMobileItemSync.Save( SyncItemCompletedHandler callback, object userState ) {
			return SyncAsync( callback, userState );
		}
		#endregion
	}
}
