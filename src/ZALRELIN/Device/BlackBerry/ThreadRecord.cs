/*
 * Holds one message thread, with its counts, snippet, participants and its messages in Items.
 * SmsThreadSyncTask enumerates Items for each thread, so a thread whose Items is null fails that
 * sync.
 */
namespace ZALRELIN.Device.BlackBerry
{
    using System;
    using System.Collections.Generic;
    using DeviceSync;

    public class ThreadRecord : DataRecord
    {
        public int Id;
        public int MessageCount;
        public int UnReadCount;
        public bool AllRead;
        public string Snippet;
        public DateTime Time;
        public string[] Numbers;
        public string DisplayName;
        public SmsRecord[] Items;
        public SmsContactName[] NameArray;
        public string AccountId;
        public List<int> Ids;

        public override string ToString()
        {
            // Five values are passed as one object array to the resource format string: display
            // name, id, message count, unread count and snippet.
            return string.Format(ResourceStrings.GetResourceString(24779), new object[] { this.DisplayName, this.Id, this.MessageCount, this.UnReadCount, this.Snippet });
        }
    }
}
