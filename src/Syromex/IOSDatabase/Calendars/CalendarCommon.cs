/*
 * Converts calendar repeat rules between a numeric frequency column, the "org.gregorian.*"
 * frequency strings and CalendarEventRepeatType, and decodes URL-escaped text. The numeric and
 * string readers both produce an enum value. The two writers turn that value back, dropping any
 * detail the target form cannot hold. UrlDecode walks the input once and feeds a private
 * UrlDecodeBuffer: escaped %XX bytes and 7-bit characters collect as bytes, while %uXXXX escapes
 * and wider characters go in as characters. Pending bytes are decoded with the caller's encoding
 * whenever a character arrives or the string is built, so a multi-byte sequence split over several
 * %XX escapes decodes as one character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZALRELIN.Device;

namespace Syromex.IOSDatabase.Calendars
{
    public class CalendarCommon
    {
        /// <summary>
        /// Lowercase three-letter day names. The string overload lowercases each given day before
        /// checking it against this list.
        /// </summary>
        public static string[] WORKINGDAYS = new string[] { "mon", "tue", "wed", "thu", "fri" };
        public const string CALENDARDB = "Calendar.sqlitedb";
        public const string EXTRASDB = "Extras.db";
        /// <summary>
        /// Maps the numeric frequency column to a repeat type; any value outside 1 to 4 gives None.
        /// Interval and specifier only matter for frequency 2.
        /// </summary>
        public static CalendarEventRepeatType GetCalendarEventRepeatType(int frequencyValue, int interval = 1, string specifier = "")
        {
            CalendarEventRepeatType repeat = CalendarEventRepeatType.None;
            switch (frequencyValue)
            {
                case 1:
                    repeat = CalendarEventRepeatType.EveryDay;
                    break;
                case 2:
                    // Interval 2 wins over the specifier, so a weekly rule with interval 2 is
                    // EveryTwoWeeks even when specifier is "monthlyday".
                    if (interval == 2)
                    {
                        repeat = CalendarEventRepeatType.EveryTwoWeeks;
                    }
                    else if (specifier == "monthlyday")
                    {
                        // With any interval other than 2, the "monthlyday" specifier gives
                        // EveryWorkingDay; for example, interval 1 with "monthlyday" gives
                        // EveryWorkingDay.
                        repeat = CalendarEventRepeatType.EveryWorkingDay;
                    }
                    else
                    {
                        // Any other specifier with any interval other than 2 gives EveryWeek, so
                        // interval 3 with an empty specifier is EveryWeek too.
                        repeat = CalendarEventRepeatType.EveryWeek;
                    }
                    break;
                case 3:
                    repeat = CalendarEventRepeatType.EveryMonth;
                    break;
                case 4:
                    repeat = CalendarEventRepeatType.EveryYear;
                    break;
                default:
                    repeat = CalendarEventRepeatType.None;
                    break;
            }
            return repeat;
        }

        /// <summary>
        /// Maps the string frequency form to a repeat type; a null or unknown frequency gives None.
        /// </summary>
        public static CalendarEventRepeatType GetCalendarEventRepeatType(string frequency, int interval = 1, string[] days = null, int[] daysfreq = null)
        {
            CalendarEventRepeatType repeat = CalendarEventRepeatType.None;
            if (frequency != null)
            {
                switch (frequency)
                {
                    case "org.gregorian.Day":
                        repeat = CalendarEventRepeatType.EveryDay;
                        break;
                    case "org.gregorian.Week":
                        // Weekly rules with an interval other than 1 or 2 keep None.
                        if (interval == 2)
                        {
                            repeat = CalendarEventRepeatType.EveryTwoWeeks;
                        }
                        else if (interval == 1)
                        {
                            // EveryWorkingDay needs exactly five days, all of them in WORKINGDAYS,
                            // and five day frequencies. Five days that include a weekend day give
                            // None, not EveryWeek; any other count of days gives EveryWeek.
                            if (days != null && days.Length == 5 && daysfreq != null && daysfreq.Length == 5)
                            {
                                bool weekday = true;
                                List<string> workdaylist = new List<string>(WORKINGDAYS);
                                foreach (var t in days)
                                {
                                    // Matching ignores case, so "MON" passes. Only membership is
                                    // checked, so five copies of "mon" also give EveryWorkingDay.
                                    // The contents of daysfreq are never read, only its length.
                                    if (!workdaylist.Contains(t.ToLower()))
                                    {
                                        weekday = false;
                                        break;
                                    }
                                }

                                if (weekday)
                                {
                                    repeat = CalendarEventRepeatType.EveryWorkingDay;
                                }
                            }
                            else
                            {
                                repeat = CalendarEventRepeatType.EveryWeek;
                            }
                        }
                        break;
                    case "org.gregorian.Month":
                        repeat = CalendarEventRepeatType.EveryMonth;
                        break;
                    case "org.gregorian.Year":
                        repeat = CalendarEventRepeatType.EveryYear;
                        break;
                    default:
                        repeat = CalendarEventRepeatType.None;
                        break;
                }
            }
            else
            {
                repeat = CalendarEventRepeatType.None;
            }
            return repeat;
        }

        /// <summary>
        /// EveryWorkingDay is absent here, so it maps to 0 just like None. The numeric form
        /// therefore cannot round-trip it, while the string form can.
        /// </summary>
        public static int GetCalendarEventRepeatTypeValue(CalendarEventRepeatType repeat)
        {
            int repeatType = 0;
            switch (repeat)
            {
                case CalendarEventRepeatType.EveryDay:
                    repeatType = 1;
                    break;
                case CalendarEventRepeatType.EveryWeek:
                // Both weekly kinds share 2, so reading the value back needs the interval as well:
                // the numeric overload gives EveryTwoWeeks only when interval is 2.
                case CalendarEventRepeatType.EveryTwoWeeks:
                    repeatType = 2;
                    break;
                case CalendarEventRepeatType.EveryMonth:
                    repeatType = 3;
                    break;
                case CalendarEventRepeatType.EveryYear:
                    repeatType = 4;
                    break;
                default:
                    repeatType = 0;
                    break;
            }
            return repeatType;
        }

        /// <summary>
        /// EveryWeek, EveryTwoWeeks and EveryWorkingDay all give the Week string, and the string
        /// overload tells them apart only from the interval and day list. None and any unlisted
        /// value give an empty string.
        /// </summary>
        public static string GetCalendarEventRepeatString(CalendarEventRepeatType repeat)
        {
            string repeatString = string.Empty;
            switch (repeat)
            {
                case CalendarEventRepeatType.EveryDay:
                    repeatString = "org.gregorian.Day";
                    break;
                case CalendarEventRepeatType.EveryWeek:
                case CalendarEventRepeatType.EveryWorkingDay:
                case CalendarEventRepeatType.EveryTwoWeeks:
                    repeatString = "org.gregorian.Week";
                    break;
                case CalendarEventRepeatType.EveryMonth:
                    repeatString = "org.gregorian.Month";
                    break;
                case CalendarEventRepeatType.EveryYear:
                    repeatString = "org.gregorian.Year";
                    break;
                default:
                    repeatString = string.Empty;
                    break;
            }
            return repeatString;
        }

        /// <summary>
        /// Returns the value of one hex digit in either case, so 'B' gives 11. Any other character
        /// gives -1, which lets callers reject the escape.
        /// </summary>
        private static int Convert(char c)
        {
            if ((c >= '0') && (c <= '9'))
                return c - '0';

            else if ((c >= 'a') && (c <= 'f'))
                return (c - 'a') + 10;

            else if ((c >= 'A') && (c <= 'F'))
                return (c - 'A') + 10;

            else
                return -1;
        }

        public static string UrlDecode(string encodeStr, System.Text.Encoding encoding)
        {
            // A null or empty input is returned unchanged, not as an empty decoded string.
            if (string.IsNullOrEmpty(encodeStr))
            {
                return encodeStr;
            }
            int length = encodeStr.Length;
            // Both buffers are sized to the input length, since each input character adds at most
            // one byte or one character.
            UrlDecodeBuffer decoder = new UrlDecodeBuffer(length, encoding);
            for (int i = 0; i < length; i++)
            {
                char ch = encodeStr[i];

                // The space made from '+' still goes through the 7-bit check below, so it is added
                // as a byte.
                if (ch == '+')
                    ch = ' ';

                else if ((ch == '%') && (i < length - 2))
                {
                    // An escape needs at least two characters after '%'. A '%' nearer the end
                    // falls through and is kept as a literal.
                    int h1, h2, h3, h4;
                    // The %u form needs four more characters after 'u'. When they are missing, the
                    // else branch runs and Convert('u') returns -1, so the '%' is kept as a
                    // literal. For example, "%u4E2D" gives the digits 4, 14, 2 and 13 and the
                    // character 0x4E2D, and i skips the five consumed characters.
                    if (encodeStr[i + 1] == 'u' && i < length - 5)
                    {
                        h1 = Convert(encodeStr[i + 2]); // the first hex digit 
                        h2 = Convert(encodeStr[i + 3]); // the second hex digit 
                        h3 = Convert(encodeStr[i + 4]); // the third hex digit 
                        h4 = Convert(encodeStr[i + 5]); // the fourth hex digit 
                        if (h1 >= 0 && h2 >= 0 && h3 >= 0 && h4 >= 0)
                        {
                            ch = (char)((h1 << 12) | (h2 << 8) | (h3 << 4) | h4);
                            i += 5;
                            decoder.AddChar(ch);
                            continue;
                        }
                    }
                    else
                    {
                        h1 = Convert(encodeStr[i + 1]); // the first hex digit 
                        h2 = Convert(encodeStr[i + 2]); // the second hex digit 
                        // For example, "%41" gives 4 and 1, so the byte is 0x41. If either digit
                        // is not hex, the '%' falls through and is added as an ordinary character.
                        if (h1 >= 0 && h2 >= 0)
                        {
                            byte b = (byte)((h1 << 4) | h2);
                            i += 2;
                            decoder.AddByte(b);
                            continue;
                        }
                    }
                }

                // A character below 0x80 goes in as a byte so it stays in order with nearby
                // escaped bytes that may form one multi-byte sequence. Anything wider is added as
                // a character, which first flushes the pending bytes.
                if ((ch & 0xFF80) == 0)
                    decoder.AddByte((byte)ch); // 7 bit have to go as bytes because of Unicode 
                else
                    decoder.AddChar(ch);
            }

            return decoder.BuildString();
        }

        /// <summary>
        /// Collects output in two stages. Undecoded bytes wait in _byteBuffer, which is created on
        /// the first byte, and decoded text grows in _charBuffer. Bytes are only pending since the
        /// last character added, which keeps the output in input order.
        /// </summary>
        private class UrlDecodeBuffer
        {
            private int _bufferSize;
            private byte[] _byteBuffer;
            private char[] _charBuffer;
            private Encoding _encoding;
            private int numBytes;
            private int numChars;

            internal UrlDecodeBuffer(int bufferSize, Encoding encoding)
            {
                this._bufferSize = bufferSize;
                this._encoding = encoding;
                this._charBuffer = new char[bufferSize];
            }

            internal void AddByte(byte b)
            {
                if (this._byteBuffer == null)
                {
                    this._byteBuffer = new byte[this._bufferSize];
                }
                this._byteBuffer[this.numBytes++] = b;
            }

            internal void AddChar(char ch)
            {
                // Pending bytes are decoded before this character is stored; otherwise they would
                // end up after it.
                if (this.numBytes > 0)
                {
                    this.FlushBytes();
                }
                this._charBuffer[this.numChars++] = ch;
            }

            private void FlushBytes()
            {
                if (this.numBytes > 0)
                {
                    // GetChars writes the decoded text straight after the characters already
                    // stored and returns how many it wrote, which advances numChars. Resetting
                    // numBytes lets the byte buffer be reused from the start.
                    this.numChars += this._encoding.GetChars(this._byteBuffer, 0, this.numBytes, this._charBuffer, this.numChars);
                    this.numBytes = 0;
                }
            }

            internal string BuildString()
            {
                // Bytes still pending at the end, for example when the input ends with an escape,
                // are decoded here before the string is made.
                if (this.numBytes > 0)
                {
                    this.FlushBytes();
                }
                if (this.numChars > 0)
                {
                    return new string(this._charBuffer, 0, this.numChars);
                }
                return string.Empty;
            }
        }
    }
}
