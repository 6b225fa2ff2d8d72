/*
 * Reloads every SMS thread and message from the device's SIM thread list into the manager's two
 * shared lists, wrapping each ThreadRecord in an SmsThread and each of its SmsRecords in an
 * SmsItem that points back to that thread. Both lists move together from Loading to Loaded, or to
 * Failured if any step throws.
 */
namespace DeviceSync
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    internal class SmsThreadSyncTask : 
        ZALRELIN.Device.AsyncTask
    {
        private SmsManager manager;

        public SmsThreadSyncTask(SmsManager manager, ZALRELIN.Device.SyncCompletedHandler completed, object userState) : 
            base(completed, userState)
        {
            this.manager = manager;
        }

        /// <summary>
        /// Returns true only when the whole list was read and wrapped. On failure the lists keep
        /// whatever was added before the exception, because they were cleared first and nothing is
        /// rolled back.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            // Both lists are marked Loading and emptied before the device call, so a repeated sync
            // never duplicates earlier entries.
            this.manager.smsItems.SyncState = ZALRELIN.Device.SyncState.Loading;
            this.manager.threads.SyncState = ZALRELIN.Device.SyncState.Loading;
            this.manager.smsItems.ListClear();
            this.manager.threads.ListClear();
            try
            {
                List<ZALRELIN.Device.BlackBerry.ThreadRecord> simThreadList = this.manager.Device.MessageService.GetSimThreadList(false);
                foreach (ZALRELIN.Device.BlackBerry.ThreadRecord record in simThreadList)
                {
                    SmsThread item = new SmsThread(this.manager, record);
                    this.manager.threads.Add(item);
                    // A ThreadRecord whose Items is null makes this loop throw, which lands in the
                    // catch below and fails the whole sync.
                    foreach (ZALRELIN.Device.BlackBerry.SmsRecord smsRecord in record.Items)
                    {
                        SmsItem sms = new SmsItem(item, smsRecord);
                        this.manager.smsItems.Add(sms);
                    }
                }
                this.manager.smsItems.SyncState = ZALRELIN.Device.SyncState.Loaded;
                this.manager.threads.SyncState = ZALRELIN.Device.SyncState.Loaded;
                return true;
            }
            catch (Exception exception)
            {
                // Both states are set together so the thread list and the message list never
                // report different outcomes.
                this.manager.smsItems.SyncState = ZALRELIN.Device.SyncState.Failured;
                this.manager.threads.SyncState = ZALRELIN.Device.SyncState.Failured;
                Trace.WriteLine(ResourceStrings.GetResourceString(24720) + exception.Message);
                Trace.WriteLine(exception.StackTrace);
            }
            // Reached only after the catch; the success path returns before this flush.
            Trace.Flush();
            return false;
        }
    }
}
