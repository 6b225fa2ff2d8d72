/*
 * Event data carrying an operation and a Cancel flag that handlers may set. MobileStorageReader's
 * Syncing handler sets it when the device is no longer connected.
 */
using System;
using ZALRELIN.Device;

namespace App.Media
{
    class SyncingEventArgs: EventArgs
    {
        bool cancel;
        IRefreshable operation;

        /// <summary>
        /// Cancel starts false, so an operation proceeds unless some handler sets it.
        /// </summary>
        internal SyncingEventArgs(IRefreshable operation)
        {
            cancel = false;
            this.operation = operation;
        }

        internal SyncingEventArgs(bool cancel, IRefreshable operation)
        {
            this.cancel = cancel;
            this.operation = operation;
        }

        public bool Cancel
        {
            get
            {
                return cancel;
            }
            set
            {
                cancel = value;
            }
        }

        public IRefreshable Operation
        {
            get
            {
                return operation;
            }
        }
    }
}
