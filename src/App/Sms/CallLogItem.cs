/*
 * Represents one phone call log entry and turns its local changes into device requests. The nested
 * record is filled from a device call log node and turned back into one for a request, mapping
 * between the device call types and the app's call types. CreateSyncTask picks add, remove or
 * update from the item state, builds a set packet through InnerSave and wraps it in a
 * DataItemSyncTask; Save also starts that task on the manager's session. After an add, the
 * response handler copies the device-assigned id into the record and accepts the changes.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    /// <summary>
    /// Call log entry whose values are kept in a CallLogRecord held by the base class; the adapter
    /// supplies the session used for saving and the device's contacts used for name lookup.
    /// </summary>
    class CallLogItem :
            BaseCalllog<CallLogItem.CallLogRecord>, ICallItem
    {
        private CallManagerAdapter callManager;

        public CallLogItem(CallManagerAdapter callManager)
        {
            this.callManager = callManager;
        }

        /// <summary>
        /// Builds an item from a device node; all record fields, including the mapped call type,
        /// come from CallLogRecord.Update.
        /// </summary>
        public CallLogItem(CallManagerAdapter callManager, CallLogNode calllog)
        {
            this.callManager = callManager;
            Record.Update(calllog);
        }


        /// <summary>
        /// Builds a new local entry from values entered in the app rather than read from the
        /// device.
        /// </summary>
        public CallLogItem(CallManagerAdapter callManager, 
                string number, DateTime time, TimeSpan duration,
                CallType calltype)
        {
            this.callManager = callManager;
            this.Record.number = number;
            this.Record.time = time;
            this.Record.duration = duration;
            this.Record.calltype = calltype;

            // The id is a random non-negative int from a generator seeded with a fresh GUID's
            // hash; once the device accepts the add, the insert response handler replaces it with
            // the device's id.
            this.Record.id = new Random(
                Guid.NewGuid().GetHashCode()).Next();

            // New local entries are marked as read.
            Record.read = true;
        }

        #region override
        /// <summary>
        /// Returns null without starting anything when CreateSyncTask has nothing to send.
        /// </summary>
        public override IAsyncTask Save(SyncItemCompletedHandler completed, 
            object userState)
        {
            PageReadTask task = CreateSyncTask(completed, userState);
            if (task != null)
            {
                task.Start(callManager.Session);
            }
            return task;
        }

        /// <summary>
        /// Creates but does not start the request for the current item state, so CallLogList.Save
        /// can collect these into one paged task. Returns null for any other state and for a
        /// deleted item with Id zero.
        /// </summary>
        public PageReadTask CreateSyncTask(SyncItemCompletedHandler completed, 
            object userState)
        {
            PageReadTask task = null;
            switch (ItemState)
            {
                case DataItemState.Added:
                    // Only the add request gets a response handler, since only its answer carries
                    // the id the device assigned.
                    task = InnerSave(MediaAction.add, 
                        this.OnSave_InsertResponsePacketReceived,
                        completed, userState);
                    break;
                case DataItemState.Deleted:
                    // An item with Id zero is treated as never stored on the device, so no remove
                    // request is sent.
                    if (this.Id != 0)
                    {
                        task = InnerSave(MediaAction.remove, null,
                            completed, userState);
                    }
                    else
                    {
                        // The deletion is accepted locally and the completion callback is raised
                        // at once with a Success Delete result, before this method returns.
                        AcceptChanges();

                        if (completed != null)
                        {
                            completed(this, new SyncItemCompletedEventArgs(
                                userState, this, SyncResult.Success, 0,
                                 "", SyncItemAction.Delete));
                        }
                    }
                    break;
                case DataItemState.Modified:
                    task = InnerSave(MediaAction.update,
                        null,
                        completed, userState);
                    break;
                default:
                    break;
            }
            return task;
        }

        /// <summary>
        /// 回调处理Insert返回的数据，获取记录的ID
        /// </summary>
        private void OnSave_InsertResponsePacketReceived(object sender, IQResponseEventArgs e)
        {
            // Errors and other non-response states leave the item Added, so its changes are not
            // accepted.
            if (e.State == IQResponseType.response)
            {
                // A response arriving after the item has left the Added state is ignored.
                if (this.ItemState == DataItemState.Added)
                {
                    CallLogResponse response = e.GetResponse<CallLogResponse>();

                    if (response.items != null)
                    {
                        // Only the first node with a nonzero id is used; if none has one, the item
                        // stays Added and the next save sends the add again.
                        foreach(CallLogNode caloglog in response.items)
                        {
                            if (caloglog.id != 0)
                            {
                                Record.id = caloglog.id;
                                AcceptChanges();
                                break;
                            }
                        }
                    }
                }
            }
        }

        private PageReadTask InnerSave(MediaAction action, IQResponseEventHandler responsePacketReceived, 
            SyncItemCompletedHandler completed, object userState)
        {
            // The record is serialized according to the current ItemState, so a remove request
            // carries only the id.
            IQPacket packet = new IQPacket(IQPacketType.set, 
                new CalllogQuery(action, this.Record.ToPacket(ItemState)));

            return new DataItemSyncTask(this, packet, responsePacketReceived, completed, userState);
        }

        #endregion

        /// <summary>
        /// Resolves the name lazily: when none is stored it searches the device's contacts and
        /// caches the name found, and when still no name is known it returns the number instead.
        /// </summary>
        public override string ContactName
        {
            get
            {
                if (string.IsNullOrEmpty(base.ContactName))
                {
                    IContact contact = null;
                    // The number lookup runs only while ContactId is zero; a match also stores the
                    // contact's id.
                    if (this.ContactId == 0)
                    {
                        contact = callManager.Device.ContactManager.Contacts.FindByNumber(this.Number);
                        if (contact != null)
                        {
                            this.ContactId = contact.Id;
                        }
                    }

                    // The id lookup runs whenever the number lookup found nothing, including when
                    // ContactId was already nonzero from the start.
                    if (contact == null)
                    {
                        contact = callManager.Device.ContactManager.Contacts.FindById(this.ContactId);
                    }

                    if (contact != null)
                    {
                        // Assigning through the property stores the name in the base, so later
                        // reads skip both lookups.
                        this.ContactName = contact.FullName;
                    }
                }

                if (!string.IsNullOrEmpty(base.ContactName))
                    return base.ContactName;
                else
                    return base.Number;
            }
            set
            {
                base.ContactName = value;
            }
        }

        /// <summary>
        /// Holds the raw field values and converts them to and from CallLogNode for the device
        /// protocol.
        /// </summary>
        internal class CallLogRecord : BaseCalllogRecord
        {
            public CallLogRecord()
            {
            }

            public void Update(CallLogNode calllog)
            {
                this.id = calllog.id;
                this.number = calllog.number;
                this.contactName = calllog.name;
                // Device times and durations are in milliseconds, with the time given as a Unix
                // timestamp.
                this.time = DataConverter.FromUnixMilliseconds(calllog.time);
                this.duration = TimeSpan.FromMilliseconds(calllog.duration);

                switch (calllog.type)
                {
                    case CallLogType.IncomingCall:
                        this.calltype = CallType.InAccept;
                        break;
                    case CallLogType.IncomingMissed:
                        this.calltype = CallType.InMissed;
                        break;
                    case CallLogType.OutgoingCall:
                        // The device has a single outgoing type, so answered and unanswered calls
                        // are told apart by duration: 12000 ms gives OutAccept, 0 ms gives
                        // OutMissed.
                        if (this.duration.TotalMilliseconds > 0)
                            this.calltype = CallType.OutAccept;
                        else
                            this.calltype = CallType.OutMissed;
                        break;
                    case CallLogType.Unsaved:
                        this.calltype = CallType.Unsaved;
                        break;
                    // Voicemail and any unrecognized type both load as InMissed.
                    case CallLogType.VoiceMail:
                        this.calltype = CallType.InMissed;
                        break;
                    default:
                        this.calltype = CallType.InMissed;
                        break;
                }

                this.contactid = calllog.contactid;
            }

            public CallLogNode ToPacket(DataItemState state)
            {
                CallLogNode packet = new CallLogNode();

                // The id is sent for every state; a delete sends nothing else.
                packet.id = this.id;

                switch (state)
                {
                    case DataItemState.Added:
                    case DataItemState.Modified:
                        packet.number = string.IsNullOrEmpty(this.number) ? "0" : this.number;
                        packet.time = DataConverter.ToUnixMilliseconds(this.time);
                        // A negative duration is sent as its magnitude, so -5 s becomes 5000.
                        packet.duration = (long)Math.Abs(this.duration.TotalMilliseconds);
                        packet.name = contactName;

                        switch (this.calltype)
                        {
                            case CallType.InAccept:
                                packet.type = CallLogType.IncomingCall;
                                break;
                            case CallType.InMissed:
                                packet.type = CallLogType.IncomingMissed;
                                break;
                            case CallType.OutAccept:
                                packet.type = CallLogType.OutgoingCall;
                                break;
                            // OutMissed goes out as an outgoing call with zero duration, which
                            // Update reads back as OutMissed; an OutAccept with zero duration
                            // likewise reads back as OutMissed.
                            case CallType.OutMissed:
                                packet.type = CallLogType.OutgoingCall;
                                packet.duration = 0;
                                break;
                            case CallType.Unsaved:
                                packet.type = CallLogType.Unsaved;
                                break;
                            // Any other call type is sent as IncomingMissed.
                            default:
                                packet.type = CallLogType.IncomingMissed;
                                break;
                        }

                        packet.contactid = this.contactid;
                        break;
                    case DataItemState.Deleted:
                        break;
                }

                return packet;
            }
        }
    }
}
