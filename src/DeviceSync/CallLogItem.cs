/*
 * Holds one call-log entry in a BaseCalllogRecord and keeps a reference to the CallManager that
 * owns it; this type cannot save entries.
 */
using System;
using System.Data.SQLite;
using ZALRELIN.Device;
namespace DeviceSync
{
    internal class CallLogItem:BaseCalllog<BaseCalllogRecord>,ICallItem
    {
        private CallManager callManager;
        public CallLogItem(CallManager callManager)
        {
            this.callManager = callManager;
        }
        public CallLogItem(CallManager callManager, string number, DateTime dateTime, TimeSpan duration, CallType callType)
        {
            this.callManager = callManager;
            this.Record.number = number;
            this.Record.time = dateTime;
            this.Record.duration = duration;
            this.Record.calltype = callType;
            // The Random is seeded from a new GUID's hash, and Next() gives a value from 0 to
            // Int32.MaxValue − 1.
            this.Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();
            this.Record.read = true;
        }
        /// <summary>
        /// Always throws, so a caller of Save must catch NotSupportedException.
        /// </summary>
        public override IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }
    }
}
