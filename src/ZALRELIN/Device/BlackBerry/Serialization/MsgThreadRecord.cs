/*
 * Message storage shape. A thread record holds counts, a snippet, a time, participant numbers and
 * its items, and each item record holds one message with its attachments.
 */
namespace ZALRELIN.Device.BlackBerry.Serialization {
    using System;
    using System.Xml.Serialization;

    internal class MsgThreadRecord:DataRecord {
         
        public int Id;
 
        public int MessageCount;
        
        public int UnReadCount;
        
        public bool AllRead;
        
        public string Snippet;

        public DateTime Time;

        public string[] Numbers;

        public string DisplayName;

        /// <summary>
        /// SmsThreadList enumerates this array when loading and turns each element into an SmsItem
        /// of the thread.
        /// </summary>
        public MsgItemRecord[] Items;

    }

    internal class MsgItemRecord:DataRecord {
         
        public int Id;

        public string Content;
      
        public string Number;
      
        public SmsType SmsType;
      
        public DateTime Time;

        public SmsSendState SendState;

        public string ContactId;
      
        public int ThreadId;

        public bool Locked;

        public bool Read;

        public SmsAttachmentRecord[] Attachments;
	}

    /// <summary>
    /// Attachments reuse the file media fields and add a 64-bit id and a type string.
    /// </summary>
    internal class SmsAttachmentRecord : FileMediaRecord {
        public Int64 Id;

        public string Type;
    }
}
