using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 日期事件元素
    /// </summary>
    public interface IContactDateProperty : INamedProperty
    {
        /// <summary>
        /// 日期时间
        /// </summary>
        DateTime Value { get; set; }
    }
}
