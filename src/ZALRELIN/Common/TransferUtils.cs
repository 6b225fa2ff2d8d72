using System;
using System.IO;
using MonoMac.AppKit;
using MonoMac.Foundation;
using ZALRELIN.Configuration;

namespace ZALRELIN.Common
{
	/// <summary>
	/// Helpers of the transfer: the backup folder's write check, the product's web pages, sizes as text
	/// and the transfer's cache files.
	/// </summary>
	public static class TransferUtils
	{
		/// <summary>
		/// True when a file can be made in the folder (made first if missing); a backup stops before it
		/// starts otherwise.
		/// </summary>
		public static bool CheckDiretoryCanWrite(string directory)
		{
			string probe = Path.Combine(directory, Path.GetRandomFileName());
			try
			{
				Directory.CreateDirectory(directory);
				File.WriteAllBytes(probe, new byte[0]);
				File.Delete(probe);
				return true;
			}
			catch (Exception e)
			{
				Loger.WriteLine("The folder " + directory + " can't be written", e);
				return false;
			}
		}

		/// <summary>
		/// Opens the product's web page whose address the settings hold under the key (System section),
		/// in the user's browser.
		/// </summary>
		public static void OpenProductURL(string key)
		{
			string url = BaseConfig.Instance == null ? null : BaseConfig.Instance.System.ReadValue(key, string.Empty);
			if (string.IsNullOrEmpty(url))
			{
				Loger.WriteLine("No address is set for " + key, LogLevel.Warning);
				return;
			}
			NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
		}

		/// <summary>
		/// A size as text in the largest unit that keeps it at one or more, units of <paramref name="unit"/>
		/// (1000 or 1024): 1500 with 1000 is "1.5 KB".
		/// </summary>
		public static string GetFileSizeStr(long size, long unit)
		{
			string[] units = { "B", "KB", "MB", "GB", "TB" };
			double value = size;
			int index = 0;
			while (value >= unit && index < units.Length - 1)
			{
				value /= unit;
				index++;
			}
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0.##} {1}", value, units[index]);
		}

		/// <summary>
		/// The cache file for a device's file in the transfer's cache folder, which is made when missing.
		/// </summary>
		public static string GetCacheFile(string cachePath, string fileName)
		{
			return BaseConfig.Instance.WorkingDirectory.GetCachedFileName(cachePath, fileName, true);
		}
	}
}
