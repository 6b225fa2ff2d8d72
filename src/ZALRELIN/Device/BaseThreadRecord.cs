/*
 * Fields for one SMS conversation: counts, time, participants, display name, last send state.
 */
using System;

namespace ZALRELIN.Device
{
    public class BaseThreadRecord : DataRecord
    {
        // Fields
        public int id;
        public int msgcount;
        public int unreadcount;
        public DateTime time;
        public bool read;
        /// <summary>
        /// Starts as an empty array rather than null; names has no such default.
        /// </summary>
        public string[] numbers = new string[0];
        public SmsContactName[] names;
        public string displayname;
        public SmsSendState laststate;
    }
}
