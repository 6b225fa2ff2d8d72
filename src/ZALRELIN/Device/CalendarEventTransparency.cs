namespace ZALRELIN.Device
{
    /// <summary>
    /// 指定日历时效性。
    /// </summary>
    public enum CalendarEventTransparency
    {
        /// <summary>
        /// Busy is 0, so an unset field reads as Busy.
        /// </summary>
        Busy = 0,
        Free = 1,
        /// <summary>
        /// Not read from the store.
        /// </summary>
        Unknown = 2
    }
}
