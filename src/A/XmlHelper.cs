/*
 * Provides case-insensitive lookup, creation and text access for System.Xml DOM nodes, and a
 * routine that rebuilds a node inside a given XmlDocument. After XmlHelper come many small
 * internal classes, each wrapping one language operation: a cast, an `as` test, a typeof handle,
 * an array allocation or length, or an NSInt128 operation. The XmlHelper lookups (GetAttribute,
 * FindChild, GetChildText) all match names through EqualsIgnoreCase, and the creators call
 * FindChild first so an existing child is reused before a new one is appended. Node import is
 * recursive: the public ImportNode creates the new node, CopyAttributes and CopyChildNodes fill
 * it, and CopyChildNodes calls back into ImportNode for each child. XmlHelper keeps no state,
 * while the Null* classes expose static fields that hold their type's default until assigned.
 */
using System;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

using ZALRELIN.Serialization;

namespace A
{
    /// <summary>
    /// Has no fields, so every call works only on the nodes passed in and nothing carries over
    /// between calls.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// string.Compare with ignoreCase true uses the current culture's casing rules, so "ID" and
        /// "id" match. Two nulls compare as equal, and a null never equals a non-null string, not
        /// even "".
        /// </summary>
        public static bool EqualsIgnoreCase(string first, string second)
        {
            return string.Compare(first, second, true) == 0;
        }
        /// <summary>
        /// Reads "0x"/"0X"- or "$"-prefixed hexadecimal as well as plain decimal text, and returns
        /// defaultValue for null or empty text without parsing. Traced: "0x1F" gives 31, "$ff"
        /// gives 255, "-12" gives -12, "abc" gives defaultValue.
        /// </summary>
        public static int ParseInteger(string text, int defaultValue)
        {
            int result = defaultValue;
            if (!string.IsNullOrEmpty(text))
            {
                char first = text[0];
                // Requires at least three characters so a digit follows the prefix. "0" and "0x"
                // therefore fall through to the decimal branch, where "0" gives 0 and "0x" fails
                // and yields defaultValue.
                if ((text.Length >= 3) && (first == '0') && ((text[1] == 'X') || (text[1] == 'x')))
                {
                    // NumberStyles.HexNumber does not accept the prefix itself, which is why it is
                    // cut off first. The digits are read as a 32-bit two's-complement pattern, so
                    // "0xFFFFFFFF" yields -1 and "0x80000000" yields int.MinValue.
                    int.TryParse(text.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out result);
                }
                else if (first == '$')
                {
                    // Same hexadecimal parse for the "$" prefix, e.g. "$7F" gives 127 and
                    // "$FFFFFFFF" gives -1.
                    int.TryParse(text.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out result);
                }
                else if (!int.TryParse(text, out result))
                {
                    // TryParse sets its out value to 0 on failure, so the default has to be
                    // restored here; without this line "abc" would return 0.
                    result = defaultValue;
                }
            }
            return result;
        }
        /// <summary>
        /// Scans attributes in document order and returns the value of the first whose qualified
        /// name (prefix included) matches case-insensitively, or null when none does.
        /// XmlElement.GetAttribute, by contrast, matches exactly and returns an empty string when
        /// the attribute is absent.
        /// </summary>
        public static string GetAttribute(System.Xml.XmlElement element, string name)
        {
            foreach (System.Xml.XmlAttribute attribute in element.Attributes)
            {
                if (XmlHelper.EqualsIgnoreCase(attribute.Name, name))
                {
                    return attribute.Value;
                }
            }
            return null;
        }
        /// <summary>
        /// The alternate name is tried when the first attribute is absent or present but empty. For
        /// example, an element with key="" and id="7", queried with ("key", "id"), returns "7"; if
        /// neither exists the result is null.
        /// </summary>
        public static string GetAttribute(System.Xml.XmlElement element, string name, string alternateName)
        {
            string value = XmlHelper.GetAttribute(element, name);
            if (string.IsNullOrEmpty(value))
            {
                value = XmlHelper.GetAttribute(element, alternateName);
            }
            return value;
        }
        /// <summary>
        /// Delegates to XmlElement.SetAttribute, which matches the name exactly instead of ignoring
        /// case. Setting "id" on an element that already carries "ID" therefore adds a second
        /// attribute rather than replacing it.
        /// </summary>
        public static void SetAttribute(System.Xml.XmlElement element, string name, string value)
        {
            element.SetAttribute(name, value);
        }

        /// <summary>
        /// Examines only direct children of any node type and returns the first whose Name matches
        /// case-insensitively, or null. Non-element nodes have names such as "#text" and
        /// "#comment", so those can match as well.
        /// </summary>
        public static System.Xml.XmlNode FindChild(System.Xml.XmlNode parent, string name)
        {
            foreach (System.Xml.XmlNode child in parent.ChildNodes)
            {
                if (XmlHelper.EqualsIgnoreCase(child.Name, name))
                {
                    return child;
                }
            }
            return null;
        }
        /// <summary>
        /// A matching child that is not an element, for example a processing instruction whose
        /// target has that name, is kept and not replaced; the `as` cast then returns null. A newly
        /// created child goes after the existing ones.
        /// </summary>
        public static System.Xml.XmlElement GetOrCreateChild(System.Xml.XmlNode parent, string name)
        {
            System.Xml.XmlNode child = XmlHelper.FindChild(parent, name);
            if (child == null)
            {
                child = XmlHelper.CreateChild(parent, name);
            }
            return (child as System.Xml.XmlElement);
        }
        /// <summary>
        /// An XmlDocument has a null OwnerDocument, so when the parent is the document it must act
        /// as the factory itself; every other parent creates the element through its owner
        /// document.
        /// </summary>
        public static System.Xml.XmlElement CreateChild(System.Xml.XmlNode parent, string name)
        {
            System.Xml.XmlElement child;
            if (parent as System.Xml.XmlDocument != null)
            {
                child = (parent as System.Xml.XmlDocument).CreateElement(name);
            }
            else
            {
                child = parent.OwnerDocument.CreateElement(name);
            }
            // Appending a second element directly under an XmlDocument that already has a root
            // element throws InvalidOperationException from the DOM.
            parent.AppendChild(child);
            return child;
        }
        /// <summary>
        /// Only element children are considered, and InnerText concatenates the text of all their
        /// descendants. When nothing matches, the empty string is returned rather than null as in
        /// GetAttribute, so a missing child and an empty one look the same to callers.
        /// </summary>
        public static string GetChildText(System.Xml.XmlNode parent, string name)
        {
            foreach (System.Xml.XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == System.Xml.XmlNodeType.Element)
                {
                    if (XmlHelper.EqualsIgnoreCase(child.Name, name))
                    {
                        return child.InnerText;
                    }
                }
            }
            return System.String.Empty;
        }
        /// <summary>
        /// Reuses the first matching child or appends a new one. Assigning InnerText replaces all
        /// of that child's existing content, nested elements included, with a single text node.
        /// </summary>
        public static void SetChildText(System.Xml.XmlElement parent, string name, string text)
        {
            System.Xml.XmlNode child = XmlHelper.GetOrCreateChild(parent, name);
            // GetOrCreateChild returns null when the matching child is not an element, and in that
            // case nothing is written.
            if (child != null)
            {
                child.InnerText = text;
            }
        }
        /// <summary>
        /// Copies only attributes marked Specified, which leaves out values supplied as defaults
        /// from a DTD. Each attribute is imported into document, and an attribute of the same name
        /// already on target is replaced. Both source and target must have an attribute collection,
        /// as elements do, and document must own target, or SetNamedItem throws.
        /// </summary>
        public static void CopyAttributes(System.Xml.XmlDocument document, System.Xml.XmlNode source, System.Xml.XmlNode target)
        {
            for (int count = source.Attributes.Count, index = 0; index < count; index++)
            {
                if (source.Attributes[index].Specified)
                {
                    target.Attributes.SetNamedItem(document.ImportNode(source.Attributes[index], true));
                }
            }
        }
        /// <summary>
        /// Walks source's children through FirstChild and NextSibling, rebuilds each one via the
        /// private ImportNode and appends it to target. The copies therefore keep their original
        /// order, and source is left unchanged.
        /// </summary>
        public static void CopyChildNodes(System.Xml.XmlDocument document, System.Xml.XmlNode source, System.Xml.XmlNode target, bool deep)
        {
            for (System.Xml.XmlNode child = source.FirstChild; child != null; child = child.NextSibling)
            {
                target.AppendChild(XmlHelper.ImportNode(document, child, deep));
            }
        }
        /// <summary>
        /// Passes the node's own prefix, local name and namespace URI, so a copied child keeps its
        /// name.
        /// </summary>
        private static System.Xml.XmlNode ImportNode(System.Xml.XmlDocument document, System.Xml.XmlNode node, bool deep)
        {
            return XmlHelper.ImportNode(document, node, node.Prefix, node.LocalName, node.NamespaceURI, true);
        }
        /// <summary>
        /// Creates a new node owned by document that mirrors node but is not attached anywhere, so
        /// the caller must append it. prefix, localName and namespaceUri are used only for elements
        /// and attributes, which lets an element be renamed while copying: ("", "item", "") turns
        /// &lt;x:entry a="1"&gt; into &lt;item a="1"&gt; with the same content. Every other node
        /// type ignores these three arguments.
        /// </summary>
        public static System.Xml.XmlNode ImportNode(System.Xml.XmlDocument document, System.Xml.XmlNode node, string prefix, string localName, string namespaceUri, bool deep)
        {
            System.Xml.XmlNode imported = null;
            // A null node is reported with InvalidOperationException rather than
            // ArgumentNullException, and the message text comes from VLJ.I.
            if (node == null)
            {
                throw new System.InvalidOperationException(VLJ.I(1677));
            }
            System.Xml.XmlNodeType nodeType = node.NodeType;
            switch (nodeType)
            {
                // Attributes are always copied, but children only when deep is true. A shallow
                // copy of <a b="1"><c/></a> therefore yields <a b="1"/>.
                case System.Xml.XmlNodeType.Element:
                    imported = document.CreateElement(prefix, localName, namespaceUri);
                    XmlHelper.CopyAttributes(document, node, imported);
                    if (deep)
                    {
                        XmlHelper.CopyChildNodes(document, node, imported, deep);
                    }
                    return imported;
                // An attribute's value lives in its child text or entity reference nodes, so those
                // are copied regardless of deep; otherwise the new attribute would be empty.
                case System.Xml.XmlNodeType.Attribute:
                    imported = document.CreateAttribute(prefix, localName, namespaceUri);
                    XmlHelper.CopyChildNodes(document, node, imported, true);
                    return imported;
                // Leaf node types are recreated from their Value or Name through the matching
                // factory method of document and carry no children.
                case System.Xml.XmlNodeType.Text:
                    return document.CreateTextNode(node.Value);
                case System.Xml.XmlNodeType.CDATA:
                    return document.CreateCDataSection(node.Value);
                case System.Xml.XmlNodeType.EntityReference:
                    return document.CreateEntityReference(node.Name);
                case System.Xml.XmlNodeType.ProcessingInstruction:
                    return document.CreateProcessingInstruction(node.Name, node.Value);
                case System.Xml.XmlNodeType.Comment:
                    return document.CreateComment(node.Value);
                // The document type is rebuilt from its name, its public and system identifiers
                // and its internal subset.
                case System.Xml.XmlNodeType.DocumentType:
                    System.Xml.XmlDocumentType documentType = (System.Xml.XmlDocumentType)node;
                    return document.CreateDocumentType(documentType.Name, documentType.PublicId, documentType.SystemId, documentType.InternalSubset);
                // A fragment has no attributes, and like an element it copies its children only
                // when deep is true.
                case System.Xml.XmlNodeType.DocumentFragment:
                    imported = document.CreateDocumentFragment();
                    if (deep)
                    {
                        XmlHelper.CopyChildNodes(document, node, imported, deep);
                    }
                    return imported;
                case System.Xml.XmlNodeType.Whitespace:
                    return document.CreateWhitespace(node.Value);
                case System.Xml.XmlNodeType.SignificantWhitespace:
                    return document.CreateSignificantWhitespace(node.Value);
                // The declaration is rebuilt from its version, encoding and standalone values.
                case System.Xml.XmlNodeType.XmlDeclaration:
                    {
                        System.Xml.XmlDeclaration xmlDeclaration = (System.Xml.XmlDeclaration)node;
                        return document.CreateXmlDeclaration(xmlDeclaration.Version, xmlDeclaration.Encoding, xmlDeclaration.Standalone);
                    }
                // Any other type, such as Document, Entity, Notation or EndElement, throws
                // InvalidOperationException. The message is formatted with the invariant culture
                // from VLJ.I, with the node type's name, e.g. "Document", inserted.
                default:
                    throw new System.InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, VLJ.I(1730), node.NodeType.ToString()));
            }
        }
    }

    /// <summary>
    /// The array comes back zero-filled, and a negative length throws OverflowException.
    /// </summary>
    internal sealed class CharArrayAllocator
    {
        internal static char[] Allocate(int length)
        {
            return new char[length];
        }
    }
    /// <summary>
    /// String + treats null as empty, so Concat(null, "a") returns "a" and two nulls give "".
    /// </summary>
    internal sealed class StringConcatenator
    {
        internal static string Concat(string first, string second)
        {
            return first + second;
        }
    }
    /// <summary>
    /// A direct cast passes null through as null and throws InvalidCastException for an object that
    /// does not implement IEnumerable. The TryCaster classes use `as` instead and return null on a
    /// mismatch.
    /// </summary>
    internal sealed class EnumerableCaster
    {
        internal static IEnumerable Cast(object value)
        {
            return (IEnumerable)value;
        }
    }
    /// <summary>
    /// typeof(...).TypeHandle yields a RuntimeTypeHandle that Type.GetTypeFromHandle turns back
    /// into the Type, and repeated calls give equal handles.
    /// </summary>
    internal sealed class DefaultValueAttributeTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.ComponentModel.DefaultValueAttribute).TypeHandle;
        }
    }
    internal sealed class XmlDocumentCaster
    {
        internal static System.Xml.XmlDocument Cast(object value)
        {
            return (System.Xml.XmlDocument)value;
        }
    }
    /// <summary>
    /// String's != operator compares ordinally and case-sensitively, unlike
    /// XmlHelper.EqualsIgnoreCase. Here "a" and "A" differ, and null differs from "".
    /// </summary>
    internal sealed class StringInequality
    {
        internal static bool Evaluate(string first, string second)
        {
            return first != second;
        }
    }
    /// <summary>
    /// Forwards to NSInt128.EC and returns its result unchanged.
    /// </summary>
    internal sealed class Int128Divider
    {
        internal static NSInt128 Divide(NSInt128 dividend, NSInt128 divisor)
        {
            return NSInt128.EC(dividend, divisor);
        }
    }
    /// <summary>
    /// string.Concat(object, object) calls ToString on each non-null argument and treats null as
    /// empty, so Concat(5, null) returns "5".
    /// </summary>
    internal sealed class ObjectConcatenator
    {
        internal static string Concat(object first, object second)
        {
            return string.Concat(first, second);
        }
    }
    internal sealed class XmlElementAttributeTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Xml.Serialization.XmlElementAttribute).TypeHandle;
        }
    }
    internal sealed class DefaultValueAttributeCaster
    {
        internal static System.ComponentModel.DefaultValueAttribute Cast(object value)
        {
            return (System.ComponentModel.DefaultValueAttribute)value;
        }
    }
    internal sealed class XmlAttributeCaster
    {
        internal static System.Xml.XmlAttribute Cast(object value)
        {
            return (System.Xml.XmlAttribute)value;
        }
    }
    /// <summary>
    /// Length is never negative, so the uint cast keeps the value exactly. A null array throws
    /// NullReferenceException.
    /// </summary>
    internal sealed class ByteArrayLength
    {
        internal static UIntPtr Get(byte[] values)
        {
            return new UIntPtr((uint)values.Length);
        }
    }
    internal sealed class BooleanTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(bool).TypeHandle;
        }
    }
    internal sealed class NumberFormatInfoTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Globalization.NumberFormatInfo).TypeHandle;
        }
    }
    internal sealed class XmlElementAttributeCaster
    {
        internal static System.Xml.Serialization.XmlElementAttribute Cast(object value)
        {
            return (System.Xml.Serialization.XmlElementAttribute)value;
        }
    }
    internal sealed class XmlArrayItemAttributeTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Xml.Serialization.XmlArrayItemAttribute).TypeHandle;
        }
    }
    /// <summary>
    /// The array comes back zero-filled, and a negative length throws OverflowException.
    /// </summary>
    internal sealed class UInt32ArrayAllocator
    {
        internal static uint[] Allocate(int length)
        {
            return new uint[length];
        }
    }
    /// <summary>
    /// The result comes from NSInt128's explicit conversion to bool.
    /// </summary>
    internal sealed class Int128ToBoolean
    {
        internal static bool Convert(NSInt128 value)
        {
            return (bool)value;
        }
    }
    internal sealed class NumberFormatInfoCaster
    {
        internal static System.Globalization.NumberFormatInfo Cast(object value)
        {
            return (System.Globalization.NumberFormatInfo)value;
        }
    }
    internal sealed class XmlArrayAttributeTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Xml.Serialization.XmlArrayAttribute).TypeHandle;
        }
    }
    internal sealed class XmlArrayItemAttributeCaster
    {
        internal static System.Xml.Serialization.XmlArrayItemAttribute Cast(object value)
        {
            return (System.Xml.Serialization.XmlArrayItemAttribute)value;
        }
    }
    internal sealed class UInt32ArrayLength
    {
        internal static UIntPtr Get(uint[] values)
        {
            return new UIntPtr((uint)values.Length);
        }
    }
    /// <summary>
    /// Returns null both for null and for any object that is not a byte array; a sbyte[] or int[]
    /// does not pass.
    /// </summary>
    internal sealed class ByteArrayTryCaster
    {
        internal static byte[] TryCast(object value)
        {
            return value as byte[];
        }
    }
    internal sealed class ByteTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Byte).TypeHandle;
        }
    }
    internal sealed class XmlArrayAttributeCaster
    {
        internal static System.Xml.Serialization.XmlArrayAttribute Cast(object value)
        {
            return (System.Xml.Serialization.XmlArrayAttribute)value;
        }
    }
    internal sealed class TypeConverterAttributeTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.ComponentModel.TypeConverterAttribute).TypeHandle;
        }
    }
    /// <summary>
    /// Inverts NSInt128's == operator rather than calling a != operator.
    /// </summary>
    internal sealed class Int128Inequality
    {
        internal static bool Evaluate(NSInt128 left, NSInt128 right)
        {
            return (!((left) == (right)));
        }
    }
    internal sealed class CharTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(char).TypeHandle;
        }
    }
    /// <summary>
    /// Converting float to decimal keeps at most seven significant digits, so 0.1f becomes 0.1m.
    /// NaN, infinity and magnitudes beyond decimal's range throw OverflowException.
    /// </summary>
    internal sealed class SingleToDecimal
    {
        internal static decimal Convert(float value)
        {
            return (decimal)value;
        }
    }
    internal sealed class ArrayCaster
    {
        internal static Array Cast(object value)
        {
            return (Array)value;
        }
    }
    internal sealed class TypeConverterAttributeCaster
    {
        internal static System.ComponentModel.TypeConverterAttribute Cast(object value)
        {
            return (System.ComponentModel.TypeConverterAttribute)value;
        }
    }
    /// <summary>
    /// Forwards the value and count to the two-argument NSInt128.RB, while Int128Negation below
    /// calls the one-argument RB.
    /// </summary>
    internal sealed class Int128RightShift
    {
        internal static NSInt128 Shift(NSInt128 value, int count)
        {
            return NSInt128.RB(value, count);
        }
    }
    internal sealed class Int128ToChar
    {
        internal static char Convert(NSInt128 value)
        {
            return (char)value;
        }
    }
    /// <summary>
    /// Converting double to decimal keeps at most 15 significant digits, so 0.1 becomes 0.1m. NaN,
    /// infinity and magnitudes beyond decimal's range throw OverflowException.
    /// </summary>
    internal sealed class DoubleToDecimal
    {
        internal static decimal Convert(double value)
        {
            return (decimal)value;
        }
    }
    internal sealed class KindTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(OLJ).TypeHandle;
        }
    }
    internal sealed class TypeConverterCaster
    {
        internal static System.ComponentModel.TypeConverter Cast(object value)
        {
            return (System.ComponentModel.TypeConverter)value;
        }
    }
    internal sealed class CustomSerializableCaster
    {
        internal static ILJ Cast(object value)
        {
            return (ILJ)value;
        }
    }
    /// <summary>
    /// Assigns default(NSInt128) through the ref parameter, so the caller's own variable is
    /// cleared.
    /// </summary>
    internal sealed class Int128Resetter
    {
        internal static void Reset(ref NSInt128 value)
        {
            value = default(NSInt128);
        }
    }
    internal sealed class DecimalTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(decimal).TypeHandle;
        }
    }
    /// <summary>
    /// Decimal comparison is by value, so 0.1m &lt; 0.10m is false: trailing zeros change only the
    /// scale.
    /// </summary>
    internal sealed class DecimalLessThan
    {
        internal static bool Evaluate(decimal left, decimal right)
        {
            return left < right;
        }
    }
    internal sealed class KindCaster
    {
        internal static OLJ Cast(object value)
        {
            return (OLJ)value;
        }
    }
    internal sealed class TypeArrayAllocator
    {
        internal static Type[] Allocate(int length)
        {
            return new Type[length];
        }
    }
    /// <summary>
    /// Like the other *ArrayLength classes, this returns Length as a UIntPtr, and a null array
    /// throws NullReferenceException.
    /// </summary>
    internal sealed class KeyValuePairArrayLength
    {
        internal static UIntPtr Get(KeyValuePair<string, object>[] values)
        {
            return new UIntPtr((uint)values.Length);
        }
    }
    internal sealed class Int128LeftShift
    {
        internal static NSInt128 Shift(NSInt128 value, int count)
        {
            return NSInt128.SB(value, count);
        }
    }
    internal sealed class Int128ToDecimal
    {
        internal static decimal Convert(NSInt128 value)
        {
            return (decimal)(value);
        }
    }
    /// <summary>
    /// The unary plus leaves the value unchanged. Decimal's range is symmetric around zero, so
    /// negating never overflows.
    /// </summary>
    internal sealed class DecimalNegation
    {
        internal static decimal Negate(decimal value)
        {
            return -(+value);
        }
    }
    internal sealed class ObjectArrayLength
    {
        internal static UIntPtr Get(object[] values)
        {
            return new UIntPtr((uint)values.Length);
        }
    }
    internal sealed class ObjectTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(object).TypeHandle;
        }
    }
    internal sealed class SerializableObjectCaster
    {
        internal static GLJ Cast(object value)
        {
            return (GLJ)value;
        }
    }
    internal sealed class UInt64ArrayAllocator
    {
        internal static ulong[] Allocate(int length)
        {
            return new ulong[length];
        }
    }
    internal sealed class DoubleTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(double).TypeHandle;
        }
    }
    /// <summary>
    /// Forwards to NSInt128.AC, while subtraction and multiplication below use NSInt128's operators
    /// directly.
    /// </summary>
    internal sealed class Int128Adder
    {
        internal static NSInt128 Add(NSInt128 left, NSInt128 right)
        {
            return NSInt128.AC(left, right);
        }
    }
    internal sealed class AttributeCaster
    {
        internal static System.Attribute Cast(object value)
        {
            return (System.Attribute)value;
        }
    }
    /// <summary>
    /// Returns null for null and for objects without IList. Arrays implement IList, so a byte[]
    /// comes back as a list.
    /// </summary>
    internal sealed class ListTryCaster
    {
        internal static IList TryCast(object value)
        {
            return value as IList;
        }
    }
    internal sealed class DisposableTryCaster
    {
        internal static IDisposable TryCast(object value)
        {
            return value as IDisposable;
        }
    }
    /// <summary>
    /// Uses NSInt128's - operator.
    /// </summary>
    internal sealed class Int128Subtractor
    {
        internal static NSInt128 Subtract(NSInt128 left, NSInt128 right)
        {
            return ((left) - (right));
        }
    }
    internal sealed class Int128ToDouble
    {
        internal static double Convert(NSInt128 value)
        {
            return (double)(value);
        }
    }
    internal sealed class SurrogateTryCaster
    {
        internal static FLJ TryCast(object value)
        {
            return value as FLJ;
        }
    }
    internal sealed class XmlAttributeAttributeTryCaster
    {
        internal static System.Xml.Serialization.XmlAttributeAttribute TryCast(object value)
        {
            return value as System.Xml.Serialization.XmlAttributeAttribute;
        }
    }
    internal sealed class TypeArrayLength
    {
        internal static UIntPtr Get(Type[] values)
        {
            return new UIntPtr((uint)values.Length);
        }
    }
    internal sealed class ByteArrayCaster
    {
        internal static byte[] Cast(object value)
        {
            return (byte[])value;
        }
    }
    internal sealed class Int128Multiplier
    {
        internal static NSInt128 Multiply(NSInt128 left, NSInt128 right)
        {
            return ((left) * (right));
        }
    }
    internal sealed class Int16TypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(short).TypeHandle;
        }
    }
    internal sealed class XmlNodeCaster
    {
        internal static System.Xml.XmlNode Cast(object value)
        {
            return (System.Xml.XmlNode)value;
        }
    }
    internal sealed class XmlAttributeAttributeCaster
    {
        internal static System.Xml.Serialization.XmlAttributeAttribute Cast(object value)
        {
            return (System.Xml.Serialization.XmlAttributeAttribute)value;
        }
    }
    /// <summary>
    /// This is the non-generic System.Collections.IEnumerable, a different handle from any
    /// IEnumerable&lt;T&gt;.
    /// </summary>
    internal sealed class EnumerableTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Collections.IEnumerable).TypeHandle;
        }
    }
    internal sealed class StringCaster
    {
        internal static string Cast(object value)
        {
            return (string)value;
        }
    }
    /// <summary>
    /// Forwards the single argument to NSInt128.RB.
    /// </summary>
    internal sealed class Int128Negation
    {
        internal static NSInt128 Negate(NSInt128 value)
        {
            return NSInt128.RB(value);
        }
    }
    internal sealed class Int128ToInt16
    {
        internal static short Convert(NSInt128 value)
        {
            return (short)value;
        }
    }
    internal sealed class XmlElementTryCaster
    {
        internal static System.Xml.XmlElement TryCast(object value)
        {
            return value as System.Xml.XmlElement;
        }
    }
    internal sealed class XmlTextAttributeTryCaster
    {
        internal static System.Xml.Serialization.XmlTextAttribute TryCast(object value)
        {
            return value as System.Xml.Serialization.XmlTextAttribute;
        }
    }
    internal sealed class SerializableObjectTryCaster
    {
        internal static GLJ TryCast(object value)
        {
            return value as GLJ;
        }
    }
    internal sealed class Int32TypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(int).TypeHandle;
        }
    }
    internal sealed class StringEquality
    {
        internal static bool Evaluate(string first, string second)
        {
            return first == second;
        }
    }
    internal sealed class XmlIgnoreAttributeTryCaster
    {
        internal static System.Xml.Serialization.XmlIgnoreAttribute TryCast(object value)
        {
            return value as System.Xml.Serialization.XmlIgnoreAttribute;
        }
    }
    internal sealed class SizeTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Drawing.Size).TypeHandle;
        }
    }
    internal sealed class Int128ToByte
    {
        internal static byte Convert(NSInt128 value)
        {
            return (byte)value;
        }
    }
    internal sealed class Int128ToInt32
    {
        internal static int Convert(NSInt128 value)
        {
            return (int)value;
        }
    }
    internal sealed class CustomSerializableTryCaster
    {
        internal static ILJ TryCast(object value)
        {
            return value as ILJ;
        }
    }
    internal sealed class MemberInfoArrayLength
    {
        internal static UIntPtr Get(System.Reflection.MemberInfo[] values)
        {
            return new UIntPtr((uint)values.Length);
        }
    }
    /// <summary>
    /// typeof(System.Nullable&lt;&gt;) is the open generic definition. It equals
    /// GetGenericTypeDefinition() of a type such as int? but not int? itself.
    /// </summary>
    internal sealed class NullableTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Nullable<>).TypeHandle;
        }
    }
    internal sealed class Int128ToUInt16
    {
        internal static ushort Convert(NSInt128 value)
        {
            return (ushort)value;
        }
    }
    internal sealed class Int64TypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(long).TypeHandle;
        }
    }
    internal sealed class StringArrayLength
    {
        internal static UIntPtr Get(string[] values)
        {
            return new UIntPtr((uint)values.Length);
        }
    }
    internal sealed class XmlRootAttributeTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Xml.Serialization.XmlRootAttribute).TypeHandle;
        }
    }
    /// <summary>
    /// Returns the object as an IDeserializationCallback when it implements that interface,
    /// otherwise null.
    /// </summary>
    internal sealed class DeserializationCallbackTryCaster
    {
        internal static System.Runtime.Serialization.IDeserializationCallback TryCast(object value)
        {
            return value as System.Runtime.Serialization.IDeserializationCallback;
        }
    }
    internal sealed class Int128ToUInt32
    {
        internal static uint Convert(NSInt128 value)
        {
            return (uint)value;
        }
    }
    internal sealed class Int128ToInt64
    {
        internal static long Convert(NSInt128 value)
        {
            return (long)value;
        }
    }
    internal sealed class SerializableObjectTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(GLJ).TypeHandle;
        }
    }
    internal sealed class XmlRootAttributeCaster
    {
        internal static System.Xml.Serialization.XmlRootAttribute Cast(object value)
        {
            return (System.Xml.Serialization.XmlRootAttribute)value;
        }
    }
    internal sealed class Int128ToUInt64
    {
        internal static ulong Convert(NSInt128 value)
        {
            return (ulong)value;
        }
    }
    internal sealed class SByteTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(sbyte).TypeHandle;
        }
    }
    internal sealed class CustomSerializableTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(ILJ).TypeHandle;
        }
    }
    /// <summary>
    /// `as` returns null for any MemberInfo that is not a field, such as a property or method.
    /// </summary>
    internal sealed class FieldInfoTryCaster
    {
        internal static System.Reflection.FieldInfo TryCast(object value)
        {
            return value as System.Reflection.FieldInfo;
        }
    }
    internal sealed class XmlIgnoreAttributeTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Xml.Serialization.XmlIgnoreAttribute).TypeHandle;
        }
    }
    internal sealed class SurrogateCaster
    {
        internal static FLJ Cast(object value)
        {
            return ((FLJ)value);
        }
    }
    internal sealed class SingleTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(float).TypeHandle;
        }
    }
    internal sealed class SurrogateTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(FLJ).TypeHandle;
        }
    }
    /// <summary>
    /// `as` returns null for any MemberInfo that is not a property, such as a field.
    /// </summary>
    internal sealed class PropertyInfoTryCaster
    {
        internal static System.Reflection.PropertyInfo TryCast(object value)
        {
            return value as System.Reflection.PropertyInfo;
        }
    }
    internal sealed class PropertyInfoArrayLength
    {
        internal static UIntPtr Get(System.Reflection.PropertyInfo[] values)
        {
            return new UIntPtr((uint)values.Length);
        }
    }
    /// <summary>
    /// Forwards to NSInt128.PB. The int, ushort and byte conversions below also call PB, and C#
    /// overload resolution picks the overload from the argument type.
    /// </summary>
    internal sealed class UInt32ToInt128
    {
        internal static NSInt128 Convert(uint value)
        {
            return NSInt128.PB(value);
        }
    }
    internal sealed class Int128ToSingle
    {
        internal static float Convert(NSInt128 value)
        {
            return (float)value;
        }
    }
    internal sealed class Int128TypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(NSInt128).TypeHandle;
        }
    }
    internal sealed class ContextCaster
    {
        internal static JLJ Cast(object value)
        {
            return (JLJ)value;
        }
    }
    /// <summary>
    /// Forwards both operands to the two-argument NSInt128.PB, while Int128LessThan uses QB.
    /// </summary>
    internal sealed class Int128GreaterThan
    {
        internal static bool Evaluate(NSInt128 left, NSInt128 right)
        {
            return NSInt128.PB(left, right);
        }
    }
    internal sealed class StringTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(string).TypeHandle;
        }
    }
    internal sealed class XmlEnumAttributeTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Xml.Serialization.XmlEnumAttribute).TypeHandle;
        }
    }
    internal sealed class Int32ToInt128
    {
        internal static NSInt128 Convert(int value)
        {
            return NSInt128.PB(value);
        }
    }
    internal sealed class UInt16TypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(ushort).TypeHandle;
        }
    }
    internal sealed class XmlEnumAttributeCaster
    {
        internal static System.Xml.Serialization.XmlEnumAttribute Cast(object value)
        {
            return (System.Xml.Serialization.XmlEnumAttribute)value;
        }
    }
    internal sealed class XmlElementCaster
    {
        internal static System.Xml.XmlElement Cast(object value)
        {
            return (System.Xml.XmlElement)value;
        }
    }
    internal sealed class StringTryCaster
    {
        internal static string TryCast(object value)
        {
            return value as string;
        }
    }
    internal sealed class Int128LessThan
    {
        internal static bool Evaluate(NSInt128 left, NSInt128 right)
        {
            return NSInt128.QB(left, right);
        }
    }
    internal sealed class UInt32TypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(uint).TypeHandle;
        }
    }
    internal sealed class ObjectArrayAllocator
    {
        internal static object[] Allocate(int length)
        {
            return new object[length];
        }
    }
    internal sealed class FieldInfoArrayLength
    {
        internal static UIntPtr Get(System.Reflection.FieldInfo[] values)
        {
            return new UIntPtr((uint)values.Length);
        }
    }
    internal sealed class ByteArrayAllocator
    {
        internal static byte[] Allocate(int length)
        {
            return new byte[length];
        }
    }
    internal sealed class UInt16ToInt128
    {
        internal static NSInt128 Convert(ushort value)
        {
            return NSInt128.PB(value);
        }
    }
    internal sealed class UInt64TypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(ulong).TypeHandle;
        }
    }
    /// <summary>
    /// Returns the object as an IValueCallback when it implements the interface declared below,
    /// otherwise null.
    /// </summary>
    internal sealed class ValueCallbackTryCaster
    {
        internal static IValueCallback TryCast(object value)
        {
            return value as IValueCallback;
        }
    }
    internal sealed class XmlDocumentTypeCaster
    {
        internal static System.Xml.XmlDocumentType Cast(object value)
        {
            return (System.Xml.XmlDocumentType)value;
        }
    }
    /// <summary>
    /// default(DateTime) is DateTime.MinValue with Kind Unspecified, assigned through the ref
    /// parameter so the caller's variable is reset.
    /// </summary>
    internal sealed class DateTimeResetter
    {
        internal static void Reset(ref System.DateTime value)
        {
            value = default(System.DateTime);
        }
    }
    internal sealed class ByteToInt128
    {
        internal static NSInt128 Convert(byte value)
        {
            return NSInt128.PB(value);
        }
    }
    /// <summary>
    /// typeof(byte[]) is a different handle from typeof(byte) in ByteTypeHandle.
    /// </summary>
    internal sealed class ByteArrayTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(byte[]).TypeHandle;
        }
    }
    internal sealed class XmlDeclarationCaster
    {
        internal static System.Xml.XmlDeclaration Cast(object value)
        {
            return (System.Xml.XmlDeclaration)value;
        }
    }
    internal sealed class GuidTypeHandle
    {
        internal static RuntimeTypeHandle Get()
        {
            return typeof(System.Guid).TypeHandle;
        }
    }
    internal sealed class EnumerableTryCaster
    {
        internal static IEnumerable TryCast(object value)
        {
            return value as IEnumerable;
        }
    }
    internal sealed class XmlElementAttributeTryCaster
    {
        internal static System.Xml.Serialization.XmlElementAttribute TryCast(object value)
        {
            return value as System.Xml.Serialization.XmlElementAttribute;
        }
    }
    internal sealed class XmlDocumentTryCaster
    {
        internal static System.Xml.XmlDocument TryCast(object value)
        {
            return value as System.Xml.XmlDocument;
        }
    }
    /// <summary>
    /// A static field with no initializer, so it holds default(JLJ) until assigned.
    /// </summary>
    internal sealed class NullContext
    {
        internal static JLJ Value;
    }

    /// <summary>
    /// Byte-sized values that combine with bitwise OR. LowNibble masks the low four bits, and the
    /// values from 0x10 to 0xF0 use only the high four, so for a byte b, b &amp; 0x0F and b &amp;
    /// 0xF0 separate the two halves; 0x93 splits into 0x03 and 0x90.
    /// </summary>
    internal enum HeaderBits : byte
    {
        None = 0x00,
        /// <summary>
        /// Shares 0x00 with None, so the two members compare equal and cannot be told apart by
        /// value.
        /// </summary>
        Empty = 0x00,
        Value01 = 0x01,
        Value02 = 0x02,
        /// <summary>
        /// Equals Value01 | Value02.
        /// </summary>
        Value03 = 0x03,
        Value04 = 0x04,
        Value08 = 0x08,
        Value09 = 0x09,
        LowNibble = 0x0F,
        Value10 = 0x10,
        Value20 = 0x20,
        Value30 = 0x30,
        Value40 = 0x40,
        Value50 = 0x50,
        Value60 = 0x60,
        Value70 = 0x70,
        Value80 = 0x80,
        ValueA0 = 0xA0,
        ValueC0 = 0xC0,
        ValueD0 = 0xD0,
        ValueF0 = 0xF0
    }

    /// <summary>
    /// A static field with no initializer, so it holds default(PSK) until assigned.
    /// </summary>
    internal sealed class NullPackerState
    {
        internal static PSK Value;
    }
    /// <summary>
    /// A reference-type static field with no initializer, so it is null until assigned.
    /// </summary>
    internal sealed class NullObjectIdMap
    {
        internal static Dictionary<object, uint> Value;
    }
    internal sealed class NullMemoryStream
    {
        internal static System.IO.MemoryStream Value;
    }
    internal sealed class NullUInt32List
    {
        internal static List<uint> Value;
    }
    internal sealed class NullFormatProvider
    {
        internal static IFormatProvider Value;
    }
    internal sealed class NullUInt32Array
    {
        internal static uint[] Value;
    }
    /// <summary>
    /// A static field with no initializer, so it holds default(OSK) until assigned.
    /// </summary>
    internal sealed class NullUnpackerState
    {
        internal static OSK Value;
    }

    /// <summary>
    /// Each member has a fixed number from 0 to 10, so stored numeric values keep their meaning if
    /// members are reordered. Unknown is 0, which is also default(ElementKind) and the value of an
    /// unassigned field.
    /// </summary>
    public enum ElementKind : int
    {
        Unknown = 0,
        Nil = 1,
        Boolean = 2,
        Integer = 3,
        UnsignedInteger = 4,
        Float = 5,
        Double = 6,
        String = 7,
        Binary = 8,
        Array = 9,
        Map = 10,
    }
    /// <summary>
    /// Default is 0, so an unassigned EncodingMode field reads as Default.
    /// </summary>
    public enum EncodingMode : int
    {
        Default = 0,
        Compact = 1,
        Extended = 2
    }
    /// <summary>
    /// Has one method taking the value as an object. ValueCallbackTryCaster uses `as` to test
    /// objects for this interface.
    /// </summary>
    public interface IValueCallback
    {
        void OnValue(object value);
    }

    /// <summary>
    /// This and the following Null* classes each declare a reference-type static field with no
    /// initializer, so each is null until assigned.
    /// </summary>
    internal sealed class NullMemberInfo
    {
        internal static System.Reflection.MemberInfo Value;
    }
    internal sealed class NullObjectArray
    {
        internal static object[] Value;
    }
    internal sealed class NullXmlElement
    {
        internal static System.Xml.XmlElement Value;
    }
    internal sealed class NullStreamReader
    {
        internal static System.IO.StreamReader Value;
    }
    internal sealed class NullString
    {
        internal static string Value;
    }
    internal sealed class NullXmlNode
    {
        internal static System.Xml.XmlNode Value;
    }
    internal sealed class NullType
    {
        internal static Type Value;
    }
    internal sealed class NullXmlResolver
    {
        internal static System.Xml.XmlResolver Value;
    }
    internal sealed class NullByteArray
    {
        internal static byte[] Value;
    }
    internal sealed class NullObject
    {
        internal static object Value;
    }
    internal sealed class NullStream
    {
        internal static System.IO.Stream Value;
    }
}
