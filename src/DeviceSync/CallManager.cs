/*
 * Serves the ICallManager interface for a device by holding the device, a database path and one
 * call-log list that is created with a reference back to this manager. Only the log store, the
 * device context, the path and event subscription do anything; hang-up is not supported and the
 * reported capabilities are None.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using ZALRELIN.Device.BlackBerry;
using ZALRELIN.Common;
using ZALRELIN.Device;
namespace DeviceSync
{
    internal class CallManager:ICallManager
    {
        /// <summary>
        /// The Capacitabilities getter returns CallCapacitabilities.None directly, not this
        /// constant. Both need to change together.
        /// </summary>
        private const CallCapacitabilities CALL_CAPACITABILITIES = CallCapacitabilities.None;
        private MobileDevice device;
        private CallItemList callLog;
        private string databasePath;
        private CallInEventHandler callInNotification;
        /// <summary>
        /// The call-log list is built in the constructor with this manager passed in, so the list
        /// exists for the whole life of the manager and is never replaced.
        /// </summary>
        public CallManager(MobileDevice device, string databasePath)
        {
            this.device = device;
            this.callLog = new CallItemList(this);
            this.databasePath = databasePath;
        }
        /// <summary>
        /// Empties the same list instance in place, so references already handed out by
        /// CallLogStore or CallLog see the reset.
        /// </summary>
        internal void ResetCallLog()
        {
            this.callLog.ResetList();
        }
        /// <summary>
        /// Exposes the concrete list type, while the interface property below returns the same
        /// object typed as ICallItemList.
        /// </summary>
        public CallItemList CallLogStore
        {
            get
            {
                return this.callLog;
            }
        }
        ICallItemList ICallManager.CallLog
        {
            get
            {
                return this.callLog;
            }
        }
        public CallCapacitabilities Capacitabilities
        {
            get
            {
                return CallCapacitabilities.None;
            }
        }
        /// <summary>
        /// Always throws NotSupportedException, which matches the None capabilities reported above.
        /// </summary>
        public IAsyncTask Hangup(SyncCompletedHandler completed)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Both accessors lock on this manager instance through MethodImplOptions.Synchronized. As
        /// a result, concurrent subscribers cannot lose each other's handlers while the delegate is
        /// combined or removed.
        /// </summary>
        public event CallInEventHandler CallInNotification
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.callInNotification = (CallInEventHandler)Delegate.Combine(this.callInNotification, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                // Removing a handler that was never added leaves the delegate unchanged.
                this.callInNotification = (CallInEventHandler)Delegate.Remove(this.callInNotification, value);
            }
        }
        public MobileDevice Context
        {
            get
            {
                return this.device;
            }
        }
        public string DatabasePath
        {
            get
            {
                return this.databasePath;
            }
        }
    }
}
