using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace MobileSync
{
    /// <summary>
    /// Call history kept in one serialized file inside the backup folder, loaded and saved as a
    /// whole.
    /// </summary>
    internal class CallLogList : DataItemListSyncBase<CallLogItem, ICallItem>, ICallItemList
    {
        private const string CALLLOG_NAME = "Calllogs.list";

        /// <summary>
        /// Source of ids for calls added through Add; it starts at zero and is raised to the
        /// highest id loaded from the file, so an added call gets the next id after it.
        /// </summary>
        private int _uid = 0;
        
        private CallManager _cm = null;

        public CallLogList(CallManager cm)
        {
            _cm = cm;
        }

        protected override bool ExecuteSync(AsyncTask task, object userState)
        {
            CallLog file = new CallLog();

            file.Calllog = GetRecords<CallLogEntry>();
            // The whole list is written in one call; changes are accepted only if the write
            // succeeds, so a failed save leaves them pending.
            bool ret = this._cm.Device.FileManagerInternal.SaveObject(Utility.ConstantStrings.BACKUP_RELATIVE_PATH + CALLLOG_NAME, file);
            if (ret)
            {
                AcceptChanges();
            }
            return ret;
        }

        protected override bool ExecuteLoad(AsyncTask task, object userState)
        {
            // The list is cleared before reading, so a load replaces the contents and never merges
            // with them.
            base.ListClear();     
            
            CallLog file = this._cm.Device.FileManagerInternal.LoadObject<CallLog>(Utility.ConstantStrings.BACKUP_RELATIVE_PATH + CALLLOG_NAME);

            // A missing file or a missing list still counts as a successful load and leaves the
            // list empty.
            if (file != null)
            {
                if (file.Calllog != null)
                {
                    // The remap applies only to archives from a Windows phone whose
                    // manufacturer is not "Apple", compared case-insensitively.
                    bool isSpecial = _cm.Device.DeviceInfo.OSPlatformCode == App.Embedded.PlatformKind.Windows && !String.Equals(_cm.Device.DeviceInfo.Manufacturer, "Apple", StringComparison.OrdinalIgnoreCase);

                    foreach (CallLogEntry call in file.Calllog)
                    {
                        if (isSpecial)
                        {
                            // On those devices the stored types are shifted: an answered incoming
                            // call becomes missed, and a missed one with duration above zero
                            // becomes answered. Other cases keep their type.
                            switch (call.CallType)
                            {
                                case CallType.InAccept:
                                    call.CallType = CallType.InMissed;
                                    break;
                                case CallType.InMissed:
                                    if(call.Duration > 0)
                                        call.CallType = CallType.InAccept;
                                    else
                                        call.CallType = CallType.InMissed;
                                    break;
                                case CallType.OutAccept:
                                    call.CallType = CallType.OutAccept;
                                    break;
                                default:
                                    break;
                            }
                        }

                        CallLogItem item = new CallLogItem(this._cm, call);
                        this.ListAdd(item);
                        // Items loaded from the file are marked unchanged so they are not written
                        // back as new.
                        item.AcceptChanges();
                        if (item.Id > this._uid)
                            this._uid = item.Id;
                    }
                }

                return true;
            }
            else
                return true;
        }

        public ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype)
        {
            CallLogItem item = new CallLogItem(this._cm, number, time, duration, calltype);
            // Ids come from a counter local to this list that is kept above the ids loaded from
            // the file.
            item.Id = ++this._uid; // 模拟唯一ID
            Add(item);
            return item;
        }

        /// <summary>
        /// Linear search by id; returns null when no call matches.
        /// </summary>
        public ICallItem Find(int id)
        {
            ICallItem ret = null;
            foreach (ICallItem item in (IEnumerable<ICallItem>)this)
            {
                if (((IRWIntIdKeyDataItem)item).Id == id)
                {
                    ret = item;
                    break;
                }
            }

            return ret;
        }

        #region ICallItemList Members

        void ICallItemList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        ICallItem ICallItemList.this[int index]
        {
            get { return base[index]; }
        }

        #endregion
    }
}
