using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Calendar list with the same Add, RemoveAt, Find shape as the event list.
    /// </summary>
    public interface ICalendarList : ICollection<ICalendar>, IMobileListSync
    {
        /// <summary>
        /// 添加一个新的记录
        /// </summary>
        /// <returns></returns>
        ICalendar Add();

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
        ICalendar Find(int id);

        /// <summary>
        /// 返回指定索引处的记录
        /// </summary>
        ICalendar this[int index] { get; }

        /// <summary>Drops the changes not yet saved (the lists' DataItemList does it).</summary>
        void RejectChanges();
    }
}
