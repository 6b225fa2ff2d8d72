/*
 * Looks up special folder paths through the native SHGetFolderPath call, falling back to the
 * documents folder when the requested one yields an empty path.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common
{
	public static class ShellFolder
	{
		[DllImport("shfolder.dll", CharSet=CharSet.Auto)]
		internal static extern int SHGetFolderPath(IntPtr hwndOwner, int nFolder, IntPtr hToken, int dwFlags, StringBuilder lpszPath);

		public static string GetFolderPath(SpecialFolder folder)
		{
		    StringBuilder path = new StringBuilder(1024);
		    // An empty result string alone triggers the fallback, and the same 1024-character
		    // StringBuilder then receives the documents path.
		    SHGetFolderPath(IntPtr.Zero, (int)folder, IntPtr.Zero, 0, path);
            string ret = path.ToString();
            if (string.IsNullOrEmpty(ret))
            {
                 SHGetFolderPath(IntPtr.Zero, (int)SpecialFolder.MyDocuments, IntPtr.Zero, 0, path);
                 ret = path.ToString();
            }
			return ret;
		}
		
		/// <summary>
		/// Each value is passed unchanged as the folder id. MyDocuments and Personal share one
		/// value, so both request the same folder.
		/// </summary>
		public enum SpecialFolder
		{
			ApplicationData = 0x001a,
		    CommonApplicationData = 0x0023,
		    CommonProgramFiles = 0x002b,
		    Cookies = 0x0021,
		    Desktop = 0x0000,
		    DesktopDirectory = 0x0010,
		    Favorites = 0x0006,
		    History = 0x0022,
		    InternetCache = 0x0020,
		    LocalApplicationData = 0x001c,
		    MyComputer = 0x0011,
		    MyDocuments = 0x0005,		    
		    MyMusic = 0x000d,
		    MyPictures = 0x0027,
		    MyVideos = 0x000e,
		    Personal = 0x0005,
		    ProgramFiles = 0x0026,
		    Programs = 0x0002,
		    Recent = 0x0008,
		    SendTo = 0x0009,
		    StartMenu = 0x000b,
		    Startup = 0x0007,
		    System = 0x0025,
		    Templates = 0x0015		    
		}
	}
}
