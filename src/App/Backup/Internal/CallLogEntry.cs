/*
 * Wraps parsed call fields in a separate CalllogRecord that the parsers return through their
 * Record property.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry.Serialization;

namespace App.Backup.Internal
{
    internal class CallLogEntry : CalllogRecord
    {
        private CalllogRecord _record;

        public CallLogEntry(CallType callType, string number, Int32 duration, DateTime time, string contactName)
        {
            // Values are copied into an inner record, and that inner record, not this object, is
            // what CallRecord returns.
            _record = new CalllogRecord();
            _record.Time = time;
            // NUL padding is trimmed from the number here, while callers trim the contact name
            // before passing it in.
            _record.Number = number.Trim('\0');
            _record.ContactName = contactName;
            _record.Duration = duration;
            _record.CallType = callType;
        }

        public CalllogRecord CallRecord
        {
            get { return _record; }
        }
    }
}
