/*
 * Response listing contact accounts, each read from a repeated account element into an AccountNode
 * holding name, type and sync.
 */
using System.Xml.Serialization;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
	/// <summary>
	/// 联系人账号响应
	/// </summary>
	public class ContactAccountResponse : IQResponse
	{
		public class AccountNode
		{
			public string name;
            public string type;
            public int sync;
		}
        /// <summary>
        /// 联系人账号列表
        /// </summary>
		[XmlElement("account")]
		public AccountNode[] items;
	}
}
