using System;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry.Serialization;

namespace App.Backup.Internal
{
    internal class CallLogItem :
        DummyAsyncDataItem<CalllogRecord>,
        ICallItem, IDataItem, IRWIntIdKeyDataItem, IMobileItemSync
    {
        BackupCallManager mcallLogList;
        public CallLogItem(BackupCallManager list, CalllogRecord record)
        {
            mcallLogList = list;
            Record = record;
        }
        public CallLogItem(BackupCallManager list, string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            mcallLogList = list;
            Record.Number = number;
            Record.Time = StorageHelper.ToUtcIfSet(time);
            Record.Duration = duration.TotalSeconds;
            Record.CallType = calltype;
            Record.Read = true;
        }
        #region ICallItem PROPERTIES
        public string Number
        {
            get { return Record.Number; }
        }

        public DateTime Time
        {
            get { return StorageHelper.ToLocalIfSet(Record.Time); }
        }

        public TimeSpan Duration
        {
            get { return TimeSpan.FromSeconds(Record.Duration); }
        }

        public CallType CallType
        {
            get { return Record.CallType; }
        }

        public int ContactId
        {
            get { return Record.ContactId; }
        }

        public string ContactName
        {
            get { return Record.ContactName; }
        }
        #endregion
        #region IDataItem Members

        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public bool Read
        {
            get { return Record.Read; }
            set { Record.Read = value; }
        }

        #endregion
        #region IMobileItemSync Members

        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler itemCompleted, object userState)
        {
            return CreateDummyTask(itemCompleted, userState);
        }

        #endregion
    }
}
