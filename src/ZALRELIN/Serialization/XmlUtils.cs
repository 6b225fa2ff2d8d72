/*
 * Static helpers over the System.Xml DOM: lookups of attributes and child nodes that ignore case,
 * get-or-create of child elements, an integer parser that accepts decimal and two hex notations,
 * and a node copier that rebuilds a node inside a given XmlDocument. Reads match names through
 * SameText, while writes go through the DOM's exact-name methods. Copying runs from the public
 * XmlImportNode into ImportAttributes and ImportChildren, which call back into XmlImportNode for
 * each child. A subtree is therefore recreated with doc's factory methods, and the source nodes
 * stay where they are. No state is kept between calls.
 */
using System;
using System.Text;
using System.Globalization;

using System.Xml;

namespace ZALRELIN.Serialization
{
    public static class XmlUtils
    {
        /// <summary>
        /// Ignores case but not culture: string.Compare with ignoreCase uses the current culture.
        /// Two nulls compare equal.
        /// </summary>
        public static bool SameText(string a, string b)
        {
            return string.Compare(a, b, true) == 0;
        }

        /// <summary>
        /// Returns nDefault for null, empty or unparsable input. "0x1F" and "$1F" both give 31, and
        /// "12" gives 12.
        /// </summary>
        public static int StrToIntDef(string str, int nDefault)
        {
            int nRet = nDefault;
            if (!string.IsNullOrEmpty(str))
            {
                char chFirst = str[0];
                // The length check sends "0x" by itself to the decimal branch, where it fails and
                // yields the default.
                if (str.Length >= 3 && chFirst == '0')
                {
                    if (str[1] == 'X' || str[1] == 'x')
                    {
                        // HexNumber allows no sign or prefix, so "0xFFFFFFFF" wraps to -1 instead
                        // of failing.
                        bool bRet = int.TryParse(str.Substring(2), NumberStyles.HexNumber, null, out nRet);
                        if (!bRet)
                        {
                            // TryParse writes 0 to nRet on failure, so the default has to be put
                            // back.
                            nRet = nDefault;
                        }
                        return nRet;
                    }
                }
                if (chFirst == '$')
                {
                    // A lone "$" parses an empty string, which fails and yields the default.
                    bool bRet = int.TryParse(str.Substring(1), NumberStyles.HexNumber, null, out nRet);
                    if (!bRet)
                    {
                        nRet = nDefault;
                    }
                }
                else if (!int.TryParse(str, out nRet))
                {
                    nRet = nDefault;
                }
            }
            return nRet;
        }

        /// <summary>
        /// Returns the value of the first attribute whose name matches without regard to case, or
        /// null if there is none.
        /// </summary>
        public static string GetXmlNodeAttribute(XmlElement Node, string AttrName)
        {
            foreach (XmlAttribute attr in Node.Attributes)
            {
                if (SameText(attr.Name, AttrName))
                {
                    return attr.Value;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Falls back to AttrName2 when the first attribute is missing or empty, so an empty
        /// AttrName1 value is passed over.
        /// </summary>
        public static string GetXmlNodeAttribute(XmlElement Node, string AttrName1, string AttrName2)
        {
            string ret = GetXmlNodeAttribute(Node, AttrName1);
            if (string.IsNullOrEmpty(ret))
            {
                ret = GetXmlNodeAttribute(Node, AttrName2);
            }
            return ret;
        }

        public static void SetXmlNodeAttribute(XmlElement Node, string AttrName, string value)
        {
            // SetAttribute matches the exact name. With "name" present, setting "Name" adds a
            // second attribute instead of replacing it.
            Node.SetAttribute(AttrName, value);
        }

        /// <summary>
        /// Checks every child node type, not only elements, and returns the first name match, or
        /// null.
        /// </summary>
        public static XmlNode FindChildNode(XmlNode ParentNode, string childNodeName)
        {
            foreach (XmlNode item in ParentNode.ChildNodes)
            {
                if (SameText(item.Name, childNodeName))
                {
                    return item;
                }
            }
            return null;
        }

        public static XmlElement CheckAddChildElement(XmlNode ParentNode, string childNodeName)
        {
            XmlNode item = FindChildNode(ParentNode, childNodeName);
            if (item == null)
            {
                item = AddChildElement(ParentNode, childNodeName);
            }
            // A matching node that is not an element becomes null here, so callers must allow for
            // null even when a match exists.
            return item as XmlElement;
        }
        

        public static XmlElement AddChildElement(XmlNode ParentNode, string childNodeName)
        {
            XmlElement item;
            // An XmlDocument's OwnerDocument is null, so a document parent must create the element
            // itself.
            if (ParentNode is XmlDocument)
            {
                item = ((XmlDocument)ParentNode).CreateElement(childNodeName);
            }
            else
            {
                item = ParentNode.OwnerDocument.CreateElement(childNodeName);
            }
            ParentNode.AppendChild(item);
            return item;
        }

        /// <summary>
        /// Unlike FindChildNode, it looks only at elements and returns an empty string rather than
        /// null when none matches.
        /// </summary>
        public static string GetChildNodeInnerText(XmlNode ParentNode, string childNodeName)
        {
            foreach (XmlNode item in ParentNode.ChildNodes)
            {
                if (item.NodeType == XmlNodeType.Element)
                {
                    if (SameText(item.Name, childNodeName))
                    {
                        return item.InnerText;
                    }
                }
            }
            return string.Empty;
        }

        public static void SetChildNodeInnerText(XmlElement ParentNode, string childNodeName, string Value)
        {
            // Creates the child if it is missing, so a later GetChildNodeInnerText finds it.
            XmlNode item = CheckAddChildElement(ParentNode, childNodeName);
            if (item != null)
            {
                item.InnerText = Value;
            }
        }

        #region ImportNode

        public static void ImportAttributes(XmlDocument doc, XmlNode fromElem, XmlNode toElem)
        {
            int fromAttrCount = fromElem.Attributes.Count;

            for (int i = 0; i < fromAttrCount; i++)
            {
                // Skips attributes that are not specified, such as DTD defaults. SetNamedItem
                // replaces an attribute of the same name that toElem already has.
                if (fromElem.Attributes[i].Specified)
                {
                    toElem.Attributes.SetNamedItem(doc.ImportNode(fromElem.Attributes[i], true));
                }
            }
        }

        public static void ImportChildren(XmlDocument doc, XmlNode fromNode, XmlNode toNode, bool deep)
        {
            XmlNode child, nextChild;

            child = fromNode.FirstChild;

            while (child != null)
            {
                // The appended node is a new copy, so child stays in fromNode and its NextSibling
                // is still valid on the next line.
                toNode.AppendChild(XmlImportNode(doc, child, deep));

                nextChild = child.NextSibling;
                child = nextChild;
            }
        }

        private static XmlNode XmlImportNode(XmlDocument doc, XmlNode node, bool deep)
        {
            // Keeps the node's own prefix, local name and namespace, so only the top node of an
            // import can be renamed.
            return XmlImportNode(doc, node, node.Prefix, node.LocalName, node.NamespaceURI, true);
        }

        /// <summary>
        /// 导入XML节点
        /// </summary>
        /// <param name="doc">目标Document</param>
        /// <param name="node">源节点</param>
        /// <param name="newPrefix">前缀</param>
        /// <param name="newLocalName">新的本地名称</param>
        /// <param name="newNamespaceURI">命名空间</param>
        /// <param name="deep">导入子级</param>
        public static XmlNode XmlImportNode(XmlDocument doc, XmlNode node, string newPrefix, string newLocalName, string newNamespaceURI, bool deep)
        {
            // Throws for null and for node types with no case below, such as Document, Entity,
            // Notation or EndElement.
            XmlNode newNode = null;
            if (node == null)
            {
                throw new InvalidOperationException("node 不能为空");
            }

            XmlNodeType type = node.NodeType;
            switch (type)
            {
                case XmlNodeType.Element:
                     {
                        // The new element takes the given name, while its attributes and children
                        // keep theirs.
                        newNode = doc.CreateElement(newPrefix, newLocalName, newNamespaceURI);
                        ImportAttributes(doc, node, newNode);
                        if (deep)
                        {
                            ImportChildren(doc, node, newNode, deep);
                        }
                        return newNode;
                    }
                case XmlNodeType.Attribute:
                    {
                        newNode = doc.CreateAttribute(newPrefix, newLocalName, newNamespaceURI);
                        // An attribute's value lives in its child nodes, so they are copied
                        // whatever deep says.
                        ImportChildren(doc, node, newNode, true);
                        return newNode;
                    }
                case XmlNodeType.Text:
                    return doc.CreateTextNode(node.Value);
                case XmlNodeType.CDATA:
                    return doc.CreateCDataSection(node.Value);
                case XmlNodeType.EntityReference:
                    return doc.CreateEntityReference(node.Name);
                case XmlNodeType.ProcessingInstruction:
                    return doc.CreateProcessingInstruction(node.Name, node.Value);
                case XmlNodeType.Comment:
                    return doc.CreateComment(node.Value);
                case XmlNodeType.DocumentType:
                    {
                        XmlDocumentType xmldocType = (XmlDocumentType)node;
                        return doc.CreateDocumentType(xmldocType.Name, xmldocType.PublicId, xmldocType.SystemId, xmldocType.InternalSubset);
                    }
                case XmlNodeType.DocumentFragment:
                    {
                        newNode = doc.CreateDocumentFragment();
                        if (deep)
                        {
                            ImportChildren(doc, node, newNode, deep);
                        }
                        return newNode;
                    }
                case XmlNodeType.Whitespace:
                    return doc.CreateWhitespace(node.Value);
                case XmlNodeType.SignificantWhitespace:
                    return doc.CreateSignificantWhitespace(node.Value);
                case XmlNodeType.XmlDeclaration:
                    {
                        XmlDeclaration decl = (XmlDeclaration)node;
                        return doc.CreateXmlDeclaration(decl.Version, decl.Encoding, decl.Standalone);
                    }
                default:
                    throw new InvalidOperationException(String.Format(System.Globalization.CultureInfo.InvariantCulture, "不支持的节点{0}", node.NodeType.ToString()));
            }
        }
        #endregion
    }
}
