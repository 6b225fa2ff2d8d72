using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// An item of a device list that keeps its original, current and proposed records, as a DataRow does.
    /// </summary>
    public interface IDataItem
    {
        void Attach(DataItemListInternal owner);
        void Detach();
        void BeginEdit();
        void EndEdit();
        void CancelEdit();
        void AcceptChanges();
        void RejectChanges();
        void Delete();
        void SetAdded();
        void SetModified();
        bool Modified { get; }
        object Record { get; }
        object OriginalRecord { get; }
        DataItemState ItemState { get; }
        bool ItemExists { get; }
        bool HasChange { get; }
    }

    /// <summary>
    /// A list of data items that tracks their changes.
    /// </summary>
    public interface IDataItemList
    {
    }

    /// <summary>
    /// The state of a data item; the values are those of System.Data.DataRowState.
    /// </summary>
    [Flags]
    public enum DataItemState
    {
        Detached = 1,
        Unchanged = 2,
        Added = 4,
        Deleted = 8,
        Modified = 16,
    }

    /// <summary>
    /// What is done to a data item.
    /// </summary>
    public enum DataItemAction
    {
        Add,
        Change,
        Delete,
        Commit,
        Rollback,

        // The Android device (App.Sms) uses these.
        Order,
        /// <summary>The list was emptied or reset.</summary>
        Clear,
        /// <summary>The list was filled from the device.</summary>
        Initialized,
    }

    public delegate void DataItemChangeEventHandler(object sender, DataItemChangeEventArgs e);

    public delegate void DataItemCommitEventHandler(object sender, DataItemCommitEventArgs e);

    internal static class Strings
    {
        internal const string NotUnchanged = "The item's state is not Unchanged.";
    }
}
