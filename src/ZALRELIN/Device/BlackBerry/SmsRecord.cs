/*
 * Holds one text message, with its content, number, type, send state, thread id, flags and
 * attachments, and formats a short description from its content, id and attachment count.
 */
namespace ZALRELIN.Device.BlackBerry
{
    using System;
    using DeviceSync;

    public class SmsRecord : DataRecord
    {
        public int Id;
        public string Subject;
        public string Content;
        public string Number;
        public SmsType SmsType;
        public DateTime Time;
        public SmsSendState SendState;
        public string ContactId;
        /// <summary>
        /// Starts as an empty array so ToString can read Length even when no attachments were set;
        /// assigning null would make ToString throw.
        /// </summary>
        public BB10SmsAttachRecord[] Attachments = new BB10SmsAttachRecord[0];
        public int ThreadId;
        public bool Locked;
        public bool Read;

        public override string ToString()
        {
            return string.Format(ResourceStrings.GetResourceString(24898), this.Content, this.Id, this.Attachments.Length);
        }
    }
}
