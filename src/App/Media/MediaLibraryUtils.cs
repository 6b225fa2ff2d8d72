/*
 * Static helpers for the media library. GetExtensionHash turns a file extension into a 64-bit
 * number built from its character codes, and NewRandomId draws a random 64-bit id. TryRemoveRandom
 * reports a random progress value to a sync callback and completes the callback when the report
 * succeeds. OpenMetaFile wraps a stream in StreamFileAbstraction so TagLib can read its tags, and
 * returns null on failure. The two GetKindName overloads lowercase a kind string and map it to a
 * name read from StringTable, each lazily filling its own static lookup table on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing.Imaging;
using IPicture = TagLib.IPicture;
using MediaTypes = TagLib.MediaTypes;
using TagTypes = TagLib.TagTypes;
using App.Media;


namespace App.Media
{
    #region Backup Audio
    internal class MediaLibraryUtils
    {
        /// <summary>
        /// Cache for the two-argument GetKindName, built on its first call. shortKindNameMap is the
        /// separate cache for the one-argument overload, filled with the same keys.
        /// </summary>
        private static Dictionary<String, int> kindNameMap;
        private static Dictionary<String, int> shortKindNameMap;

        #region Convert Extension to Int64 Id

        public static long GetExtensionHash(String fileName)
        {
            try
            {
                string extension = Path.GetExtension(fileName).ToUpper().Trim();
                // Drops the first character only when the extension begins with the StringTable
                // prefix. The StringTable suffix is then appended, so it becomes part of the
                // hashed text.
                if (extension.StartsWith(StringTable.ReadString(67706)))
                    extension = extension.Substring(0x1);
                extension += StringTable.ReadString(0x55b);
                string hex = String.Empty;
                char ch;
                // Concatenates each character's code in base 16 with no padding: M, P and 3 give
                // 4d, 50 and 33, so those letters contribute 4d5033. A character below 0x10 gives
                // a single digit.
                for (int i = 0; i < extension.Length; i++)
                {
                    ch = extension[i];
                    hex += Convert.ToString((int)ch, 0x10);
                }
                // Parses the digit string back as a base-16 Int64. More than 16 digits throws
                // OverflowException. Exactly 16 digits with a first digit of 8 or higher comes out
                // negative, because base-16 parsing reads the bits as two's complement.
                long result = Convert.ToInt64(hex, 0x10);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool TryRemoveRandom(ISyncCallback callback, int minValue, int maxValue)
        {
            // Returns false only when the callback is non-null, the range is valid and the
            // progress report succeeds, and in that case the callback has also been completed.
            // Every other path returns true without touching the callback.
            if (callback != null)
            {
                if (maxValue >= minValue)
                {
                    // Random.Next excludes maxValue, so the value runs from minValue to maxValue
                    // minus one, or is minValue when the two are equal. Seeding from a new Guid's
                    // hash gives each call its own seed.
                    if (SyncStateHelper.TryReportProgress(callback, new Random(Guid.NewGuid().GetHashCode()).Next(minValue, maxValue)))
                    {
                        // A ProgressScaler is finished through FinishOnce, and any other callback
                        // gets NotifyComplete.
                        if (callback is ProgressScaler)
                            (callback as ProgressScaler).FinishOnce();
                        else
                            callback.NotifyComplete();

                        return false;
                    }
                }
            }
            return true;
        }

        public static long NewRandomId()
        {
            byte[] bytes = new byte[8];
            // BitConverter reads the eight random bytes in the machine's byte order, so any 64-bit
            // value, negative ones included, can come out.
            new Random(Guid.NewGuid().GetHashCode()).NextBytes(bytes);
            long id = BitConverter.ToInt64(bytes, 0x0);
            if (id + 10000 > long.MaxValue)
                return (id - 1000000L);

            if (id - 10000 < long.MinValue)
                return (id + 1000000L);

            return id;
        }

        public static TagLib.File OpenMetaFile(String name, Stream stream)
        {
            // The abstraction hands TagLib the same stream for reading and writing and never
            // closes it, so the stream stays with the caller.
            StreamFileAbstraction file = new StreamFileAbstraction(name, stream);

            try
            {
                // Any exception from TagLib.File.Create, including an unsupported format, is
                // logged and turned into a null result, so callers must check for null.
                return TagLib.File.Create(file);
            }
            catch (Exception ex)
            {
                ZALRELIN.Common.Loger.WriteLine(StringTable.ReadString(0x364a) + ex.Message, ZALRELIN.Common.LogLevel.Error);
                return null;
            }
        }

        #endregion

        #region String to Enum

        public static String GetKindName(String kind, bool longName)
        {
            // ToLower throws on a null kind, so that case surfaces as NullReferenceException
            // rather than the ArgumentException at the end.
            String key = kind.ToLower();
            if (key != null)
            {
                if (kindNameMap == null)
                {
                    // Nine keys map to seven indices: two keys lead to 0 and two lead to 2.
                    // Dictionary.Add throws if two of these table strings are equal.
                    Dictionary<String, int> map = new Dictionary<String, int>(9);
                    map.Add(StringTable.ReadString(1896), 0);
                    map.Add(StringTable.ReadString(1905), 0);
                    map.Add(StringTable.ReadString(1923), 1);
                    map.Add(StringTable.ReadString(1950), 2);
                    map.Add(StringTable.ReadString(1932), 2);
                    map.Add(StringTable.ReadString(1968), 3);
                    map.Add(StringTable.ReadString(1977), 4);
                    map.Add(StringTable.ReadString(1986), 5);
                    map.Add(StringTable.ReadString(1959), 6);
                    kindNameMap = map;
                }
                int index;
                // The lookup uses the dictionary's default case-sensitive comparer on the
                // lowercased kind.
                if (kindNameMap.TryGetValue(key, out index))
                {
                    switch (index)
                    {
                        case 0:
                            {
                                if (longName)
                                {
                                    return StringTable.ReadString(67709);
                                }
                                return StringTable.ReadString(67744);
                            }
                        case 1:
                            {
                                if (longName)
                                {
                                    return StringTable.ReadString(67767);
                                }
                                return StringTable.ReadString(67798);
                            }
                        case 2:
                            {
                                if (longName)
                                {
                                    return StringTable.ReadString(67817);
                                }
                                return StringTable.ReadString(67846);
                            }
                        case 3:
                            {
                                if (longName)
                                {
                                    return StringTable.ReadString(67863);
                                }
                                return StringTable.ReadString(67892);
                            }
                        // Indices 4 and 5 return one string each whether or not longName is set,
                        // and the same strings the one-argument overload returns.
                        case 4: return StringTable.ReadString(2098);
                        case 5: return StringTable.ReadString(2115);
                        case 6:
                            {
                                if (longName)
                                {
                                    return StringTable.ReadString(67909);
                                }
                                return StringTable.ReadString(67940);
                            }
                    }
                }
            }

            // Any kind missing from the map ends here, with the kind as passed, not lowercased,
            // appended to the message.
            throw new ArgumentException(StringTable.ReadString(0x846) + (String)kind);
        }

        public static String GetKindName(String kind)
        {
            String key = kind.ToLower();
            if (key != null)
            {
                // Same nine keys and indices as the long-name table, cached separately, so each
                // overload builds its own dictionary once.
                if (shortKindNameMap == null)
                {
                    Dictionary<String, int> map = new Dictionary<String, int>(9);
                    map.Add(StringTable.ReadString(1896), 0);
                    map.Add(StringTable.ReadString(1905), 0);
                    map.Add(StringTable.ReadString(1923), 1);
                    map.Add(StringTable.ReadString(1950), 2);
                    map.Add(StringTable.ReadString(1932), 2);
                    map.Add(StringTable.ReadString(1968), 3);
                    map.Add(StringTable.ReadString(1977), 4);
                    map.Add(StringTable.ReadString(1986), 5);
                    map.Add(StringTable.ReadString(1959), 6);
                    shortKindNameMap = map;
                }
                int index;
                if (shortKindNameMap.TryGetValue(key, out index))
                {
                    switch (index)
                    {
                        // Each index has a single name here.
                        case 0: return StringTable.ReadString(67959);
                        case 1: return StringTable.ReadString(67972);
                        case 2: return StringTable.ReadString(67981);
                        case 3: return StringTable.ReadString(67988);
                        case 4: return StringTable.ReadString(2098);
                        case 5: return StringTable.ReadString(2115);
                        case 6: return StringTable.ReadString(67995);
                    }
                }
            }
            throw new ArgumentException(StringTable.ReadString(0x846) + (String)kind);
        }

        #endregion

        public static void StartTiming(Stopwatch watch)
        {
        }

        public static void LogTiming(Stopwatch watch, String message)
        {
        }
    }
    #endregion
}
