using System;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// iTunes backup device's call manager
    /// </summary>
    class CallManager : ICallManager
    {
        private BackupMobileDevice m_Device;
        private CallLogList m_CallLog;

        /// <summary>
        /// construct CallManager with owner device specified
        /// </summary>
        /// <param name="owner">a BackupMobileDevice instance</param>
        public CallManager(BackupMobileDevice owner)
        {
            m_Device = owner;
            m_CallLog = new CallLogList(this);
        }

        #region ICallManager Members

        /// <summary>
        /// get the list of call  record (CallLog, namely call record)
        /// </summary>
        public ICallItemList CallLog
        {
            get { return m_CallLog; }
        }

        /// <summary>
        /// the backup device that owns this call manager
        /// </summary>
        public BackupMobileDevice Session
        {
            get { return m_Device; }
        }

        /// <summary>
        /// The add and remove accessors ignore handlers; a backup never raises incoming-call
        /// events.
        /// </summary>
        public event CallInEventHandler CallInNotification
        {
            add { }
            remove { }
        }

        /// <summary>
        /// a backup offers no call management capacity
        /// </summary>
        public CallCapacitabilities Capacitabilities
        {
            // Reports no call features, so callers should not offer dialing or other live actions.
            get
            {
                return CallCapacitabilities.None;
            }
        }

        /// <summary>
        /// A backup holds no call to hang up.
        /// </summary>
        public IAsyncTask Hangup(SyncCompletedHandler completed)
        {
            throw new NotSupportedException();
        }

        #endregion

    }
}
