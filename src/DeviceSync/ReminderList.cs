using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// Provides access to blackberry 10 calendar reminder list.
    /// </summary>
    internal class ReminderList : DataItemList<ReminderItem, ICalendarReminderItem>, ICalendarReminderList
    {
        public ReminderList()
        {

        }

        #region ICalendarReminderList Members

        /// <summary>
        /// The minutes value is stored as given; no range check is made.
        /// </summary>
        public ICalendarReminderItem Add(long minutes)
        {
            var calendarReminder = new ReminderItem(minutes);
            Add(calendarReminder);
            return calendarReminder;
        }

        /// <summary>
        /// 根据指定的提醒 ID 查找日程中对应的提醒。
        /// </summary>
        /// <param name="id">提醒 ID。</param>
        /// <returns>返回 null，表示未找到提醒 ID 对应的提醒。</returns>
        ICalendarReminderItem ICalendarReminderList.Find(int id)
        {
            return FindById(id);
        }

        /// <summary>
        /// Returns the first reminder with the given id, or null if none matches.
        /// </summary>
        public ReminderItem FindById(int id)
        {
            foreach (var from in this)
            {
                if (from.Id == id)
                {
                    return from as ReminderItem;
                }
            }

            return null;
        }

        /// <summary>
        /// 移除指定索引处的提醒。
        /// </summary>
        /// <param name="index">要移除的提醒的索引。</param>
        void ICalendarReminderList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        /// <summary>
        /// 获取在指定索引处的提醒。
        /// </summary>
        /// <param name="index">要获取或设置的元素的从零开始的索引。</param>
        /// <returns></returns>
        ICalendarReminderItem ICalendarReminderList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion
    }
}
