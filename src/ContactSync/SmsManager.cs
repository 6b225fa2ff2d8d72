/*
 * Exposes SMS features of an MtpDevice through ISmsManager. It holds one SmsThreadCollection,
 * which is built with this manager as its owner. RefreshThreads only clears that collection,
 * SendSms sends nothing, and AllSms is null. SMSCount adds up the items across threads, and
 * RaiseSmsNotification forwards to SmsNotification subscribers.
 */
using ZALRELIN.Device.WinPhone.Serialization;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone;


namespace ContactSync
{
    internal class SmsManager : ISmsManager
    {
        MtpDevice m_Device;
        /// <summary>
        /// The flags reported by Capacitabilities.
        /// </summary>
        const SmsCapacitabilities CAPACITABILTIES = SmsCapacitabilities.SendMsg |
                    SmsCapacitabilities.ListClear |
                    SmsCapacitabilities.Thread;
        SmsThreadCollection m_SmsThreads;

        public SmsManager(MtpDevice device) {
            m_Device = device;
            m_SmsThreads = new SmsThreadCollection(this);
        }

        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task) {
            // Nothing is sent: both the returned item and the task are null.
            task = null;
            return null;
        }

        internal void RaiseSmsNotification(SmsNotificationEventArgs eventArgs) {
            // Copying the handler first keeps a subscriber that leaves between the check and the
            // call from causing a null call.
            SmsNotificationEventHandler theEvent = SmsNotification;
            if (theEvent != null)
                theEvent(this, eventArgs);
        }

        public IAsyncTask RefreshThreads(SyncCompletedHandler callback, object userState) {
            m_SmsThreads.ListClear();
            // Returns a DummyAsyncTask built with true and the caller's callback and state; no
            // device data is read.
            return new DummyAsyncTask(true, callback, userState);
        }

        public int SMSCount {
            get {
                int smscount = 0;
                // Example: threads holding 3 and 5 messages give 8. With no threads the count is
                // 0.
                foreach (SmsThread smsThread in m_SmsThreads) {
                    smscount += smsThread.m_SmsItemList.Count;
                }
                return smscount;
            }
        }

        public MtpDevice Device {
            get { return m_Device; }
        }

        ISmsThreadList ISmsManager.Threads {
            get { return m_SmsThreads; }
        }

        public SmsThreadCollection ThreadCollection {
            get { return m_SmsThreads; }
        }

        ISmsItemList ISmsManager.AllSms {
            get { return null; }
        }

        public SmsCapacitabilities Capacitabilities {
            get { return CAPACITABILTIES; }
        }

        public event SmsNotificationEventHandler SmsNotification;
    }
}
