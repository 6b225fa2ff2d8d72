/*
 * Static conversion helpers shared by the library code. The date functions turn second counts into
 * DateTime values and back against fixed bases in 1904, 1970 and 2001, each treating a count of 0
 * and DateTime.MinValue as the same empty date. The hex and signature functions move between
 * bytes, four-letter tags and text. The rest compare byte arrays, check a major version number and
 * make random 64-bit ids.
 */
using System;
using System.Text;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Globalization;

namespace Syromex.iTunes
{
    public static partial class Util
    {
        /// <summary>
        /// 获取指定时间的UTC字符串
        /// </summary>
        /// <param name="datetime">时间</param>
        /// <returns>UTC时间字符串</returns>
        public static string GetUTCDateTimeStr(DateTime datetime)
        {
            // MinValue means no date and gives an empty string; any other time is turned to UTC
            // and printed with the invariant culture in year-month-day, T, hour:minute:second, Z
            // form.
            if (datetime != DateTime.MinValue)
                return datetime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
            else
                return string.Empty;
        }

        /// <summary>
        /// 获取任意的16位唯一值
        /// </summary>
        /// <returns>16位值</returns>
        public static ulong GenerateRandomLongId()
        {
            // The Random is seeded from the hash of a new Guid, and each of the eight rounds adds
            // a value from 0 to 255 to the total and then shifts it left by 8.
            Guid g = Guid.NewGuid();
            Random rand = new Random(g.GetHashCode());
            ulong result = 0;

            for (int i = 0; i < 8; i++)
            {
                result += (ulong)(rand.Next(0x7fffffff) % 0x100);
                result <<= 8;
            }
            return result;
        }

        #region 字符串的转换

        /// <summary>
        /// c0|(c1<<8)|(c2<<16)|(c3<<24)
        /// </summary>
        public static uint MakeFourCC(char ch0, char ch1, char ch2, char ch3)
        {
            // The first character goes into the lowest byte, so "abcd" gives 0x64636261, with 'a'
            // (0x61) in bits 0 to 7.
            uint result = (uint)(
                Convert.ToUInt32(ch0) | (Convert.ToUInt32(ch1) << 8) | (Convert.ToUInt32(ch2) << 16) | (Convert.ToUInt32(ch3) << 24));
            return result;
        }

        /// <summary>
        /// 标题字符串整型化，相互转成相对应的值(如："itrp"--〉0x6974 7270)
        /// </summary>
        public static uint MakeFourCC(string fourCCStr)
        {
            // Null or empty input gives 0, a three-letter tag is padded with a space as its fourth
            // character, and any other length also gives 0.
            if (string.IsNullOrEmpty(fourCCStr))
            {
                return 0;
            }

            if (fourCCStr.Length == 4)
            {
                return MakeFourCC(fourCCStr[0], fourCCStr[1], fourCCStr[2], fourCCStr[3]);
            }

            if (fourCCStr.Length == 3)
            {
                return MakeFourCC(fourCCStr[0], fourCCStr[1], fourCCStr[2], ' ');
            }

            return 0;
        }
        #endregion

        #region 字节的比较
        /// <summary>
        /// 字节的比较
        /// </summary>
        /// <param name="b1">待比较的字节数据</param>
        /// <param name="b2">待比较的字节数据</param>
        /// <returns>true为相同,false为不同</returns>
        public static bool BytesCompare(byte[] b1, byte[] b2)
        {
            // Two null arrays still compare as unequal, since either one being null returns false;
            // arrays of different length return false before any byte is read.
            if (b1 == null || b2 == null)
            {
                return false;
            }
            if (b1.Length != b2.Length)
            {
                return false;
            }
            for (int count = 0; count < b1.Length; count++)
            {
                if (b1[count] != b2[count])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsAtLeast(string fullVersion, int majorVersion)
        {
            // Only the text before the first dot is parsed, so "12.5.1" checked against 11 gives
            // 12 >= 11, which is true; with no dot the whole string is parsed, and text that isn't
            // a number returns false.
            int versionSeparator = fullVersion.IndexOf('.');
            if (versionSeparator < 0)
            {
                versionSeparator = fullVersion.Length;
            }

            try
            {
                return int.Parse(fullVersion.Substring(0, versionSeparator)) >= majorVersion;
            }
            catch (System.FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// 整数类型字符串化
        /// </summary>
        public static string IntToString(int tag)
        {
            char[] arr = new char[4];

            for (int i = 0; i < 4; i++)
            {
                // Highest byte first, one char per byte, so 0x686F686D becomes "hohm".
                arr[i] = (char)((tag >> (3 - i) * 8) & 0xFF);
            }

            return new string(arr);
        }
        #endregion

        #region 切分字符串流

        /// <summary>
        /// 块标记
        /// </summary>
        public static string ReadSignature(byte[] buffer, int offset, Endian endian)
        {
            // Reads four bytes as an int in the given byte order, then ToBytes turns the int back
            // into bytes that are decoded as ASCII; WriteSignature runs the same steps in reverse.
            int value = EndianAwareBinaryReader.ReadInt32(buffer, offset, endian);
            string signature = Encoding.ASCII.GetString(ToBytes(value));

            return signature;
        }

        /// <summary>
        /// 写标签
        /// </summary>
        public static void WriteSignature(byte[] buffer, int offset, string signature, Endian endian)
        {
            byte[] signatureBytes = Encoding.ASCII.GetBytes(signature);
            int value = ToInt32(signatureBytes, 0);
            EndianAwareBinaryWriter.WriteInt(buffer, offset, value, endian);
        }

        public static string ReadSignature(BinaryReader reader)
        {
            // BinaryReader.ReadInt32 always reads little-endian, so this overload offers no
            // byte-order choice.
            int value = reader.ReadInt32();
            string signature = Encoding.ASCII.GetString(ToBytes(value));

            return signature;
        }

        public static void WriteSignature(BinaryWriter writer, string signature)
        {
            byte[] signatureBytes = Encoding.ASCII.GetBytes(signature);
            int value = ToInt32(signatureBytes, 0);
            // BinaryWriter.Write(int) always writes little-endian.
            writer.Write(value);
        }

        /// <summary>
        /// 转成字符型的标签(如"hohm",表示正常的项目数据块)
        /// </summary>
        public static string IntToString(uint tag)
        {
            // Same highest-byte-first order as the int overload; with an unsigned tag the shift
            // brings in no sign bits.
            char[] chars = new char[4];

            for (int i = 0; i < 4; i++)
            {
                chars[i] = (char)((tag >> (3 - i) * 8) & 0xFF);
            }

            return new string(chars);
        }
        #endregion

        #region bytes与字符串、整型的转换

        /// <summary>
        /// ByteToHexString：根据 byte 填充一个 char 数组，然后转换为一个 String 对象
        /// </summary>
        /// <param name="value">字节数组</param>
        /// <param name="startIndex">子数据的初始的位置</param>
        /// <param name="length">子数据的长度</param>
        /// <returns>结果字符串. String.Empty if bytes is of length 0</returns>
        public static string BytesToHexString(byte[] value, int startIndex, int length)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            int byteArrayLength = value.Length;

            // A startIndex equal to the array length is allowed only when both are 0, which lets
            // an empty array with length 0 reach the empty-string return.
            if (startIndex < 0 || ((startIndex >= byteArrayLength) && (startIndex > 0)))
            {
                throw new ArgumentOutOfRangeException("startIndex", "statIndex cannot be out of range");
            }

            int retVaLength = length;
            if (retVaLength < 0)
            {
                throw new ArgumentOutOfRangeException("count", "count cannot be out of range");
            }
            // overflow and wrap around conditions
            if (startIndex > byteArrayLength - retVaLength)
            {
                throw new ArgumentException("startIndex and count cannot access the whole array. You can either decrease the startIndex or the count");
            }
            if (retVaLength == 0)
            {
                return string.Empty;
            }

            // Keeps length small enough that doubling it for the char buffer stays within int
            // range.
            if (retVaLength > Int32.MaxValue / 3)
            {
                throw new ArgumentOutOfRangeException("count", "length cannot be out of range");
            }

            var arrayLength = retVaLength * 2;
            char[] retVa = new char[arrayLength];

            int j = 0;
            // Each byte yields two chars, high nibble first, so 0x3C becomes '3' then 'C'; i walks
            // the source one byte at a time while j walks the output two chars at a time.
            for (int i = startIndex; j < arrayLength; i++, j += 2)
            {
                byte datavalue = value[i];
                retVa[j] = IntToBase16Char(datavalue / 16);
                retVa[j + 1] = IntToBase16Char(datavalue % 16);
            }

            return new string(retVa, 0, retVa.Length);
        }

        /// <summary>
        /// 整型转WCHAR类型
        /// </summary>
        private static char IntToBase16Char(int value)
        {
            /* Convert 10 - 15 to A - F
                * value + 'A' - 10
                * Convert 0 - 9 to 0 - 9
                * value + '0'
                */
            if (value < 10)
                return (char)(value + '0');
            else
                return (char)(value + 'A' - 10);

        }

        /// <summary>
        /// 根据指定的内容获取对应数据的字节流
        /// </summary>
        public static byte[] StringToHexBytes(string hexString)
        {
            // Spaces are removed first, so "0A 1B" is read as 0A1B and yields bytes 0x0A and 0x1B,
            // with each pair of remaining characters parsed in base 16.
            hexString = hexString.Replace(" ", string.Empty);

            if (hexString.Length % 2 != 0)
            {
                hexString += " ";
            }

            byte[] data = new byte[hexString.Length / 2];

            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }

            return data;
        }

        /// <summary>
        /// 字节转为字符
        /// </summary>
        public static string ByteToHexStr(byte value)
        {
            // X2 gives two uppercase digits, so 10 becomes "0A".
            return value.ToString("X2");
        }
        #endregion

        #region 时间类
        /// <summary>
        /// 根据秒获取时间(大于1000000000按1970年基准，否则按2001年基准)
        /// </summary>
        public static DateTime SmartToDateTime(Int64 seconds)
        {
            // Counts above 1000000000 use the 1970 base and all others use the 2001 base, so
            // exactly 1000000000 goes to DateTimeFrom2001.
            if (seconds > 1000000000)
            {
                return DateTimeFrom1970(seconds);
            }
            else
            {
                return DateTimeFrom2001(seconds);
            }
        }

        /// <summary>
        /// 根据秒获取时间(1904年基准时间计算)
        /// </summary>
        public static DateTime DateTimeFrom1904(Int64 seconds, DateTimeKind dateKind)
        {
            // 0 stands for no date and returns MinValue rather than the base moment itself; the
            // base carries the Kind the caller passes in.
            if (seconds == 0)
            {
                return DateTime.MinValue;
            }

            DateTime refTime = new DateTime(1904, 1, 1, 0, 0, 0, 0, CultureInfo.InvariantCulture.Calendar, dateKind);

            try
            {
                return refTime.AddSeconds(seconds);
            }
            catch (Exception)
            {
                return refTime.AddSeconds(seconds);
            }
        }

        /// <summary>
        /// 根据时间计算秒(1904年基准时间计算)
        /// </summary>
        public static Int64 DateTimeTo1904(DateTime time)
        {
            if (time == DateTime.MinValue)
            {
                return 0;
            }

            // The base has Unspecified Kind and DateTime subtraction ignores Kind, so the caller
            // must pass a time already in the zone the count should use, as the LibraryHelper
            // writers do; the cast drops fractional seconds.
            DateTime refTime = new DateTime(1904, 1, 1, 0, 0, 0, CultureInfo.InvariantCulture.Calendar);

            try
            {
                TimeSpan t = time.Subtract(refTime);

                return (Int64)t.TotalSeconds;
            }
            catch (Exception)
            {
                return (Int64)time.Subtract(refTime).TotalSeconds;
            }
        }

        /// <summary>
        /// 根据秒获取时间(1970年基准时间计算)
        /// </summary>
        public static DateTime DateTimeFrom1970(Int64 seconds)
        {
            // 0 gives MinValue; any other count is added as seconds to the start of 1970, and
            // AddSeconds throws if the result falls outside DateTime's range.
            if (seconds == 0)
            {
                return DateTime.MinValue;
            }

            DateTime refTime = new DateTime(1970, 1, 1, 0, 0, 0, CultureInfo.InvariantCulture.Calendar);

            try
            {
                return refTime.AddSeconds(seconds);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据时间计算秒(1970年基准时间计算)
        /// </summary>
        public static Int64 DateTimeTo1970(DateTime time)
        {
            // MinValue gives 0 so it reads back as MinValue, and the cast drops fractional
            // seconds.
            if (time == DateTime.MinValue)
            {
                return 0;
            }

            DateTime refTime = new DateTime(1970, 1, 1, 0, 0, 0, CultureInfo.InvariantCulture.Calendar);

            try
            {
                TimeSpan t = time.Subtract(refTime);

                return (Int64)t.TotalSeconds;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据秒获取时间(2001年基准时间计算)
        /// </summary>
        public static DateTime DateTimeFrom2001(Int64 seconds)
        {
            try
            {
                if (seconds == 0)
                {
                    return DateTime.MinValue;
                }

                // The 2001 base is set at 08:00, and DateTimeTo2001 uses that same base, so
                // converting a count to a date and back keeps the count.
                DateTime refTime = new DateTime(2001, 1, 1, 8, 0, 0, CultureInfo.InvariantCulture.Calendar);

                // Counts above 1000000000 are reduced by that amount first, so 1000000060 lands 60
                // seconds after the base.
                if (seconds > 1000000000)
                {
                    seconds -= 1000000000;
                }

                return refTime.AddSeconds(seconds);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 根据时间计算秒(2001年基准时间计算)
        /// </summary>
        public static Int64 DateTimeTo2001(DateTime time)
        {
            try
            {
                if (time == DateTime.MinValue)
                {
                    return 0;
                }

                // Same 08:00 base as DateTimeFrom2001, and MinValue maps to 0 as in the other
                // writers.
                DateTime refTime = new DateTime(2001, 1, 1, 8, 0, 0, CultureInfo.InvariantCulture.Calendar);

                return (Int64)time.Subtract(refTime).TotalSeconds;
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }
}
