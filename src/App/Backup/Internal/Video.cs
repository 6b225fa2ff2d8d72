namespace App.Backup.Internal
{
	/// <summary>
	/// Reuses Photo's loading of the snapshot but attaches no folder. Duration and every text or
	/// year property return fixed empty values, and their setters discard what they are given, so
	/// no video metadata is kept.
	/// </summary>
	class Video : Photo, ZALRELIN.Device.IVideo, ZALRELIN.Device.IPlayableMedia, ZALRELIN.Device.IMedia, ZALRELIN.Device.IFileMedia, ZALRELIN.Device.IBaseMedia, ZALRELIN.Device.IDataItem, ZALRELIN.Device.IMobileItemSync, ZALRELIN.Device.IBaseMetaInfo, ZALRELIN.Device.IObjectIdKeyDataItem, ZALRELIN.Device.IVisualMedia
	{
		public Video(ZALRELIN.Device.BlackBerry.IPhotoInfo info) : base(info, null)
		{
		}

		public double Duration
		{
			get
			{
				return 0.0;
			}
			set
			{
			}
		}

		public string Artist
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}

		public string Album
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}

		public string Genre
		{
			get
			{
				return string.Empty;
			}
			set
			{
			}
		}

		public int Year
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}
	}
}
