using System;
using System.IO;
using System.Security.Principal;

namespace ZALRELIN.Common
{
    public static class OSUtils
    {
        public static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static bool IsVistaOrUp
        {
            get { return IsWindows && Environment.OSVersion.Version.Major >= 6; }
        }

        public static bool IsMacOSX
        {
            get { return !IsWindows && Directory.Exists("/System/Library/CoreServices"); }
        }

        /// <summary>
        /// Whether the program runs as an administrator (on Windows, in the Administrators role).
        /// </summary>
        public static bool IsAdminUser
        {
            get
            {
                if (!IsWindows)
                {
                    return false;
                }
                using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
                {
                    return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
        }

        /// <summary>
        /// The system that the driver service is asked about: Windows' version as major * 10 + minor
        /// (61 for Windows 7), or -1 on a system that takes no Windows drivers.
        /// </summary>
        public static int GetCloudDriverOSInfo()
        {
            if (!IsWindows)
            {
                return -1;
            }
            Version version = Environment.OSVersion.Version;
            return version.Major * 10 + version.Minor;
        }
    }
}
