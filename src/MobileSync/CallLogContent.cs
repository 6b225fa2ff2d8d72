using System;
using ZALRELIN.Device;

namespace MobileSync
{
    /// <summary>
    /// One call history entry; Duration is a double and ContactId an int link to a contact.
    /// </summary>
    class CallLogEntry : DataRecord
    {
        public int Id;
        public string Number;
        public DateTime Time;
        public double Duration;
        public CallType CallType;
        public int ContactId;
        public string ContactName;
        public bool Read;
    }

    /// <summary>
    /// Root wrapper so the whole call history is saved as one property list.
    /// </summary>
    internal class CallLog
    {
        public CallLogEntry[] Calllog;
    }
}
