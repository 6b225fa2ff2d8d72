/*
 * Static helpers for backup data. The time conversions leave DateTime.MinValue untouched as a
 * marker for an unset value. The path helpers work with forward-slash paths. GetStorageMedium maps
 * a path to a storage medium by comparing it with the root paths of the given storage infos.
 */
using System;
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    internal static class StorageHelper
    {
        public static DateTime ToUtcIfSet(DateTime dateTime)
        {
            // MinValue is returned as is, so an unset time can still be recognised after
            // conversion in either direction.
            if (dateTime != DateTime.MinValue)
            {
                return dateTime.ToUniversalTime();
            }
            return dateTime;
        }

        public static DateTime ToLocalIfSet(DateTime dateTime)
        {
            if (dateTime != DateTime.MinValue)
            {
                return dateTime.ToLocalTime();
            }
            return dateTime;
        }

        /// <summary>
        /// 获取文件夹名称。
        /// </summary>
        public static String GetParentPath(String iPodPath)
        {
            if (!String.IsNullOrEmpty(iPodPath))
            {
                // Only '/' is searched, so backslash paths need NormalizeSlashes first; "a/b/c"
                // gives "a/b", and "/a" gives an empty string because index 0 fails the check.
                int idx = iPodPath.LastIndexOf('/');

                if (idx > 0)
                {
                    return iPodPath.Substring(0, idx);
                }
            }

            return String.Empty;
        }

        public static String CombinePath(String iPodPathA, String iPodPathB)
        {
            // Both parts are normalized first, so "x\y" joined with "z" gives "x/y/z".
            iPodPathA = NormalizeSlashes(iPodPathA);
            iPodPathB = NormalizeSlashes(iPodPathB);

            // If one part is empty the other is returned after normalizing; if both are empty the
            // second argument comes back, which may be null.
            if (!String.IsNullOrEmpty(iPodPathA))
            {
                if (!String.IsNullOrEmpty(iPodPathB))
                {
                    // A slash is inserted only when neither side has one at the join, so "a/" and
                    // "/b" give "a//b".
                    if (iPodPathA[iPodPathA.Length - 1] != '/'
                        && iPodPathB[0] != '/')
                    {
                        return iPodPathA + "/" + iPodPathB;
                    }
                    else
                    {
                        return iPodPathA + iPodPathB;
                    }
                }
                return iPodPathA;
            }
            return iPodPathB;
        }

        /// <summary>
        /// 格式化为Unix路径
        /// </summary>
        public static String NormalizeSlashes(String iPodPath)
        {
            if (!String.IsNullOrEmpty(iPodPath))
            {
                return iPodPath.Replace('\\', '/');
            }
            return iPodPath;
        }

        public static StoreMedium GetStorageMedium(IStorageSpaceInfos storages, String iPodPath)
        {
            // Prefixes are checked in order Card, ExternalCard, Memory, so when one root is a
            // prefix of another the earlier medium wins; an empty or unmatched path gives Unknown.
            if (!String.IsNullOrEmpty(iPodPath))
            {
                if (iPodPath.StartsWith(storages.Card.RootPath))
                {
                    return StoreMedium.SDCard;
                }
                else if (iPodPath.StartsWith(storages.ExternalCard.RootPath))
                {
                    // ExternalCard is reported as the same SDCard medium as Card.
                    return StoreMedium.SDCard;
                }
                else if (iPodPath.StartsWith(storages.Memory.RootPath))
                {
                    return StoreMedium.Memory;
                }
                else
                {
                    return StoreMedium.Unknown;
                }
            }
            else
            {
                return StoreMedium.Unknown;
            }
        }
    }
}
