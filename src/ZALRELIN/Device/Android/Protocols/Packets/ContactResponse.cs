/*
 * XML form of contact data exchanged with the device. ContactResponse holds repeated contact
 * elements, each a ContactNode made of scalar fields plus wrapped lists of numbers, emails,
 * addresses, organizations and other details. The node and all list item types derive from
 * DataSubNode, so each carries id, oldid and state attributes: the id on this device, the matching
 * id on the other device, and an update state. Fields with a DefaultValue are omitted from the XML
 * while they hold that value.
 */
using ZALRELIN.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
	/// <summary>
	/// 联系人相应
	/// </summary>
	public class ContactResponse : IQResponse
	{
		#region 常量
		const string ContactNS="contact";
		#endregion

        #region 字段
        /// <summary>
        /// ContactNS names both this repeated element and ContactNode's root, so the two stay in
        /// step if it changes.
        /// </summary>
        [XmlElement(ContactNS)]
		public ContactNode[] items;
        #endregion

        #region 构造
		public ContactResponse()
			: base()
		{ }
		#endregion

        //联系人
		[XmlRoot(ContactNS)]
        public class ContactNode:DataSubNode
		{
		    //字段
			[XmlAttribute]
			public string sourceid;
            [DefaultValue(0)]
			public int contactid;
			/// <summary>
			/// nameid is tagged XmlKey alongside the XmlKey id inherited from DataSubNode, and it
			/// is left out when it is 0.
			/// </summary>
			[XmlKey]
            [DefaultValue(0)]
			public int nameid;
            [DefaultValue(0)]
			public int version;
			public string accountname;
			public string accounttype;			
			public string name;
			public string familyname;
			public string givenname;
			public string middlename;
			public string prefix;
			public string suffix;
			public string phoneticfamily;
			public string phoneticmiddle;
			public string phoneticgiven;
			public string ringtone;
			public string icondata;
			public string icon;
            [DefaultValue(0)]
			public int dirty;			
            [DefaultValue(0)]
			public int stared;
			/// <summary>
			/// Each list is written as a wrapper element with one item child per entry, e.g. a
			/// number wrapper holding item elements with name and primary attributes and the number
			/// as text; a null array writes no wrapper.
			/// </summary>
			[XmlArray("number")]   //电话号码
			[XmlArrayItem(ElementName = "item")]
			public TextItem[] numbers;
			[XmlArray("email")]   //电子邮件
			[XmlArrayItem(ElementName = "item")]
            public TextItem[] emails;
			[XmlArray(ElementName = "im")]    //即时通信
			[XmlArrayItem(ElementName = "item")]
			public TextItem[] ims;
			[XmlArray(ElementName = "groups")]  //群组
			[XmlArrayItem(ElementName = "item")]
			public GroupItem[] groups;
			[XmlArray(ElementName = "address")]  //地址
			[XmlArrayItem(ElementName = "item")]
			public AddressItem[] addresses;
			[XmlArray(ElementName = "organization")]  //组织
			[XmlArrayItem(ElementName = "item")]
			public OrganizationItem[] organizations;
			[XmlArray(ElementName = "nickname")]  //昵称
			[XmlArrayItem(ElementName = "item")]
			public NamelessItem[] nicknames;
			[XmlArray(ElementName = "website")]  //网站
			[XmlArrayItem(ElementName = "item")]
			public NamelessItem[] websites;
			[XmlArray(ElementName = "note")]  //注释
			[XmlArrayItem(ElementName = "item")]
            public NamelessItem[] notes;
			[XmlArray(ElementName = "date")]   //日期
			[XmlArrayItem(ElementName = "item")]
			public TextItem[] dates;
			[XmlArray(ElementName = "sip")]   //sip
			[XmlArrayItem(ElementName = "item")]
			public TextItem[] sip;
		}
		//分组
		public class GroupItem:DataSubNode
		{
			/// <summary>
			/// The group id is the item's text content, so an entry reads like an item element with
			/// id attributes around the number 5.
			/// </summary>
			[XmlText]
			public int groupid;
		}
		//地址
		public class AddressItem:DataSubNode
		{
			[XmlAttribute]
			public string name;
			public string address;
			public string street;
			public string city;
			public string province;
			public string country;
			public string postcode;
			public string pobox;
			public string neighborhood;
		}
		//无名条目
		[XmlRoot("item")]
		public class NamelessItem:DataSubNode
		{
			[XmlText]
			public string value;
		}
		//文本条目
		[XmlRoot("item")]
		public class TextItem:DataSubNode
		{
			[XmlAttribute]
			public string name;
			/// <summary>
			/// The value is the element text while name and primary are attributes; primary has no
			/// default value, so it is always written, 0 included.
			/// </summary>
			[XmlText]
			public string value;
			[XmlAttribute]
			public int primary;
		}
		//组织
		public class OrganizationItem:DataSubNode
		{
			[XmlAttribute]
			public string name;
			public string company;
			public string title;
			public string department;
			public string jobdescription;
			public string symbol;
			public string phoneticname;
			public string officelocation;
		}
	}
	/// <summary>
	/// 数据子节点
	/// </summary>
	public class DataSubNode
	{
		/// <summary>
		/// id has no default value, so it is written on every node and item, even when 0.
		/// </summary>
		[XmlAttribute]  //“我的设备”的id
		[XmlKey]
		public int id;
		[DefaultValue(0)]
		[XmlAttribute]  //“其他设备”中对应的id
		public int oldid;
		/// <summary>
		/// state is omitted from the XML while it is DataUpdateState.None.
		/// </summary>
		[XmlAttribute]
        [DefaultValue(DataUpdateState.None)]
		public DataUpdateState state;
	}
}
