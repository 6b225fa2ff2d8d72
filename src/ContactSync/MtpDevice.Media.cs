using System.IO;

namespace ContactSync
{
	/// <summary>
	/// The phone's media over MTP, through ZALRELIN.Device.MtpPlatform's device (Storage): storage figures,
	/// photos, music and videos.
	/// </summary>
	internal partial class MtpDevice
	{
		/// <summary>
		/// The phone's MTP device; null for a phone reached through OneDrive alone.
		/// </summary>
		internal ZALRELIN.Device.MtpPlatform.MtpDevice Storage { get; set; }

		/// <summary>
		/// The media managers work over the phone's MTP device, so a phone reached through OneDrive
		/// alone has none.
		/// </summary>
		partial void InitMedia()
		{
			if (Storage == null)
			{
				return;
			}
			storageInfos = new DeviceStorage(this);
			photoManager = new PhotoSyncManager(this);
			musicManager = new MobileMusicManager(this);
			videoManager = new VideoManager(this);
		}

		/// <summary>
		/// The name with every character that a file name may not hold replaced.
		/// </summary>
		public static string ReplaceInvalidChars(string name, char replacement)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(c, replacement);
			}
			return name;
		}
	}
}
