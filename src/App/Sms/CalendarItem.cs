/*
 * Represents one device calendar, keeps its record and turns that record's local state into a set
 * request that adds, updates or removes it on the device. BeginSync chooses the request from the
 * item state and builds a QueryPacketSyncTask, which takes the packet from GetIQQuery. After an
 * add or an update, OnInserted takes the id returned by the device and moves events of the
 * manager's list from the old id to the new one. CalendarRecord copies fields from a received node
 * and builds the node that is sent.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Device.Android;

namespace App.Sms
{
    internal class CalendarItem : BaseCalendar<CalendarItem.CalendarRecord>, ICalendar
    {
        private AndroidCalendarSync _man;
        
        internal CalendarItem(AndroidCalendarSync man)
        {
            _man = man;
            // A new calendar gets a nonnegative random id, seeded from the hash of a fresh Guid,
            // until the device answers with its own id.
            Record.id = new Random(Guid.NewGuid().GetHashCode()).Next();            
        }

        internal CalendarItem(AndroidCalendarSync man, CalendarNode calNode)
        {
            _man = man;
            // An item built from a device node takes its id, name and account fields from that
            // node.
            Record.CopyFrom(calNode);
        }

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            var packet = BeginSync(completed, userState);

            if (packet != null)
            {
                // Runs only when BeginSync built a task; a deleted item with id 0, or an item in
                // any other state, returns null.
                packet.Start(_man.Session);                                
            }

            return packet;
        }

        public PageReadTask BeginSync(SyncItemCompletedHandler completed, object userState)
        {
            switch (ItemState)
            {
                case DataItemState.Added:
                    return SaveCore(new IQResponseEventHandler(OnInserted), completed, userState);
                case DataItemState.Modified:
                    // Updates use the same response handler as adds, so an id returned by the
                    // device is applied in both cases.
                    return SaveCore(new IQResponseEventHandler(OnInserted), completed, userState);
                case DataItemState.Deleted:
                    // An id of 0 means nothing to remove on the device, so the deletion is
                    // accepted locally and success is reported at once.
                    if (Id == 0)
                    {
                        AcceptChanges();
                        if (completed != null)
                            completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success));
                    }
                    else
                        return SaveCore(null, completed, userState);
                    break;
            }

            return null;
        }

        private PageReadTask SaveCore(IQResponseEventHandler hidden, SyncItemCompletedHandler completed, object userState)
        {            
            return new QueryPacketSyncTask(this, new GetIQQueryHandler(GetIQQuery), hidden, completed, userState);
        }

        private IQPacket GetIQQuery(IDataItem i)
        {
            // Any state other than Added, Deleted or Modified leaves the action at none, and no
            // packet is built.
            MediaAction act = MediaAction.none;

            switch (ItemState)
            {
                case DataItemState.Added:
                    act = MediaAction.add;
                    break;
                case DataItemState.Deleted:
                    act = MediaAction.remove;
                    break;
                case DataItemState.Modified:
                    act = MediaAction.update;
                    break;
            }

            if (act != MediaAction.none)
            {
                return new IQPacket(IQPacketType.set, new CalendarQuery(act, Record.ToNode(ItemState)));
            }

            return null;
        }

        private void OnInserted(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                var resp = e.GetResponse<CalendarResponse>();

                if (resp.items != null)
                {
                    foreach (var item in resp.items)
                    {
                        // Only the first item of the response is examined, because the loop breaks
                        // after it.
                        if (item.id != 0 && item.oldid != 0 && item.id != 0)
                        {
                            Record.id = item.id;

                            // Relinking is done before the events are saved, so the new calendar
                            // id is sent with them.
                            foreach (CalendarEventItem evt in _man.Events)
                            {
                                // Events that still point to the old id are moved to the new id
                                // and marked for sync, so they are sent with it.
                                if (evt.CalendarId == item.oldid)
                                {
                                    evt.CalendarId = Record.id;
                                    evt.ShouldSync = true;
                                }
                            }
                        }

                        break;
                    }
                }
            }
        }

        public virtual void Assign(object src)
        {
            if (src is ICalendar)
            {
                var cal = (ICalendar)src;

                Id = cal.Id;
                Title = cal.Title;
                // An empty or null account type or name falls back to the default strings; for
                // example, an AccountType of "" becomes CALENDAR_DEFAUT_ACCOUNT_TYPE.
                AccountType = !string.IsNullOrEmpty(cal.AccountType) ? cal.AccountType : Strings.CALENDAR_DEFAUT_ACCOUNT_TYPE;
                AccountName = !string.IsNullOrEmpty(cal.AccountName) ? cal.AccountName : Strings.CALENDAR_DEFAUT_ACCOUNT_NAME;
            }

            return;
        }
                       
        public class CalendarRecord : BaseCalendarRecord
        {
            public CalendarRecord()
            {
                
            }
            
            public void CopyFrom(CalendarNode srcData)
            {
                id = srcData.id;
                title = srcData.calendarname;
                accountName = srcData.accountname;
                accountType = srcData.accounttype;
            }

            public CalendarNode ToNode(DataItemState itemState)
            {
                var node = new CalendarNode();

                node.id = id;

                // A removal sends only the id. For Added or Modified, the name and account name
                // are sent, and the account type is always the default one, whatever the record
                // holds.
                if (itemState == DataItemState.Added || itemState == DataItemState.Modified)
                {
                    node.calendarname = title;
                    node.accountname = accountName;
                    node.accounttype = Strings.CALENDAR_DEFAUT_ACCOUNT_TYPE;
                }

                // Both fields copy the node's account name, so for a removal they stay null along
                // with it.
                node.ca__name = node.accountname;
                node.owner__account = node.accountname;

                return node;                
            }
        }
    }    
}
