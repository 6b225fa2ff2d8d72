// Stand-in for OneDrive, the cloud store that holds a Windows Phone's backup, and its sign-in. The
// service is a host that this machine lacks and is not rebuilt: it accepts no token, so every
// sign-in is refused and no backup is downloaded.
using System;

namespace ZALRELIN.Device.WinPhone
{
	public static class OneDriveClient
	{
		/// <summary>
		/// Signs in with the access token and downloads the phone's backup into the folder, answering
		/// its path. Refused here.
		/// </summary>
		public static string DownloadBackup(string accessToken, string folder)
		{
			throw new UnauthorizedAccessException("OneDrive refused the sign-in: the token is not accepted.");
		}
	}
}
