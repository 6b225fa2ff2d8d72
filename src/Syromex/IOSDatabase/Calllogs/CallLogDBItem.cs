/*
 * Plain holder for one call-log row: its address, flags, duration, date, and its answered,
 * originated and read state.
 */
namespace Syromex.IOSDatabase.Calllogs
{
    class CallLogDBItem
    {
        public int id;
        public string address;
        public int flags;
        public long duration;
        public long date;
        public bool answered;
        public int originated;
        public int opt;
        public bool read;
    }
}
