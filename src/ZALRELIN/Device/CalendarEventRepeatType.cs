namespace ZALRELIN.Device
{
    /// <summary>
    /// 指定日历重复类型。
    /// </summary>
    public enum CalendarEventRepeatType
    {
        /// <summary>
        /// 指定不重复。
        /// </summary>
        None = 0,
        /// <summary>
        /// 指定不重复。
        /// </summary>
        Never = 0,
        /// <summary>
        /// 指定每天重复。
        /// </summary>
        EveryDay = 1,
        /// <summary>
        /// Values are set explicitly. Keep them unchanged if they are stored or exchanged, since 0
        /// has two names, None and Never.
        /// </summary>
        EveryWorkingDay = 2,
        /// <summary>
        /// 指定每周重复。
        /// </summary>
        EveryWeek = 3,
        /// <summary>
        /// 指定每两周重复。
        /// </summary>
        EveryTwoWeeks = 4,
        /// <summary>
        /// 指定每月中的周数。
        /// </summary>
        EveryMonthWeeks = 5,
        /// <summary>
        /// 指定每月重复。
        /// </summary>
        EveryMonth = 6,
        /// <summary>
        /// 指定每年重复。
        /// </summary>
        EveryYear = 7
    }
}
