using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Event list that supports list sync; Add takes no arguments and returns an empty event to
    /// fill in.
    /// </summary>
    public interface ICalendarEventList : ICollection<ICalendarEvent>, IMobileListSync
    {
        /// <summary>
        /// 添加一个新的记录
        /// </summary>
        /// <returns></returns>
        ICalendarEvent Add();

        /// <summary>
        /// 移除指定索引处的记录
        /// </summary>
        /// <param name="index"></param>
        void RemoveAt(int index);

        /// <summary>
        /// 查找指定的记录
        /// </summary>
        /// <param name="id">记录的唯一标识</param>
        /// <returns></returns>
        ICalendarEvent Find(int id);

        /// <summary>
        /// 返回指定索引处的记录
        /// </summary>
        ICalendarEvent this[int index] { get; }

        /// <summary>Drops the changes not yet saved (the lists' DataItemList does it).</summary>
        void RejectChanges();
    }
}
