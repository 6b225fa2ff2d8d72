/*
 * Reads typed values from DataRow columns, turning database nulls and failed conversions into
 * fixed fallback values and logging each conversion error. It also declares a native call that
 * returns a backup path as an out string.
 */
namespace ZALRELIN.Device.BlackBerry
{
    using System;
    using System.Data;
    using System.Runtime.InteropServices;
    using DeviceSync;
    using ZALRELIN.Common;

    public static class BBS10Util
    {
        /// <summary>
        /// The out parameter is marshalled as a BSTR into a managed string; the int return value is
        /// passed back unchanged.
        /// </summary>
        [DllImport("iMobileDevice.dylib", ExactSpelling=true)]
        public static extern int GetBerryBackupPath([MarshalAs(UnmanagedType.BStr)] out string outPath);

        /// <summary>
        /// int.MinValue marks both a DBNull value and a failed conversion, so callers cannot tell
        /// the two apart; a column name the row lacks makes row[name] throw outside the try, which
        /// is not caught here.
        /// </summary>
        public static int SafeGetInt(DataRow row, string name)
        {
            int result = 0;
            object o = row[name];
            if (o is DBNull == false)
            {
                try
                {
                    // Convert.ToInt32 rounds fractions to the nearest even number, so 3.7 gives 4
                    // and 2.5 gives 2; text such as "abc" throws and becomes int.MinValue.
                    result = Convert.ToInt32(o);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format(ResourceStrings.GetResourceString(25000), ex.Message), LogLevel.Error);
                    result = int.MinValue;
                }
            }
            else
            {
                result = int.MinValue;
            }
            return result;
        }

        /// <summary>
        /// Same rules as SafeGetInt with long.MinValue as the marker; a value outside the long
        /// range throws OverflowException, which is logged and mapped to that marker.
        /// </summary>
        public static long SafeGetLong(DataRow row, string name)
        {
            long result = 0L;
            object o = row[name];
            if (o is DBNull == false)
            {
                try
                {
                    result = Convert.ToInt64(o);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format(ResourceStrings.GetResourceString(25041), ex.Message), LogLevel.Error);
                    result = long.MinValue;
                }
            }
            else
            {
                result = long.MinValue;
            }
            return result;
        }

        /// <summary>
        /// A DBNull value and a failed conversion both return false, which looks the same as a
        /// stored false.
        /// </summary>
        public static bool SafeGetBoolean(DataRow row, string name)
        {
            bool result = false;
            object o = row[name];
            if (o is DBNull == false)
            {
                try
                {
                    result = Convert.ToBoolean(o);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format(ResourceStrings.GetResourceString(25084), ex.Message), LogLevel.Error);
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// DBNull and conversion errors return an empty string rather than null.
        /// </summary>
        public static string SafeGetStr(DataRow row, string name)
        {
            string result = string.Empty;
            object o = row[name];
            if (o is DBNull == false)
            {
                try
                {
                    result = Convert.ToString(o);
                }
                catch (Exception ex)
                {
                    Loger.WriteLine(string.Format(ResourceStrings.GetResourceString(25133), ex.Message), LogLevel.Error);
                    result = string.Empty;
                }
            }
            return result;
        }
    }
}
