/*
 * Sends pending SMS thread and message edits to the device as one batch request and applies the
 * ids the device returns. OnWork walks the given page tasks and keeps those that are
 * DataItemSyncTask instances for an SmsThreadItem or SmsMessage. It indexes each of these by its
 * current id and collects the node from its already-built update query. If anything was collected,
 * it sends one SmsBatchUpdateQuery and waits on it. The response handler looks up each returned
 * node by oldid in the two dictionaries, writes the new id back, and for messages also fills in
 * attachment record ids.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    internal class SmsUpdateTask : AsyncTask
    {
        private SmsManager manager;
        private PageReadTask[] updatedItems;
        /// <summary>
        /// Both dictionaries are keyed by the item's id before the update, because the device
        /// reports each result under oldid; OnWork rebuilds them on every call.
        /// </summary>
        private Dictionary<Int32, SmsThreadItem> threads;
        private Dictionary<Int32, SmsMessage> messages;
        public SmsUpdateTask(SmsManager manager, PageReadTask[] updatedItems, SyncCompletedHandler completedHandler, Object userState) : base(completedHandler, userState)
        {
            this.manager = manager;
            this.updatedItems = updatedItems;
        }
        #region IAsyncTask Members
        protected override bool OnWork(object workUserState)
        {
            threads = new Dictionary<int, SmsThreadItem>();
            messages = new Dictionary<int, SmsMessage>();

            List<DataSubNode> items = new List<DataSubNode>();
            foreach (PageReadTask item in updatedItems)
            {
                DataItemSyncTask itemTask = item as DataItemSyncTask;
                if (itemTask != null)
                {
                    SmsThreadItem thread = itemTask.Item as SmsThreadItem;
                    if (thread != null)
                    {
                        // A later item with the same id overwrites the earlier dictionary entry,
                        // though both nodes are still sent.
                        threads[thread.Id] = thread;
                        // Reuses the node from the item's pending query, so the item task must
                        // already hold an SmsThreadUpdateQuery or the cast throws.
                        items.Add(((SmsThreadUpdateQuery)itemTask.CurrentPacket.Query).thread);
                    }
                    else
                    {
                        SmsMessage sms = itemTask.Item as SmsMessage;
                        if (sms != null)
                        {
                            messages[sms.Id] = sms;
                            items.Add(((SmsUpdateQuery)itemTask.CurrentPacket.Query).sms);
                        }
                    }
                }
            }
            // When no thread or message nodes were collected, no packet is sent and OnWork returns
            // true at once.
            if (updatedItems.Length > 0 && items.Count > 0)
            {
                DeviceSession session = manager.Device.Session;
                IQPacket packet = new IQPacket(IQPacketType.set, new SmsBatchUpdateQuery(MediaAction.batch, items.ToArray()));
                // The result is whatever WaitTaskDone reports for the send task; all id updates
                // happen inside the response callback.
                return WaitTaskDone(
                    session.SendAsync(packet, (sender, e) =>
                    {
                        // On a non-response state nothing is updated, so the items keep their old
                        // ids.
                        if (e.State == IQResponseType.response)
                        {
                            SmsBatchResponse batchResponse = e.GetResponse<SmsBatchResponse>();
                            #region sms thread batch response
                            {
                                SmsThreadResponse.SmsThreadNode[] threadResponseNodes = batchResponse.thread;
                                if (threadResponseNodes != null)
                                {
                                    foreach (SmsThreadResponse.SmsThreadNode node in threadResponseNodes)
                                    {
                                        SmsThreadItem sms;
                                        // Returned nodes whose oldid matches no sent thread are
                                        // ignored.
                                        if (threads.TryGetValue(node.oldid, out sms))
                                        {
                                            sms.Id = node.id;
                                            sms.AcceptChanges();
                                        }
                                    }
                                }
                            }
                            #endregion
                            #region sms batch response
                            {
                                SmsResponse.SmsNode[] smsResponseNodes = batchResponse.sms;
                                if (smsResponseNodes != null)
                                {
                                    foreach (SmsResponse.SmsNode node in smsResponseNodes)
                                    {
                                        SmsMessage sms;
                                        if (messages.TryGetValue(node.oldid, out sms))
                                        {
                                            sms.Id = node.id;
                                            if (node.parts != null && node.parts.Length > 0)
                                            {
                                                if (sms.AttachmentList != null)
                                                {
                                                    // Part ids are applied only when there is exactly
                                                    // one more part than attachments. For example, 2
                                                    // attachments and 3 parts give attachment 0
                                                    // parts[0].id and attachment 1 parts[1].id, and
                                                    // parts[2] goes unused. Any other count leaves the
                                                    // attachment record ids unchanged, while the message
                                                    // id is still updated and accepted.
                                                    if (sms.AttachmentList.Count == node.parts.Length - 1)
                                                    {
                                                        for (int i = 0; i < node.parts.Length; i++)
                                                        {
                                                            if (i < sms.AttachmentList.Count)
                                                            {
                                                                // Every attachment entry must be an AttachmentItem
                                                                // or this cast throws.
                                                                AttachmentItem msg = (AttachmentItem)sms.AttachmentList[i];
                                                                msg.RecordId = node.parts[i].id;
                                                                msg.AcceptChanges();
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            sms.AcceptChanges();
                                        }
                                    }
                                }
                            }
                            #endregion
                        }
                    }, null));
            }
            return true;
        }
        #endregion
    }
}
