using System;

namespace ZALRELIN.Serialization
{
    /// <summary>
    /// 标示类型
    /// </summary>
    public enum NSDataType
    {
        /// <summary>
        /// 未知类型
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// 空类型
        /// </summary>
        Null = 1,
        /// <summary>
        /// 布尔类型
        /// </summary>
        Boolean = 2,
        /// <summary>
        /// 长整型
        /// </summary>
        Integer = 3,
        /// <summary>
        /// 实数类型
        /// </summary>
        Real = 4,
        /// <summary>
        /// 时间日期类型
        /// </summary>
        Date = 5,
        /// <summary>
        /// 二进制数据类型
        /// </summary>
        Data = 6,
        /// <summary>
        /// 字符串类型
        /// </summary>
        String = 7,
        /// <summary>
        /// 编码类型
        /// </summary>
        UID = 8,
        /// <summary>
        /// 数组类型
        /// </summary>
        Array = 9,
        /// <summary>
        /// 字典类型
        /// </summary>
        Dict = 10,
    }

    /// <summary>
    /// PList存储类型
    /// </summary>
    public enum NSPropertyListFormat
    {
        /// <summary>
        /// 未知类型
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// XML 存储类型
        /// </summary>
        XML = 1,
        /// <summary>
        /// 二进制存储类型
        /// </summary>
        Binary = 2,
    }
}
