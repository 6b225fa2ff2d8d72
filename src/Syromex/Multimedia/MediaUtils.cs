using System;
using System.IO;

namespace Syromex.Multimedia
{
    public static class MediaUtils
    {
        /// <summary>
        /// The FourCC of the planar YV12 picture format.
        /// </summary>
        public static readonly uint CompressionYV12 = MakeFourCC("YV12");

        /// <summary>
        /// Packs up to four characters, first character in the low byte; a shorter code is padded
        /// with spaces ("MP4" gives the code of "MP4 "). A null or empty code gives 0.
        /// </summary>
        public static uint MakeFourCC(string code)
        {
            if (string.IsNullOrEmpty(code))
                return 0;
            uint result = 0;
            for (int i = 0; i < 4; i++)
            {
                char c = i < code.Length ? code[i] : ' ';
                result |= (uint)(byte)c << (8 * i);
            }
            return result;
        }

        /// <summary>
        /// The inverse of MakeFourCC: 0 gives an empty string, anything else four characters.
        /// </summary>
        public static string StringFromFourCC(uint fourCC)
        {
            if (fourCC == 0)
                return string.Empty;
            char[] chars = new char[4];
            for (int i = 0; i < 4; i++)
            {
                chars[i] = (char)((fourCC >> (8 * i)) & 0xFF);
            }
            return new string(chars);
        }

        /// <summary>
        /// Adds the folder that holds the multimedia libraries to the PATH that native libraries are
        /// searched in, once.
        /// </summary>
        public static void AppendMultimediaLibsEnvPath(string libsPath)
        {
            string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            if (Array.IndexOf(path.Split(Path.PathSeparator), libsPath) < 0)
            {
                Environment.SetEnvironmentVariable("PATH", path.Length == 0 ? libsPath : path + Path.PathSeparator + libsPath);
            }
        }
    }
}
