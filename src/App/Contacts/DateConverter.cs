using System;
using System.Data;

namespace App.Contacts
{
    /// <summary>
    /// Reads the columns of the backup's databases: a missing or null column gives 0 or null;
    /// their dates count seconds from 2001 (Core Foundation's absolute time).
    /// </summary>
    internal static class DateConverter
    {
        public static int GetInt32(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row[column] is DBNull)
                return 0;
            return Convert.ToInt32(row[column]);
        }

        public static string GetString(DataRow row, string column)
        {
            if (!row.Table.Columns.Contains(column) || row[column] is DBNull)
                return null;
            return Convert.ToString(row[column]);
        }

        public static DateTime ConvertTimeStamp(double seconds)
        {
            return seconds.DateTimeFrom2001();
        }

        public static DateTime ToDateTime(double seconds)
        {
            return seconds.DateTimeFrom2001();
        }
    }

    /// <summary>
    /// Guids stored as 16 bytes in the order they are written (RFC 4122), as the photo library's
    /// uuid columns before iOS 8 hold them.
    /// </summary>
    internal static class GuidHelper
    {
        public static byte[] GetBytes(Guid guid)
        {
            byte[] bytes = guid.ToByteArray();
            Array.Reverse(bytes, 0, 4);
            Array.Reverse(bytes, 4, 2);
            Array.Reverse(bytes, 6, 2);
            return bytes;
        }

        public static Guid Parse(byte[] bytes)
        {
            if (bytes.Length != 16)
                return Guid.Empty;
            byte[] copy = (byte[])bytes.Clone();
            Array.Reverse(copy, 0, 4);
            Array.Reverse(copy, 4, 2);
            Array.Reverse(copy, 6, 2);
            return new Guid(copy);
        }
    }

    /// <summary>
    /// A contact label's key to its preset label number (ErrorCode), given by name or number;
    /// any other key gives the default, meaning no preset label.
    /// </summary>
    internal static class LabelParser
    {
        public static ErrorCode Parse(string key)
        {
            ErrorCode code;
            if (Enum.TryParse(key, true, out code) && Enum.IsDefined(typeof(ErrorCode), code))
                return code;
            return default(ErrorCode);
        }
    }
}
