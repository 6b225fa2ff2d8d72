/*
 * Declares the SMS contracts. Threads hold item lists and read state. Threads and items can both
 * be listed, found, added and removed, and they take part in mobile sync. Sending is offered both
 * by a thread and by the manager, each returning the new item and giving back the task through an
 * out parameter. A capability flag set, a message count and a notification event complete the
 * manager, and the remaining enums and struct describe message type, direction, send state, chat
 * type and contact names.
 */
using System;
using System.Collections.Generic;

using System.Collections;
using System.ComponentModel;

namespace ZALRELIN.Device
{
    public interface ISmsItem : IMsgItem, IDataItem, IIntIdKeyDataItem, IMobileItemSync
    {
        IAttachmentList Attachments { get; }

    }

    public interface ISmsItemList : ICollection, IMobileListSync
    {
        ISmsItem Add(SmsType SmsType, string numbers, string body);
        ISmsItem Find(int id);
        void Clear();
        bool Remove(ISmsItem value);
        void RemoveAt(int index);
        ISmsItem this[int index] { get; }
    }

    public interface ISmsThread : IDataItem, IIntIdKeyDataItem, IMobileItemSync
    {
        IAsyncTask Load(SyncCompletedHandler completed, object userState);
        /// <summary>
        /// The returned item and the out task are separate results. A caller that needs to follow
        /// the send must keep the task, since the handler alone does not return it.
        /// </summary>
        ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task);

        int MessageCount { get; }
        int UnReadCount { get; }
        bool AllRead { get; }
        string Snippet { get; }
        DateTime Time { get; }
        string[] Numbers { get; }
        string DisplayName { get; }
        SmsContactName [] Names { get; }
        ISmsItemList Items { get; }
    }

    public interface ISmsThreadList : ICollection, IMobileListSync
    {
        ISmsThread Add(int id);
        ISmsThread Add(int id, string[] numbers, DateTime lastTime);
        ISmsThread Find(int id);
        /// <summary>
        /// Finds a thread by its number set instead of by id. Passing null can't choose between the
        /// two overloads without a cast.
        /// </summary>
        ISmsThread Find(string[] numbers);
        void Clear();
        bool Remove(ISmsThread value);
        void RemoveAt(int index);
        ISmsThread this[int index] { get; }
    }

    /// <summary>
    /// Each capability has its own bit. Bit 0x01 has no name.
    /// </summary>
    [Flags]
    public enum SmsCapacitabilities
    {
        None            = 0x00,
        Thread          = 0x02,
        Folders         = 0x04,
        MMS             = 0x08,
        MultiRecipients = 0x10,
        SendMsg         = 0x20,
        ListRead        = 0x40,
        ListWrite       = 0x80,
        FromDevice      = 0x100,
        ToEmail         = 0x200,
        DeliverReport   = 0x400,
        SmsNotification = 0x800,
        Receive         = 0x1000,
        ListClear       = 0x2000,
        AddNumbers      = 0x4000,
        RemoveNumbers   = 0x8000,
        CanDeleteSms    = 0x10000,
        CanBackupSms    = 0x20000,
    }

    public delegate void SmsNotificationEventHandler(object sender, SmsNotificationEventArgs e);

    public interface ISmsManager
    {               
        ISmsThreadList Threads { get; }
        ISmsItemList AllSms { get; }
        ISmsItem SendSms(string toNumber, string content, SmsType smsType, SyncCompletedHandler completed, out IAsyncTask task);
        SmsCapacitabilities Capacitabilities { get; }

        int SMSCount { get; }

        event SmsNotificationEventHandler SmsNotification;
    }

    public enum SmsType
    {
        SMS = 0,
        MMS = 1,
        iMessage = 2,
        All = 3,
        /// <summary>
        /// The only negative value. All (3) sits after the real types, so code that iterates over
        /// the types has to skip both.
        /// </summary>
        Unknown = -1,
    }

    public enum SmsDirection
    {
        Inbox,
        Outbox,
    }

    public enum SmsSendState
    {
        /// <summary>
        /// Being 0, None is the default of an unset field of this type.
        /// </summary>
        None,
        InBox, 
        Sent, 
        Draft, 
        Pending, 
        Fail, 
        Sending,
        Error,
        NoService,
    }

    public enum SmsChatType
    {
        Chat,
        GroupChat,
    }

    /// <summary>
    /// A struct with public fields. A default value has null Number and ContactName and a ContactId
    /// of 0, and changing a field of one copy leaves other copies unchanged.
    /// </summary>
    public struct SmsContactName
    {
        public string Number;
        public int ContactId;
        public string ContactName;
    }
}
