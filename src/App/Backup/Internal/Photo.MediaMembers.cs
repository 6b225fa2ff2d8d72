namespace App.Backup.Internal
{
	/// <summary>
	/// The rest of Photo: the media members that a photo read from a backup answers. The archive is
	/// not written, so Put and thumbnails are not supported.
	/// </summary>
	partial class Photo
	{
		public System.DateTime CreateTime
		{
			get { return base.Record.CreateTime; }
			set { base.Record.CreateTime = value; }
		}

		System.DateTime ZALRELIN.Device.IMedia.ModifiedTime
		{
			get { return base.Record.ModifiedTime; }
			set { base.Record.ModifiedTime = value; }
		}

		public ZALRELIN.Device.IAsyncTask GetThumbnail(ZALRELIN.Device.IStreamStorage storage, System.Drawing.Size resolution, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			throw new System.NotSupportedException();
		}

		public ZALRELIN.Device.IAsyncTask Put(ZALRELIN.Device.IStreamSource source, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			throw new System.NotSupportedException();
		}

		public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncItemCompletedHandler completed, object userState)
		{
			return new ZALRELIN.Device.DummyAsyncTask(false, completed, userState);
		}
	}
}
