/*
 * Wraps one CallLogEntry record as a syncable call-log item and exposes its fields through
 * ICallItem. Times are kept in UTC in the record and turned back to local time on read, and
 * durations are kept as a number of seconds.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync
{
    internal class CallLogItem : SyncableDataItem<CallLogEntry>, ICallItem
    {
        private CallManager _provider;

        public CallLogItem(CallManager provider, CallLogEntry item)
            : base()
        {
            _provider = provider;
            this.Record = item;
        }

        /// <summary>
        /// Fills the base class's record from values: the time goes through PathHelper.ToUtc and
        /// the duration is stored as TotalSeconds, so a 90-second span is stored as 90. The Id is
        /// left to the caller; CallLogList.Add sets it.
        /// </summary>
        public CallLogItem(CallManager provider, string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            this._provider = provider;
            this.Record.Number = number;
            this.Record.Time = PathHelper.ToUtc(time);
            this.Record.Duration = duration.TotalSeconds;
            this.Record.CallType = calltype;
        }

        #region ICallItem Members

        public string Number
        {
            get { return this.Record.Number; }
        }

        public DateTime Time
        {
            get { return PathHelper.ToLocal(this.Record.Time); }
        }

        public TimeSpan Duration
        {
            // Rebuilds the span from stored seconds, so 90 gives back a span of 1 minute 30
            // seconds.
            get { return TimeSpan.FromSeconds(this.Record.Duration); }
        }

        public CallType CallType
        {
            get { return this.Record.CallType; }
        }

        public int ContactId
        {
            get { return this.Record.ContactId; }
        }

        public string ContactName
        {
            get { return this.Record.ContactName; }
        }

        #endregion

        #region IRWIntIdKeyDataItem Members

        public int Id
        {
            get { return this.Record.Id; }
            set { this.Record.Id = value; }
        }

        #endregion

        public bool Read
        {
            get { return this.Record.Read; }
            set { Record.Read = value; }
        }

        #region IMobileItemSync Members

        /// <summary>
        /// Saving one item starts the base class's sync with the caller's callback and state.
        /// </summary>
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
        {
            return BeginSync(completed, userState);
        }

        #endregion
    }
}
