/*
 * Call ability bits that combine with bitwise OR; the value 1 is not assigned.
 */
namespace ZALRELIN.Device
{
    using System;

    /// <summary>
    /// 指定操作能力的常量
    /// </summary>
    [Flags]
    public enum CallCapacitabilities
    {
        None = 0,
        Call = 2,
        Hangup = 4,
        CallInNotify = 8
    }
}
