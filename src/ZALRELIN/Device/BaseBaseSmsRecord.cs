/*
 * Plain data record for one SMS message: ids, subject and text, number, type, time, send state,
 * and locked and read flags.
 */
using System;

namespace ZALRELIN.Device
{
    public class BaseBaseSmsRecord : DataRecord
    {
        // Fields
        public int id;
        public int contactid;
        public string subject;
        public string text;
        public string number;
        public SmsType smstype;
        public DateTime time;
        public SmsSendState sendstate;
        public bool locked;
        public bool read;
    }
}
