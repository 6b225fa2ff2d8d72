// Stand-in for iCloud, Apple's cloud store of a phone's backups, and its sign-in with an Apple ID. The
// service is a sign-in host that this machine lacks and is not rebuilt; this source holds only the
// program's calls to it (ZALRELIN.Control's RestoreControl). It accepts no Apple ID: every sign-in is refused, and
// with no session there is no backup to list, download or decrypt.
using System;

namespace ZALRELIN.Device.iCloud
{
	public static class ICloudService
	{
		/// <summary>
		/// Signs in with the Apple ID and its password and answers the session. Refused here.
		/// </summary>
		public static string SignIn(string appleId, string password)
		{
			throw new UnauthorizedAccessException("iCloud refused the sign-in: the Apple ID or password is not accepted.");
		}

		/// <summary>
		/// The backups kept under the session's account. No session is accepted here.
		/// </summary>
		public static ICloudBackup[] GetBackups(string session)
		{
			throw NotSignedIn();
		}

		/// <summary>
		/// Downloads a backup into a package folder under the folder, reporting the bytes done and the
		/// total, and answers the package's folder. No session is accepted here.
		/// </summary>
		public static string DownloadBackup(string session, string backupId, string folder, Action<long, long> progress, Func<bool> cancelled)
		{
			throw NotSignedIn();
		}

		/// <summary>
		/// Decrypts a downloaded package's files with the account's keys. No session is accepted here.
		/// </summary>
		public static bool DecryptBackup(string session, string packageFolder)
		{
			throw NotSignedIn();
		}

		static Exception NotSignedIn()
		{
			return new UnauthorizedAccessException("iCloud refused the request: no Apple ID is signed in.");
		}
	}

	/// <summary>
	/// One backup in iCloud, as the service lists it.
	/// </summary>
	public class ICloudBackup
	{
		public string Id { get; set; }
		public string DeviceName { get; set; }
		public DateTime Date { get; set; }
		public long Size { get; set; }
	}
}
