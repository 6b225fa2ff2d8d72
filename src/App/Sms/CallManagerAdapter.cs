/*
 * Exposes an Android device's call features through ICallManager and IMobilePrepareSaveSync,
 * working over the device's DeviceSession. The constructor creates the CallLogList and registers
 * OnCallInPacket with the session's packet dispatcher, so each incoming call packet is parsed and
 * raised to subscribers of CallInNotification. ClearAll sends an IQ set request, and its response
 * decides whether the local call log is emptied and marked Synced or kept and marked Pending.
 * PrepareSave picks the step a save needs from its purpose, and Hangup sends a hangup query.
 */
namespace App.Sms
{
    using System;
    using System.Xml;
    using System.Threading;
    using ZALRELIN;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;
    using ZALRELIN.Device.Android.Protocols;
    using ZALRELIN.Device.Android.Protocols.Packets;
    
    
    internal class CallManagerAdapter : ZALRELIN.Device.ICallManager, ZALRELIN.Device.IMobilePrepareSaveSync
    {
        
        private const ZALRELIN.Device.CallCapacitabilities SupportedCapabilities = ZALRELIN.Device.CallCapacitabilities.Call | ZALRELIN.Device.CallCapacitabilities.Hangup;
        
        private ZALRELIN.Device.Android.AndroidDevice device;
        
        private CallLogList callLog;
        
        /// <summary>
        /// Backing delegate for CallInNotification, changed only through the lock-free add and
        /// remove accessors below.
        /// </summary>
        private ZALRELIN.Device.CallInEventHandler callInNotification;
        
        public CallManagerAdapter(ZALRELIN.Device.Android.AndroidDevice device)
        {
            this.device = device;
            callLog = new CallLogList(this);
            // Receive call in notification.
            device.Session.PacketDispatcher.AddHandler(EmbeddedStrings.DecodeString(1599), new ZALRELIN.Device.Android.Protocols.ReceivePacketHandler(OnCallInPacket));
        }
        
        internal void RefreshCallLog()
        {
            callLog.Reset();
        }
        
        private void OnCallInPacket(object sender, System.Xml.XmlElement element)
        {
            // A null element is ignored. A body that is not a CallInMsgBody, or one with no item,
            // is also dropped without raising anything.
            if ((element == null))
            {
                return;
            }
            ZALRELIN.Device.Android.Protocols.Packets.MsgResponsePacket callInPacket = new ZALRELIN.Device.Android.Protocols.Packets.MsgResponsePacket(element, typeof(ZALRELIN.Device.Android.Protocols.Packets.CallInMsgBody));
            ZALRELIN.Device.Android.Protocols.Packets.CallInMsgBody callInMsgBody = callInPacket.Body as ZALRELIN.Device.Android.Protocols.Packets.CallInMsgBody;
            if (((callInMsgBody != null) && (callInMsgBody.item != null)))
            {
                string number = callInMsgBody.item.number;
                string name = callInMsgBody.item.name;
                // The action enum is passed on as its integer value.
                OnCallInNotification(new ZALRELIN.Device.CallInEventArgs(number, name, ((int)(callInMsgBody.action))));
            }
        }
        
        private void OnCallInNotification(ZALRELIN.Device.CallInEventArgs e)
        {
            // The delegate is copied to a local before the null test, so a handler removed on
            // another thread between the test and the call cannot leave a null to invoke.
            ZALRELIN.Device.CallInEventHandler callIn = callInNotification;
            if ((callIn != null))
            {
                callIn(this, e);
            }
        }
        
        public ZALRELIN.Device.IAsyncTask ClearAll(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // Sends an IQ set with a MediaIQQuery using the remove action. OnClearAllResponse
            // handles the reply, and completed and userState are handed to SendAsync with it.
            return Session.SendAsync(new ZALRELIN.Device.Android.Protocols.Packets.IQPacket(ZALRELIN.Device.Android.Protocols.Packets.IQPacketType.@set, new ZALRELIN.Device.Android.Protocols.Packets.MediaIQQuery(EmbeddedStrings.DecodeString(1584), ZALRELIN.Device.Android.Protocols.Packets.MediaAction.remove)), new ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventHandler(OnClearAllResponse), completed, userState);
        }
        
        private void OnClearAllResponse(object sender, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs e)
        {
            // Only a response state counts as success; then the local entries are cleared and the
            // log is marked Synced. Any other state keeps the entries and marks the log Pending,
            // so a later Change preparation loads it again.
            if ((e.State == ZALRELIN.Device.Android.Protocols.Packets.IQResponseType.response))
            {
                // Clean call log.
                callLog.ListClear();
                callLog.SyncState = ZALRELIN.Device.SyncState.Synced;
            }
            else
            {
                callLog.SyncState = ZALRELIN.Device.SyncState.Pending;
            }
        }
        
        public ZALRELIN.Device.IAsyncTask PrepareSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case ZALRELIN.Device.PurposeOfPrepareSave.Add:
                    // Adding needs no device data, so a DummyAsyncTask created with true is
                    // returned without sending anything.
                    return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);
                case ZALRELIN.Device.PurposeOfPrepareSave.Change:
                    // A Synced log is used as it is. Otherwise the log is loaded first, for
                    // example after a failed ClearAll left it Pending.
                    if ((callLog.SyncState == ZALRELIN.Device.SyncState.Synced))
                    {
                        return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);
                    }
                    return callLog.Load(completed, userState);
                case ZALRELIN.Device.PurposeOfPrepareSave.Clear:
                    // Clean call log from device.
                    return ClearAll(completed, userState);
                default:
                    // Any purpose other than Add, Change or Clear throws.
                    throw new System.ArgumentOutOfRangeException("purpose");
            }
        }
        
        public ZALRELIN.Device.IAsyncTask CheckSave(ZALRELIN.Device.PurposeOfPrepareSave purpose, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
        {
            // Returns null for every purpose, so callers get no task to wait on.
            return null;
        }
        
        /// <summary>
        /// AndroidDevice instance that this instance belongs to.
        /// </summary>
        public ZALRELIN.Device.Android.AndroidDevice Device
        {
            get
            {
                return device;
            }
        }
        
        public DeviceSession Session
        {
            get
            {
                // Read from the device on each access rather than stored here.
                return device.Session;
            }
        }
        
        public ZALRELIN.Device.ICallItemList CallLog
        {
            get
            {
                return callLog;
            }
        }
        
        public ZALRELIN.Device.CallCapacitabilities Capacitabilities
        {
            get
            {
                return ZALRELIN.Device.CallCapacitabilities.Call | ZALRELIN.Device.CallCapacitabilities.Hangup;
            }
        }
        
        public ZALRELIN.Device.IAsyncTask Hangup(ZALRELIN.Device.SyncCompletedHandler completed)
        {
            // Sends an IQ set carrying a CallQuery with the hangup action; no response handler or
            // user state is passed.
            return Session.SendAsync(ZALRELIN.Device.Android.Protocols.Packets.IQPacketType.set, new ZALRELIN.Device.Android.Protocols.Packets.CallQuery(ZALRELIN.Device.Android.Protocols.Packets.MediaAction.hangup), completed, null);
        }
        
        public event ZALRELIN.Device.CallInEventHandler CallInNotification
        {
            add
            {
                ZALRELIN.Device.CallInEventHandler handler = callInNotification;
                ZALRELIN.Device.CallInEventHandler eventCopy;
                do
                {
                    eventCopy = handler;
                    // Lock-free subscribe: the value is combined into the snapshot, which is
                    // swapped in only if the field still holds that snapshot. CompareExchange
                    // returns the field's actual value. If another thread changed it in the
                    // meantime, say from A to A+B, the loop retries with A+B as the new snapshot.
                    handler = System.Threading.Interlocked.CompareExchange<ZALRELIN.Device.CallInEventHandler>(ref callInNotification, ((ZALRELIN.Device.CallInEventHandler)(System.Delegate.Combine(eventCopy, value))), handler);
                }
                while ((handler != eventCopy));
            }
            remove
            {
                ZALRELIN.Device.CallInEventHandler handler = callInNotification;
                ZALRELIN.Device.CallInEventHandler eventCopy;
                do
                {
                    eventCopy = handler;
                    // The same retry loop for unsubscribing, using Delegate.Remove on the
                    // snapshot.
                    handler = System.Threading.Interlocked.CompareExchange<ZALRELIN.Device.CallInEventHandler>(ref callInNotification, ((ZALRELIN.Device.CallInEventHandler)(System.Delegate.Remove(eventCopy, value))), handler);
                }
                while ((handler != eventCopy));
            }
        }
    }
}
