/*
 * Declares the date format, device time and network-time flag, which are loaded through read sync.
 */
using System;

namespace ZALRELIN.Device
{
    public interface IDatetimeSetting : IMobileReadSync
    {
        /// <summary>
        /// 日期格式
        /// </summary>
        string Format { get; set; }
        DateTime Time { get; set; }
        bool UseNetworkTime { get; set; }
    }
}
