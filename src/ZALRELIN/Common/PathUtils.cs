using System;
using System.IO;
using System.Text;

namespace ZALRELIN.Common
{
    public static class PathUtils
    {
        /// <summary>
        /// Whether the file's extension is one of the given ones (each with its dot), ignoring case.
        /// </summary>
        public static bool IsSupportFile(string[] extensions, string fileName)
        {
            string extension = System.IO.Path.GetExtension(fileName);
            return System.Array.Exists(extensions, e => string.Equals(e, extension, System.StringComparison.OrdinalIgnoreCase));
        }

        public static string Combine(params string[] paths)
        {
            string result = string.Empty;
            foreach (string path in paths)
                result = string.IsNullOrEmpty(result) ? path : Path.Combine(result, path);
            return result;
        }

        /// <summary>
        /// Joins two parts of a phone-side path with '/', whatever the local separator.
        /// </summary>
        public static string UnixCombine(string basePath, string relativePath)
        {
            if (string.IsNullOrEmpty(basePath))
                return relativePath;
            if (string.IsNullOrEmpty(relativePath))
                return basePath;
            return basePath.TrimEnd('/') + "/" + relativePath.TrimStart('/');
        }

        public static string ReplaceFileNameInvalidChars(string fileName)
        {
            return ReplaceFileNameInvalidChars(fileName, '_');
        }

        public static string ReplaceFileNameInvalidChars(this string fileName, char replacement)
        {
            return Replace(fileName, Path.GetInvalidFileNameChars(), replacement);
        }

        public static string ReplacePathInvalidChars(string path, char replacement)
        {
            return Replace(path, Path.GetInvalidPathChars(), replacement);
        }

        private static string Replace(string text, char[] invalid, char replacement)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            StringBuilder sb = new StringBuilder(text);
            for (int i = 0; i < sb.Length; i++)
                if (Array.IndexOf(invalid, sb[i]) >= 0)
                    sb[i] = replacement;
            return sb.ToString();
        }
    }
}
