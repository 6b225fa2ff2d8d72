/*
 * Models text-message threads: SmsThreadList2 wraps the threads, and each SmsThread2 holds counts,
 * a snippet, its numbers and its SmsMessage items. A message may carry MessageAttachment entries,
 * which reuse MediaFile's file and thumbnail fields and add a long Id.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync
{
    class SmsThreadList2
    {
        public SmsThread2[] Threads;
    }

    class SmsThread2 : DataRecord
    {
        public int Id;

        public int MessageCount;

        public int UnReadCount;

        public bool AllRead;

        public string Snippet;

        public DateTime Time;

        public string[] Numbers;

        public string DisplayName;

        public SmsMessage[] Items;
    }

    class SmsMessage : DataRecord
    {
        public int Id;
        public string Number;
        public string Subject;
        public string Content;

        public SmsType SmsType;

        public DateTime Time;

        public SmsSendState SendState;

        /// <summary>
        /// ContactId is a string here, while the message Id and ThreadId are ints.
        /// </summary>
        public string ContactId;

        public int ThreadId;
        public bool Locked;
        public bool Read;
        public MessageAttachment[] Attachments;
    }

    class MessageAttachment : MediaFile
    {
        public long Id;
    }
}
