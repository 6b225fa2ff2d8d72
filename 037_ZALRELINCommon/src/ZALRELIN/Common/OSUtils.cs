using System;
using System.IO;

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
    }
}
