/*
 * XML shapes for contact groups. ContactGroupQuery carries one group record and an action under
 * the contactgroup namespace. ContactGroupResponse returns records as repeated contactgroup
 * elements with no wrapping array element. Both share ContactGroupNode, where id and oldid are
 * attributes and the remaining fields are child elements; oldid is left out when it is 0 because
 * of its default value.
 */
using ZALRELIN.Serialization;
using System.Xml.Serialization;
using System.ComponentModel;

namespace ZALRELIN.Device.Android.Protocols.Packets
{
	/// <summary>
	/// 联系人组响应
	/// </summary>
	public class ContactGroupResponse : IQResponse
	{
        #region 字段
        /// <summary>
        /// 联系人组记录
        /// </summary>
        [XmlElement("contactgroup")]
        public ContactGroupNode[] items;
        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        public ContactGroupResponse()
            : base()
        {
        }
	}
    /// <summary>
    /// 联系人组查询命令
    /// </summary>
    public class ContactGroupQuery : IQQuery
    {
        #region 常量
        /// <summary>
        /// Passed to the IQQuery base as the namespace; it matches the element name used for the
        /// item field below.
        /// </summary>
        const string ContactNS = "contactgroup";
        #endregion

        #region 字段
        /// <summary>
        /// 动作
        /// </summary>
        public MediaAction action;
        /// <summary>
        /// 查询的记录
        /// </summary>
        [XmlElement("contactgroup")]
        public ContactGroupNode item;
        #endregion

        #region 构造
        /// <summary>
        /// 构造函数
        /// </summary>
        public ContactGroupQuery(MediaAction action, ContactGroupNode item)
            : base(ContactNS)
        {
            this.action = action;
            this.item = item;
        }
        #endregion
    }
    /// <summary>
    /// 联系人组记录
    /// </summary>
    public class ContactGroupNode
    {
        #region 字段
        /// <summary>
        /// ID
        /// </summary>
        [XmlAttribute]
        public int id;
        /// <summary>
        /// 对方设备ID
        /// </summary>
        [XmlAttribute]
        [DefaultValue(0)]
        public int oldid;
        /// <summary>
        /// These fields carry no XML attributes, so XmlSerializer writes each as a child element in
        /// declaration order, including version and dirty even when they are 0.
        /// </summary>
        public string name;
        public string note;
        public string systemid;
        public string accountname;
        public string accounttype;
        public string sourceid;
        public int version;
        public int dirty;
        #endregion
    }
}
