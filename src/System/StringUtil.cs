/*
 * Collects independent static string helpers for case conversion, joining, newline handling,
 * reading unmanaged UTF-8 and detecting East Asian text. No state is shared. The only internal
 * chain is NormalizeNewLine calling ReplaceNewLine. A few literals, such as an exception parameter
 * name and a newline sequence, are fetched from HiddenStrings by number. Most helpers return a
 * fixed result for null input instead of throwing, but Join, Contains and ReplaceNewLine can
 * throw.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using A;

namespace System
{
    [VSK]
    public static partial class StringUtils
    {
        #region 大小写

        /// <summary>
        /// 转为大写
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [VSK]
        public static string SafeToUpper(string str)
        {
            // ToUpper and ToLower use the current culture, so results for some letters depend on
            // the thread culture; null passes through unchanged.
            if (str != null)
                return str.ToUpper();
            return str;
        }

        /// <summary>
        /// 转为小写
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [VSK]
        public static string SafeToLower(string str)
        {
            if (str != null)
                return str.ToLower();
            return str;
        }
        #endregion

        /// <summary>
        /// 验证是空白字符的方法
        /// </summary>
        /// <param name="value"></param>
        /// <returns>返回true 表示为null或全部是空白字符</returns>
        [VSK]
        public static bool IsNullOrWhiteSpace(string value)
        {
            // Null and the empty string both return true, because the loop never runs for an empty
            // string.
            if (value != null)
            {
                for (int i = 0; i < value.Length; ++i)
                {
                    if (!char.IsWhiteSpace(value[i]))
                        return false;
                }
            }
            return true;
        }

        #region 字符截串

        /// <summary>
        /// 类似于 1,aa,3,4的实现
        /// </summary>
        /// <param name="separator"></param>
        /// <param name="args"></param>
        /// <returns>中间使用separator拼接的args数组中对象的字符串</returns>
        public static string Join(string separator, params object[] args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(HiddenStrings.GetString(5576));
            }
            // A null first element returns an empty string even when later elements are not null,
            // so Join(",", null, 2) gives an empty string; passing a null array itself throws
            // above.
            if (args.Length == 0 || args[0] == null)
            {
                return string.Empty;
            }
            if (separator == null)
            {
                separator = string.Empty;
            }
            StringBuilder stringBuilder = new StringBuilder();
            string str = args[0].ToString();
            if (str != null)
            {
                stringBuilder.Append(str);
            }
            // The separator is written before every later element even when that element is null,
            // so Join(",", 1, null, 3) gives "1,,3".
            for (int i = 1; i < args.Length; ++i)
            {
                stringBuilder.Append(separator);
                if (args[i] != null)
                {
                    str = args[i].ToString();
                    if (str != null)
                    {
                        stringBuilder.Append(str);
                    }
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 类似于 1,aa,3,4的实现
        /// </summary>
        /// <param name="separator"></param>
        /// <param name="values"></param>
        /// <returns>中间使用separator拼接的values中对象的字符串</returns>
        public static string Join<T>(string separator, IEnumerable<T> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(HiddenStrings.GetString(5576));
            }
            if (separator == null)
            {
                separator = string.Empty;
            }
            // The using block disposes the enumerator on every return path, including the early
            // return for an empty sequence.
            using (IEnumerator<T> enumerator = values.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    return string.Empty;
                }
                StringBuilder stringBuilder = new StringBuilder();
                // Casting to object lets the null test compile for an unconstrained T; value-type
                // elements are never null. A null first element is skipped but the separators
                // still follow, so [null, "a"] gives ",a", unlike the params overload.
                if (((object)enumerator.Current) != null)
                {
                    T current = enumerator.Current;
                    string first = current.ToString();
                    if (first != null)
                    {
                        stringBuilder.Append(first);
                    }
                }
                while (enumerator.MoveNext())
                {
                    stringBuilder.Append(separator);
                    if (((object)enumerator.Current) != null)
                    {
                        string text = enumerator.Current.ToString();
                        if (text != null)
                        {
                            stringBuilder.Append(text);
                        }
                    }
                }
                return stringBuilder.ToString();
            }
        }
        #endregion


        public static unsafe string PtrToUtf8String(IntPtr ptr)
        {
            // IntPtr.Zero returns null. Otherwise the pointer must reference readable memory
            // ending in a zero byte, because the scan below stops only at that byte.
            if (ptr != IntPtr.Zero)
            {
                byte* start = (byte*)((void*)ptr);
                byte* end = start;
                while (*end != 0)
                {
                    end++;
                }
                // The count excludes the terminator: for three bytes followed by a zero byte, end
                // - start is 3 and exactly those three bytes are decoded as UTF-8.
                int byteCount = (int)(end - start);
                return new string((sbyte*)start, 0, byteCount, Encoding.UTF8);
            }
            return null;
        }

        /// <summary>
        /// 检查指定的字符是否存在范围中的数组
        /// </summary>
        /// <param name="c"></param>
        /// <param name="array"></param>
        /// <returns></returns>
        public static bool Contains(char c, char[] array)
        {
            // The array must be non-null, because foreach over a null array throws
            // NullReferenceException.
            foreach (char item in array)
            {
                if (c == item)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 检查两个字符串数组是否匹配
        /// </summary>
        /// <param name="arr1"></param>
        /// <param name="arr2"></param>
        /// <returns></returns>
        public static bool StringArrayEquals(string[] arr1, string[] arr2)
        {
            // Two null arrays compare as unequal, since both must be non-null and of equal length
            // before any element is checked.
            bool equal = arr1 != null && arr2 != null && arr1.Length == arr2.Length;
            if (equal)
            {
                for (int i = 0; i < arr1.Length; ++i)
                {
                    // string.Equals is ordinal and case-sensitive; the loop does not stop at the
                    // first mismatch and only keeps equal at false.
                    equal &= string.Equals(arr1[i], arr2[i]);
                }
            }
            return equal;
        }

        #region 字符串换行编码


        /// <summary>
        /// 使用系统默认的换行符format传入的数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [VSK]
        public static string NormalizeNewLine(string data)
        {
            // Every occurrence of the HiddenStrings sequence becomes Environment.NewLine.
            return StringUtils.ReplaceNewLine(data, HiddenStrings.GetString(5589));
        }

        /// <summary>
        /// 将传入的数据按照传入的换行符进行分行
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sourceNewline"></param>
        /// <returns></returns>
        [VSK]
        public static string ReplaceNewLine(string data, string sourceNewline)
        {
            // Null or empty data is returned as is; with non-empty data, a null or empty
            // sourceNewline makes String.Replace throw.
            if (!string.IsNullOrEmpty(data))
                return data.Replace(sourceNewline, Environment.NewLine);
            else
                return data;
        }

        /// <summary>
        /// 过滤掉控制字符，例如换行之类的
        /// </summary>
        /// <param name="str"></param>
        /// <param name="maxLength"></param>
        /// <returns></returns>
        [VSK]
        public static string RemoveControlChars(string str, int maxLength)
        {
            if (str != null)
            {
                // maxLength caps the characters kept, not the characters scanned, so "a\r\nbc"
                // with maxLength 2 keeps "ab"; a zero or negative maxLength yields an empty
                // string.
                StringBuilder stringBuilder = new StringBuilder(str.Length);
                int kept = 0;
                for (int i = 0; i < str.Length && kept < maxLength; ++i)
                {
                    if (!char.IsControl(str, i))
                    {
                        stringBuilder.Append(str, i, 1);
                        kept++;
                    }
                }
                return stringBuilder.ToString();
            }
            // Null input yields an empty string, not null.
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// 当前系统语言是否是东亚语言  一个简单实现
        /// </summary>
        /// <returns></returns>
        public static bool IsCJKCulture()
        {
            int lcid = System.Globalization.CultureInfo.CurrentCulture.LCID;

            // Only an exact LCID match counts, so any culture whose identifier is not listed
            // returns false.
            switch (lcid)
            {
                case 1041:
                case 1042:
                case 1028:
                case 1066:
                case 1105:
                case 2052:
                case 3076:
                case 4100:
                case 5124:
                case 66577:
                case 66578:
                case 133124:
                case 197636:
                    return true;
                default:
                    return false;
            }
        }

        #region 语言特点的检查

        /// <summary>
        /// 判断一个字符串是否含有中日韩文字
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [VSK]
        public static bool ContainsCJK(string str)
        {
            if(str!=null)
            foreach (char c in str)
            {
                // Values are UTF-16 code units. Surrogate units start at 55296, above every range
                // here, so characters outside the Basic Multilingual Plane never match.
                int code = (int)c;
                // The two inclusive ranges are the union of the ranges tested by ContainsJapanese
                // (2048 to 19967), ContainsChinese (19968 to 40891) and ContainsKorean (44032 to
                // 55295), so this returns true whenever any of those does.
                if ((code >= 2048 && code <= 40891) || (code >= 44032 && code <= 55295))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 判断字符串是否包含中文
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [VSK]
        public static bool ContainsChinese(string str)
        {
            if (str != null)
            foreach (char c in str)
            {
                int code = (int)c;
                if (code >= 19968 && code <= 40891)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 判断字符串是否包含日文（假名）
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [VSK]
        public static bool ContainsJapanese(string str)
        {
            if (str != null)
            foreach (char c in str)
            {
                int code = (int)c;
                // The upper bound is exclusive, so this range ends exactly where the
                // ContainsChinese range begins.
                if (code >= 2048 && code < 19968)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 判断字符串是否包含韩文
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [VSK]
        public static bool ContainsKorean(string str)
        {
            if (str != null)
                foreach (char c in str)
                {
                    int code = (int)c;
                    if (code >= 44032 && code <= 55295)
                        return true;
                }
            return false;
        }
        #endregion


        /// <summary>
        /// 转换到字符的数组
        /// </summary>
        /// <param name="str"></param>
        /// <param name="result"></param>
        [VSK]
        public static void ConvertTo(string str, out char[] result)
        {
            // Null input yields a null array, not an empty one; the int[] overload does the same.
            if (str != null)
                result = str.ToCharArray();
            else
                result = null;
        }

        /// <summary>
        /// 转换为整型的数组
        /// </summary>
        /// <param name="str"></param>
        /// <param name="result"></param>
        [VSK]
        public static void ConvertTo(string str, out int[] result)
        {
            if (str != null)
            {
                result = new int[str.Length];
                // Each element is the UTF-16 code unit value, so "AB" becomes {65, 66}.
                for (int i = 0; i < str.Length; ++i)
                    result[i] = str[i];
            }
            else
                result = null;
        }

        /// <summary>
        /// 转换为字符串
        /// </summary>
        /// <param name="str"></param>
        /// <param name="result"></param>
        [VSK]
        public static void ConvertTo(string str, out string result)
        {
            result = str;
        }

        /// <summary>
        /// 转换为byte数组
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        [VSK]
        public static byte[] GetBytes(string str)
        {
            return JTK.Z(str);
        }
    }
}
