/*
 * Battery level notification kinds: low, normal and ok.
 */
namespace ZALRELIN.Device
{
    /// <summary>
    /// 电池电量通知类型。
    /// </summary>
    public enum BatteryNotifyType
    {
        low,
        normal,
        ok
    }
}
