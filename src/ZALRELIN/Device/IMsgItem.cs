/*
 * Declares a text message with editable content, addressing, type, time, send state and lock and
 * read flags, plus a get-only thread id.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IMsgItem : IDataItem, IIntIdKeyDataItem, IMobileItemSync
    {
        string Number { get; set; }

        string Subject { get; set; }

        string Body { get; set; }

        SmsType SmsType { get; set; }

        DateTime Time { get; set; }

        SmsSendState SendState { get; set; }

        /// <summary>
        /// ContactId is a string here, whereas ICallItem uses an int.
        /// </summary>
        string ContactId { get; set; }

        int ThreadId { get; }

        bool Locked { get; set; }

        bool Read { get; set; }
    }
}
