/*
 * Holds a plist array as an ArrayList that can be filled from plist XML and written back. The XML
 * constructors find an array element and add, in document order, whatever
 * NSPropertyList.NodeToObject returns for each child element. SaveToXml hands each item back to
 * NSPropertyList.ObjectToNode. ToString, ToXml and GetBytes wrap the list in a new NSPropertyList
 * and delegate to it.
 */
#region Using directives

using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace ZALRELIN.Serialization
{
    public class NSArray : ArrayList
    {
        #region Constructors

        public NSArray() { }

        public NSArray(int capacity)
            : base(capacity)
        { }

        public NSArray(ICollection collection)
            : base(collection)
        { }

        public NSArray(params object[] values)
            : base(values)
        { }

        /// <summary>
        /// Only the first element under plist is examined. An array is loaded, and anything else
        /// throws InvalidDataException carrying that element's name. A missing root, or a root not
        /// named plist, leaves the list empty without error.
        /// </summary>
        public NSArray(XmlDocument doc)
        {
            XmlElement docNode = doc.DocumentElement;
            if (docNode != null)
            {
                if (docNode.Name == "plist")
                {
                    foreach (XmlNode node in docNode.ChildNodes)
                    {
                        XmlElement child = node as XmlElement;
                        if (child != null)
                        {
                            if (child.Name == "array")
                            {
                                SetXmlNode(child);
                                break;
                            }
                            throw new InvalidDataException(node.Name);
                        }
                    }
                }
            }
        }

        public NSArray(XmlElement Node)
        {
            SetXmlNode(Node);
        }

        /// <summary>
        /// Text, whitespace and comment nodes are skipped, so only element children become items,
        /// in document order.
        /// </summary>
        private void SetXmlNode(XmlElement docElement)
        {
            foreach (XmlNode node in docElement.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child != null)
                {
                    Add(NSPropertyList.NodeToObject(child));
                }
            }
        }

        public void SaveToXml(XmlElement Node)
        {
            foreach (object obj in this)
            {
                NSPropertyList.ObjectToNode(Node, obj);
            }
        }

        #endregion

        public override string ToString()
        {
            return new NSPropertyList(this).ToString();
        }

        public XmlDocument ToXml()
        {
            return new NSPropertyList(this).ToXml();
        }

        public byte[] GetBytes(NSPropertyListFormat format)
        {
            return new NSPropertyList(this).GetBytes(format);
        }
    }
}
