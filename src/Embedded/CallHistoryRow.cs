/*
 * Plain data holder whose public fields mirror the columns of one call history row; it has no
 * behaviour, so callers fill and read each field directly.
 */
namespace Embedded
{
    internal class CallHistoryRow
    {
        public int ROWID;
        public string address;
        public long date;
        public int duration;
        public int flags;
        public int id;
        public string name;
        public string country_code;
        public string network_code;
        public int read;
        public int assisted;
        public byte[] face_time_data;
        public string originalAddress;
        public int answered;
    }
}
