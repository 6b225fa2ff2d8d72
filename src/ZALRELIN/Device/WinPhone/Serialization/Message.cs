/*
 * SMS data shapes. MessageContent holds the threads, each MsgThreadRecord nests its MsgItemRecord
 * messages, and each message can carry attachments.
 */
using System;

namespace ZALRELIN.Device.WinPhone.Serialization
{
    internal class MessageContent
    {
        public MsgThreadRecord[] Threads;
    }
    internal class MsgThreadRecord : DataRecord
    {
        public int Id;
        public int MessageCount;
        public int UnReadCount;
        public bool AllRead;
        public string Snippet;
        public DateTime Time;
        public string[] Numbers;
        public string DisplayName;
        public MsgItemRecord[] Items;
    }
    internal class MsgItemRecord : DataRecord
    {
        public int Id;
        public string Content;
        public string Number;
        public SmsType SmsType;
        public DateTime Time;
        public SmsSendState SendState;
        /// <summary>
        /// A string here, while CalllogRecord uses an int ContactId.
        /// </summary>
        public string ContactId;
        public int ThreadId;
        public bool Locked;
        public bool Read;
        public SmsAttachmentRecord[] Attachments;
    }
    /// <summary>
    /// Reuses all the file media fields, Thumbnail included, and adds its own Int64 Id and a Type
    /// string.
    /// </summary>
    internal class SmsAttachmentRecord : FileMediaRecord
    {
        public Int64 Id;
        public string Type;
    }
}
