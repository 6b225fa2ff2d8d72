/*
 * Holds the SMS state for one device: a list of conversation threads plus a placeholder thread
 * with id 0 and an empty number, whose item list serves as the list of all messages. SendSms
 * appends a message to that all-messages list and starts its asynchronous save. The load and
 * prepare-save methods return null without doing any work. SMSCount uses the all-messages list
 * once it has loaded successfully, and otherwise sums the item lists of the individual threads.
 */
using ZALRELIN.Device;

namespace Contacts
{
    class SmsManager : ISmsManager
    {
        MobileDevice _device;
        SmsThreadList _threads;
        const SmsCapacitabilities t_Capacitabilities = (SmsCapacitabilities.SendMsg | SmsCapacitabilities.Receive | SmsCapacitabilities.MultiRecipients | SmsCapacitabilities.AddNumbers | SmsCapacitabilities.RemoveNumbers);

        SmsThread _AllSms;

        public SmsManager(MobileDevice device)
        {
            
            _device = device;
            _threads = new SmsThreadList(this);
            // Passing true marks this thread as a placeholder (IsPlaceholder) rather than a real
            // conversation.
            _AllSms = new SmsThread(this, 0, string.Empty, true);
        }


        #region ISmsManager 成员

        /// <summary>
        /// An empty or null number or content creates nothing: task is set to null and null is
        /// returned, so callers must check both. Otherwise the message is added locally before its
        /// save task starts.
        /// </summary>
        public ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task)
        {
            if (!string.IsNullOrEmpty(toNumber) && !string.IsNullOrEmpty(content))
            {
                SmsItem smsItem = _AllSms.ItemList.AddMessage(smsType, toNumber, content);
                task = smsItem.SaveAsync(completed, null);
                return smsItem;
            }
            task = null;
            return null;
        }

        public IAsyncTask BeginLoad(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask PrepareSaveAsync(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        void OnSmsNotification(SmsNotificationEventArgs e)
        {
            // Copying the delegate to a local keeps an unsubscribe between the null check and the
            // call from invoking null.
            SmsNotificationEventHandler smsHandler = SmsNotification;
            if (smsHandler != null)
                smsHandler(this, e);
        }

        public int SMSCount
        {
            get 
            {
                // If the all-messages list has not loaded successfully, threads holding 3 and 5
                // items give a count of 8.
                if (_AllSms.ItemList.SyncState == SyncState.SuccessfulCompleted)
                    return _AllSms.ItemList.Count;
                else
                {
                    int i = 0;
                    foreach (SmsThread thread in _threads)
                        i += thread.ItemList.Count;
                    return i;
                }
            }
        }

        public event SmsNotificationEventHandler SmsNotification;

        public MobileDevice Device
        {
            get { return _device; }
        }

        public ISmsThreadList ThreadList
        {
            get { return _threads; }
        }

        ISmsThreadList ISmsManager.Threads
        {
            get { return _threads; }
        }

        ISmsItemList ISmsManager.AllSms
        {
            get { return _AllSms.ItemList; }
        }

        public SmsItemList SmsItems
        {
            get { return _AllSms.ItemList; }
        }

        public SmsCapacitabilities Capacitabilities
        {
            get { return t_Capacitabilities; }
        }

        #endregion
    }
}
