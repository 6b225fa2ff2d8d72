/*
 * Reads and writes simple key/value settings stored as child elements of an XmlElement: the key is
 * the child's name and the value is its inner text. Every lookup scans only the direct children,
 * matches names case-insensitively under the current culture and takes the first hit. The setters
 * go through GetOrCreateNode, which reuses an existing child or appends a new one created from the
 * element's owner document. AddChild always appends.
 */
using System;
using System.Xml;
namespace A
{
    [VSK]
    public static class XmlUtil
    {
        #region 转换
        /// <summary>
        /// 得到指定的节点值
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        [VSK]
        public static string GetValue(XmlElement element, string key)
        {
            return XmlUtil.GetValue(element, key, string.Empty);
        }

        /// <summary>
        /// 得到指定的key的值
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        [VSK]
        public static string GetValue(XmlElement element, string key, string defaultValue)
        {
            // Only element children are considered here, so text or comment nodes never match; the
            // InnerText of a matching child includes the text of all its descendants.
            foreach (XmlNode xmlNode in element.ChildNodes)
            {
                if (xmlNode.NodeType == XmlNodeType.Element)
                {
                    if (string.Equals(xmlNode.Name, key, System.StringComparison.CurrentCultureIgnoreCase))
                        return xmlNode.InnerText;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// 得到指定的节点值
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        [VSK]
        public static object GetObjectValue(XmlElement element, string key, object defaultValue)
        {
            // Unlike GetValue, the result type depends on the outcome: a match returns the child's
            // text as a string, while a miss returns defaultValue unchanged, whatever its type.
            foreach (XmlNode xmlNode in element.ChildNodes)
            {
                if (xmlNode.NodeType == XmlNodeType.Element)
                {
                    if (string.Equals(xmlNode.Name, key, System.StringComparison.CurrentCultureIgnoreCase))
                        return xmlNode.InnerText;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// 给指定key的节点赋值
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        [VSK]
        public static void SetValue(XmlElement element, string key, int value)
        {
            // The number is formatted with the current culture, so the stored text can differ
            // between thread cultures; the getters return it unparsed.
            XmlUtil.SetValue(element, key, value.ToString(System.Globalization.CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// 给指定key的节点赋值
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        [VSK]
        public static void SetValue(XmlElement element, string key, string value)
        {
            XmlNode xmlNode = XmlUtil.GetOrCreateNode(element, key);
            if (xmlNode != null)
                xmlNode.InnerText = value;
        }

        /// <summary>
        /// 给指定key的节点赋值
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        [VSK]
        public static void SetValue(XmlElement element, string key, object value)
        {
            XmlNode xmlNode = XmlUtil.GetOrCreateNode(element, key);
            if (xmlNode != null)
            {
                // A null value writes an empty string, so the child still exists afterwards and
                // GetValue returns empty rather than its default.
                if (value != null)
                    xmlNode.InnerText = value.ToString();
                else
                    xmlNode.InnerText = string.Empty;
            }
        }

        /// <summary>
        /// 删除指定key的节点
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        [VSK]
        public static void RemoveNode(XmlElement element, string key)
        {
            // Only the first matching child is removed; any later children with the same name
            // remain.
            XmlNode xmlNode = XmlUtil.FindNode(element, key);
            if (xmlNode != null)
                element.RemoveChild(xmlNode);
        }

        /// <summary>
        /// 获取节点
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        [VSK]
        public static System.Xml.XmlNode FindNode(XmlElement element, string key)
        {
            // Unlike the getters, this checks every child node type, not only elements.
            foreach (XmlNode xmlNode in element.ChildNodes)
            {
                if (string.Equals(xmlNode.Name, key, System.StringComparison.CurrentCultureIgnoreCase))
                    return xmlNode;
            }
            return null;
        }

        /// <summary>
        /// 得到指定节点，如果不存在，则创建
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        [VSK]
        public static System.Xml.XmlElement GetOrCreateNode(XmlElement element, string key)
        {
            XmlNode xmlNode1 = XmlUtil.FindNode(element, key);
            if (xmlNode1 == null)
            {
                // The new element takes the key's exact casing and is appended after the existing
                // children.
                xmlNode1 = element.OwnerDocument.CreateElement(key);
                element.AppendChild(xmlNode1);
            }
            // If FindNode matched a non-element node, this cast yields null and nothing is
            // created, so the SetValue overloads skip the write.
            return xmlNode1 as XmlElement;
        }

        /// <summary>
        /// 添加一个子节点
        /// </summary>
        /// <param name="element"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        [VSK]
        public static XmlElement AddChild(XmlElement element, string key)
        {
            // There is no existence check: repeated calls create same-named siblings, and the
            // lookups above only ever see the first of them.
            XmlElement xmlElement = element.OwnerDocument.CreateElement(key);
            element.AppendChild(xmlElement);
            return xmlElement;
        }
        #endregion
    }
}
