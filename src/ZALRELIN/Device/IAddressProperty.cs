using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 提供对联系人通信信息的抽象。
    /// </summary>
    public interface IAddressProperty : INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
    {
        /// <summary>
        /// 获取或设置国家。
        /// </summary>
        string Country { get; set; }

        /// <summary>
        /// 获取或设置省市。
        /// </summary>
        string Province { get; set; }

        /// <summary>
        /// 获取或设置城市。
        /// </summary>
        string City { get; set; }

        /// <summary>
        /// 获取或设置街道。
        /// </summary>
        string Street { get; set; }

        /// <summary>
        /// 获取或设置门址。
        /// </summary>
        string Address { get; set; }

        /// <summary>
        /// 获取或设置邮编。
        /// </summary>
        string PostalCode { get; set; }

        /// <summary>
        /// 获取或设置邮箱。
        /// </summary>
        string POBox { get; set; }

        /// <summary>
        /// 保存备注。
        /// </summary>
        string ExtendedData { get; set; }
    }
}
