/*
 * Gives the process one cache directory, taken from the working-directory configuration and
 * created on first use if missing.
 */
using System.IO;
using ZALRELIN.Configuration;

namespace App.Media
{
    static class CachePaths
    {
        public static readonly string cacheDirectory;

        static CachePaths()
        {
            cacheDirectory = BaseConfig.Instance.WorkingDirectory.iOSCachePath;
            if (!Directory.Exists(cacheDirectory))
            {
                Directory.CreateDirectory(cacheDirectory);
            }
        }
    }
}
