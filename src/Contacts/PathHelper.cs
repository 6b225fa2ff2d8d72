using System;
using System.Text.RegularExpressions;

namespace Contacts
{
    internal class PathHelper
    {
        #region Path Methods

        public static string CombinePath(string path1, string path2)
        {
            if (!String.IsNullOrEmpty(path1))
            {
                if (!String.IsNullOrEmpty(path2))
                {
                    // Examples: "C:\a" and "b" give "C:\a\b"; "C:\a\" and "b" give "C:\a\b". If
                    // both sides already have a backslash at the join, both are kept.
                    if (path1[path1.Length - 1] == '\\' || path2[0] == '\\')
                        return path1 + path2;
                    else
                        return path1 + "\\" + path2;
                }
                else
                    return path1;
            }
            else
                return path2;

        }

        #region ArePathsEqual
        /// <summary>
        /// The match is case-insensitive and unanchored, so it captures everything after the first
        /// run of letters followed by "://", up to the end of the line.
        /// </summary>
        static readonly Regex PathRegEx = new Regex(@"(?i:[a-z]+://(.+))");

        public static bool ArePathsEqual(string path1, string path2)
        {
            if (path1 == path2)
                return true;

            Match m1 = PathRegEx.Match(path1);
            if (m1 != null && m1.Success)
            {
                path1 = m1.Groups[1].Value;
                Match m2 = PathRegEx.Match(path2);
                if (m2 != null && m2.Success)
                    path2 = m2.Groups[1].Value;
                if (path1 == path2)
                    return true;
            }

            return false;
        }
        #endregion
        #endregion
    }
}
