/*
 * Serialized call history: CalllogContent wraps an array of CalllogRecord, and each record is one
 * call with its number, time, duration, type and linked contact.
 */
using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.WinPhone.Serialization
{
    internal class CalllogContent
    {
        public CalllogRecord[] Calllog;
    }

    internal class CalllogRecord : DataRecord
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
}
