/*
 * Calendar event visibility levels, with zero as Default.
 */
namespace ZALRELIN.Device
{
    /// <summary>
    /// 指定日历能见性类型。
    /// </summary>
    public enum CalendarEventVisibility
    {
        Default = 0,
        Confidential = 1,
        Private = 2,
        Public = 3
    }
}
