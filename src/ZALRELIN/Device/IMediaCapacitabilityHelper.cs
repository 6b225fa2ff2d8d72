using System;
using System.Collections.Generic;
using System.IO;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Helper methods for <see cref="IMediaCapacitability"/>
    /// </summary>
    public static class IMediaCapacitabilityHelper
    {
        /// <summary>
        /// 	Returns supported file extensions with lower case and return-value is a
        /// 	dictionary why its speed is faster.
        /// </summary>
        /// <returns>The supported file extensions as keys.</returns>
        public static IDictionary<string, bool> GetSupportFileExtensions(this IMediaCapacitability This)
        {
            // Extensions are stored lower-cased so lookups ignore case. Two entries that differ
            // only in case throw on Add.
            var extensions = new Dictionary<string, bool>();
            foreach (var item in This.SupportFileExtensions)
                extensions.Add( StringUtils.SafeToLower(item) , true);
            return extensions;
        }

        /// <summary>
        /// 	Catch the supported file in the file list.
        /// </summary>
        /// <param name="files">
        /// 	The file list.
        /// </param>
        /// <returns>
        /// 	Supported file list.
        /// </returns>
        public static ICollection<string> GetSupportFiles(this IMediaCapacitability This, ICollection<string> files)
        {
            var result = new List<string>();
            var keys = GetSupportFileExtensions(This);
            foreach (var item in files)
            {
                // The leading dot is trimmed and the case lowered to match the dictionary keys.
                // For example, "a.JPG" becomes "jpg", and a file with no extension becomes an
                // empty key.
                var ext = Path.GetExtension(item).TrimStart(new char[] { '.' }).ToLower();
                // Files are kept in their input order and with their original spelling.
                if (keys.ContainsKey(ext))
                {
                    result.Add(item);
                }
            }
            return result;
        }
    }
}
