/*
 * One call-log entry: number, time, duration, call type, linked contact id and name, and a read
 * flag.
 */
namespace ZALRELIN.Device.BlackBerry.Serialization {
    using System;
    using System.Xml.Serialization;

    internal class CalllogRecord:DataRecord {
         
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
