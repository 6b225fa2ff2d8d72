namespace App.Backup.Internal
{
	/// <summary>
	/// The rest of PhotoFolder: a folder of a backup is not written and has no thumbnail.
	/// </summary>
	partial class PhotoFolder
	{
		public ZALRELIN.Device.IAsyncTask GetThumbnail(ZALRELIN.Device.IStreamStorage storage, System.Drawing.Size resolution, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			throw new System.NotSupportedException();
		}

		public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncItemCompletedHandler completed, object userState)
		{
			return new ZALRELIN.Device.DummyAsyncTask(false, completed, userState);
		}
	}
}
