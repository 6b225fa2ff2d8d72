/*
 * Wraps one call record (number, time, duration, type) for a backup-backed call list, keeping a
 * link to the owning CallManager.
 */
using System;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// a call record read from an iTunes backup
    /// </summary>
    class CallLogItem : BaseCalllog<BaseCalllogRecord>, ICallItem
    {
        private CallManager m_owner;

        public CallLogItem(CallManager owner)
        {
            m_owner = owner;
        }

        public CallLogItem(CallManager owner, string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            m_owner = owner;
            Record.number = number;
            Record.time = time;
            Record.duration = duration;
            Record.calltype = calltype;
            // The id is random, seeded from a new Guid's hash, and is not taken from the database.
            Record.id = (new Random(Guid.NewGuid().GetHashCode())).Next();
        }

        /// <summary>
        /// Returns null instead of a task, so no save work is produced.
        /// </summary>
        public override IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }
    }
}
