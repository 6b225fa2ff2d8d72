using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using App.BinaryPlist;

namespace ZALRELIN.Serialization {
  /// <summary>
  /// A container providing static methods to load and parse NS-PropertyLists. NSPropertyLists are an apple-specific
  /// configuration markup, similiar to Windows-INI, that comes in several flavors. Although in most cases XML-Property lists
  /// are used, they can also be written in a proprietary binary format.
  /// </summary>
  public class NSPropertyList
  {
    #region Private data

    /// <summary>
    /// This is the main data container.
    /// </summary>
    private object _contentObject = null;

    /// <summary>
    /// Maps lower-cased element names to the case numbers used in NodeToObject. It is built once,
    /// on first use.
    /// </summary>
    private static Dictionary<string, int> _nsTypeToIDMap = null;

    /// <summary>
    /// Maps the text spellings of infinity and NaN that a real element may hold to 0 (negative
    /// infinity), 1 (positive infinity) or 2 (NaN).
    /// </summary>
    private static Dictionary<string, int> _stringToDoubleIDMap = null;

    #endregion Private data

    #region Public constructors

    /// <summary>
    /// Creates a new instance without root object.
    /// </summary>
    public NSPropertyList()
    {
    }

    /// <summary>
    /// Creates a new instance with the specified root object.
    /// </summary>
    /// <param name="rootValue">The custom root object.</param>
    public NSPropertyList(object rootValue)
    {
      this._contentObject = rootValue;
    }

    /// <summary>
    /// Creates a new instance with the specified root dictionary.
    /// </summary>
    /// <param name="rootValue">The custom root dictionary.</param>
    public NSPropertyList(NSDictionary rootValue)
    {
      this._contentObject = rootValue;
    }

    /// <summary>
    /// Creates a new instance with the specified root array.
    /// </summary>
    /// <param name="rootValue">The custom root array.</param>
    public NSPropertyList(NSArray rootValue)
    {
      this._contentObject = rootValue;
    }

    /// <summary>
    /// Creates a new instance based on an XML document.
    /// </summary>
    /// <param name="doc">The XML document.</param>
    public NSPropertyList(XmlDocument doc)
    {
      XmlElement nsPlistNode = doc.DocumentElement;
      // Only a document whose root element is named plist gets a root object. Otherwise the
      // instance stays empty, as if built with the default constructor.
      if (nsPlistNode != null && nsPlistNode.Name == ("p" + "l" + "i" + "s" + "t"))
      {
        // Only the first element child of plist becomes the root. Whitespace, comments and any
        // later elements are skipped.
        foreach (XmlNode c in nsPlistNode.ChildNodes)
        {
          XmlElement em = c as XmlElement;
          if (em != null)
          {
            this._contentObject = NSPropertyList.NodeToObject(em);
            break;
          }
        }
      }
    }

    #endregion Public constructors

    #region Static methods

    #region File reading

    /// <summary>
    /// Loads a property list from a file. The format has to be determined by the method.
    /// </summary>
    /// <param name="fileName">The property list file to load.</param>
    /// <returns>A new NSPropertyList instance filled with the deserialized data.</returns>
    public static NSPropertyList FromFile(string fileName)
    {
      return NSPropertyList.FromFile(fileName, NSPropertyListFormat.Unknown);
    }

    /// <summary>
    /// Loads a property list from a stream. The format has to be determined by the method.
    /// </summary>
    /// <param name="stream">A stream to read from.</param>
    /// <returns>A new NSPropertyList instance filled with the deserialized data.</returns>
    public static NSPropertyList FromStream(Stream stream)
    {
      return NSPropertyList.FromStream(stream, NSPropertyListFormat.Unknown);
    }

    /// <summary>
    /// Loads a property list from a binary buffer. The format has to be determined by the method.
    /// </summary>
    /// <param name="data">A buffer to read from.</param>
    /// <returns>A new NSPropertyList instance filled with the deserialized data.</returns>
    public static NSPropertyList FromData(byte[] data)
    {
      return NSPropertyList.FromData(data, NSPropertyListFormat.Unknown);
    }

    /// <summary>
    /// Loads a property list from a buffer. The format has to be determined by the method.
    /// </summary>
    /// <param name="data">The buffer to read from.</param>
    /// <param name="offset">Offset in the buffer.</param>
    /// <param name="count">Count of bytes to read in the buffer.</param>
    /// <returns>A new NSPropertyList instance filled with the deserialized data.</returns>
    public static NSPropertyList FromData(byte[] data, int offset, int count)
    {
      return NSPropertyList.FromData(data, offset, count, NSPropertyListFormat.Unknown);
    }

    #endregion File reading

    #region Format specific loading

    /// <summary>
    /// Loads a property list from a file.
    /// </summary>
    /// <param name="fileName">The name of the text or binary property list file.</param>
    /// <param name="format">The known format.</param>
    /// <returns>A new NSPropertyList instance filled with the deserialized data.</returns>
    public static NSPropertyList FromFile(string fileName, NSPropertyListFormat format)
    {
      using (FileStream fs = File.OpenRead(fileName))
      {
        return NSPropertyList.FromStream(fs, format);
      }
    }

    /// <summary>
    /// Reads a property list.
    /// </summary>
    /// <param name="stream">A text or binary property list file.</param>
    /// <param name="format">The known format.</param>
    /// <returns>A new NSPropertyList instance filled with the deserialized data.</returns>
    public static NSPropertyList FromStream(Stream stream, NSPropertyListFormat format)
    {
      // Only XML goes to the text reader. Every other format, including Unknown, goes to the
      // binary parser, so there is no detection of the format here.
      if (format == NSPropertyListFormat.XML)
      {
        PropertyListReader parser = new PropertyListReader(stream);
        return parser.Result;
      }
      else
      {
        BinaryPropertyListParser parser = new BinaryPropertyListParser(stream);
        return parser.Result;
      }
    }

    /// <summary>
    /// Reads a property list from a byte buffer.
    /// </summary>
    /// <param name="data">A text or binary property list.</param>
    /// <param name="format">The known format.</param>
    /// <returns>A new NSPropertyList instance filled with the deserialized data.</returns>
    public static NSPropertyList FromData(byte[] data, NSPropertyListFormat format)
    {
      // A null buffer is read as zero bytes, which FromData below turns into an empty instance.
      return NSPropertyList.FromData(data, 0, data == null ? 0 : data.Length, format);
    }

    /// <summary>
    /// Reads a property list from a byte buffer, starting at the offset and reading at most count bytes.
    /// </summary>
    /// <param name="data">A text or binary property list.</param>
    /// <param name="offset">The start offset.</param>
    /// <param name="count">The maximum number of bytes to read.</param>
    /// <param name="format">The known format.</param>
    /// <returns>A new NSPropertyList instance filled with the deserialized data.</returns>
    public static NSPropertyList FromData(byte[] data, int offset, int count, NSPropertyListFormat format)
    {
      // if null, then return a blank instance without a root object.
      if (data != null)
      {
        // The stream is read-only over the caller's buffer, so offset and count must lie inside
        // data.
        using (MemoryStream stream = new MemoryStream(data, offset, count, false, false))
        {
          return NSPropertyList.FromStream(stream, format);
        }
      }
      else
      {
        return new NSPropertyList();
      }
    }

    /// <summary>
    /// Reads a text propert list from a string.
    /// </summary>
    /// <param name="xml">A serialized property list.</param>
    /// <returns>A new NSPropertyList instance filled with the deserialized data.</returns>
    public static NSPropertyList FromXml(string xml)
    {
      PropertyListReader parser = new PropertyListReader(xml);
      return parser.Result;
    }

    #endregion Format specific loading

    #region Saving

    /// <summary>
    /// Saves the property list in the specified format.
    /// </summary>
    /// <param name="fileName">The file to save to.</param>
    /// <param name="format">The format to save in.</param>
    public void Save(string fileName, NSPropertyListFormat format)
    {
      using (FileStream fs = File.Create(fileName))
      {
        this.Save(fs, format);
      }
    }

    /// <summary>
    /// Saves the property list in the specified format to a stream.
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="format">The format to save in.</param>
    /// <param name="encoding">The text encoding to use.</param>
    /// <param name="indent">True, to use indentation for newlines and nested structures, otherwise false.</param>
    /// <param name="checkCharacters">True to check the output for invalid characters, otherwise false.</param>
    public void Save(Stream stream, NSPropertyListFormat format, Encoding encoding, bool indent, bool checkCharacters)
    {
      // Only Binary gives binary output; every other format value writes XML. Both writers do
      // their work inside the constructor.
      if (format == NSPropertyListFormat.Binary)
      {
        BinaryPlistWriter writer = new BinaryPlistWriter(this, stream);
      }
      else
      {
        PlistWriter writer = new PlistWriter(this, stream, encoding, indent, checkCharacters);
      }
    }

    /// <summary>
    /// Save with utf-8 text encoding, indentation and characterchecking.
    /// </summary>
    /// <param name="stream">The stream to write to.</param>
    /// <param name="format">The format to save in.</param>
    public void Save(Stream stream, NSPropertyListFormat format)
    {
      // Passes UTF-8 without a byte order mark, indentation on and character checking off.
      this.Save(stream, format, new UTF8Encoding(false, false), true, false);
    }

    /// <summary>
    /// Saves the property list to a binary buffer in the specified format.
    /// </summary>
    /// <param name="format">The format to save in.</param>
    /// <returns>A byte array containing the serialized property list.</returns>
    public byte[] GetBytes(NSPropertyListFormat format)
    {
      using (MemoryStream m = new MemoryStream())
      {
        this.Save(m, format, new UTF8Encoding(false, false), true, false);
        // GetBuffer hands back the stream's internal array without a copy. That is only taken when
        // Length equals Capacity, so no unused trailing bytes come with it. In every other case
        // ToArray copies exactly Length bytes.
        if (m.Length == m.Capacity)
        {
          return m.GetBuffer();
        }
        else
        {
          return m.ToArray();
        }
      }
    }

    /// <summary>
    /// Saves the write-property list to an XML document.
    /// </summary>
    /// <param name="doc">An XML doc, which should be used for serializing the proeprty list.</param>
    public void SaveToXml(XmlDocument doc)
    {
      // With no resolver, the DOCTYPE's external DTD is never fetched when the document is saved
      // or reloaded.
      doc.XmlResolver = null;
      // xml declaration
      XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
      doc.AppendChild(xmlDeclaration);

      // doctype
      XmlDocumentType doctype = doc.CreateDocumentType(
          "p" + "l" + "i" + "s" + "t",
          "-//Apple Computer//DTD PLIST 1.0//EN",
          "http://www.apple.com/DTDs/PropertyList-1.0.dtd",
          null);
      doc.AppendChild(doctype);

      // root node
      XmlElement rootNode = doc.CreateElement("p" + "l" + "i" + "s" + "t");
      // The root plist element carries version 1.0 next to the Apple DOCTYPE.
      rootNode.SetAttribute("v" + "e" + "r" + "s" + "i" + "o" + "n", "1.0");
      doc.AppendChild(rootNode);

      // A null root object is written as a single nil element.
      NSPropertyList.ObjectToNode(rootNode, this._contentObject);
    }

    /// <summary>
    /// Returns an XML document containing a xml propertylist.
    /// </summary>
    /// <returns>An XML document.</returns>
    public XmlDocument ToXml()
    {
      XmlDocument doc = new XmlDocument();
      this.SaveToXml(doc);
      return doc;
    }

    /// <summary>
    /// Saves the property list to a string as xml.
    /// </summary>
    /// <param name="indent">True for formatted output, otherwise false.</param>
    /// <returns>A string containing the serialized property list xml.</returns>
    public string SaveToXml(bool indent)
    {
      StringBuilder sb = new StringBuilder();
      XmlWriter xmlWriter;
      if (indent)
      {
        XmlWriterSettings xmlSettings = new XmlWriterSettings();
        xmlSettings.Indent = indent;
        // Lines end with the platform newline, so the text differs between platforms.
        xmlSettings.NewLineChars = System.Environment.NewLine;
        xmlWriter = XmlWriter.Create(sb, xmlSettings);
      }
      else
      {
        xmlWriter = XmlWriter.Create(sb);
      }
      ToXml().Save(xmlWriter);
      xmlWriter.Flush();
      return sb.ToString();
    }

    /// <summary>
    /// Saves the property list to a string in xml format without formatting.
    /// </summary>
    /// <returns>A string containing the serialized property list xml.</returns>
    public string SaveToXml()
    {
      return this.ToXml().OuterXml;
    }

    #endregion Saving

    #region Helper methods

    /// <summary>
    /// Returns a string represenation of the XML property list, including indentation.
    /// </summary>
    /// <returns>A string representation of the property list in XML format.</returns>
    public override string ToString()
    {
      return this.SaveToXml(true);
    }

    /// <summary>
    /// Parses an XmlNode into .NET objects.
    /// </summary>
    /// <param name="node">The node to parse.</param>
    /// <returns>A simple .NET object, a NSArray, or a NSDictionary. The object can contain other NSAraays and NSDictionaries.</returns>
    public static object NodeToObject(XmlElement node)
    {
      // The whole inner text is used, so nested content of array and dict elements is also read
      // here, but those cases ignore it.
      string data = node.InnerText;
      // Element names are lower-cased, so STRING and String match like string.
      string nodeName = node.Name.ToLower();
      if (nodeName != null)
      {
        // The map is filled on the first call and reused after that.
        if (NSPropertyList._nsTypeToIDMap == null)
        {
          var d = new Dictionary<string, int>(10);
          d.Add(("s" + "t" + "r" + "i" + "n" + "g"), 0);
          d.Add(("d" + "a" + "t" + "e"), 1);
          d.Add(("i" + "n" + "t" + "e" + "g" + "e" + "r"), 2);
          d.Add(("r" + "e" + "a" + "l"), 3);
          d.Add(("t" + "r" + "u" + "e"), 4);
          d.Add(("f" + "a" + "l" + "s" + "e"), 5);
          d.Add(("n" + "i" + "l"), 6);
          d.Add(("d" + "a" + "t" + "a"), 7);
          d.Add(("d" + "i" + "c" + "t"), 8);
          d.Add(("a" + "r" + "r" + "a" + "y"), 9);
          NSPropertyList._nsTypeToIDMap = d;
        }
        int nid;
        if (NSPropertyList._nsTypeToIDMap.TryGetValue(nodeName, out nid))
        {
          switch (nid)
          {
            case 0:
              return data;
            case 1:
              DateTime date;
              // Only whole seconds with a trailing Z parse, e.g. 2020-01-02T03:04:05Z. Fractions
              // or offsets fall through to MinValue. With AssumeUniversal the parsed value comes
              // back as local time.
              if (DateTime.TryParseExact(node.InnerText, ("y" + "y" + "y" + "y" + "-" + "M" + "M" + "-" + "d" + "d" + "T" + "H" + "H" + ":" + "m" + "m" + ":" + "s" + "s" + "Z"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date))
              {
                return date;
              } else
              {
                // Unparsable dates give DateTime.MinValue instead of throwing, so callers can't
                // tell them from a stored minimum date.
                return DateTime.MinValue;
              }
            case 2:
              long integer;
              if (long.TryParse(data, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out integer))
              {
                // Values that fit in 32 bits come back as int, larger ones as long. For example 42
                // gives int 42 and 3000000000 gives a long, so callers must handle both types.
                if (integer >= Int32.MinValue && integer<=Int32.MaxValue)
                {
                  return (int)integer;
                }
                return integer;
              }
              else
              {
                Common.Loger.WriteLine(string.Format(("I" + "n" + "t" + "e" + "g" + "e" + "r" + ":" + " " + "W" + "a" + "s" + " " + "n" + "o" + "t" + " " + "a" + "b" + "l" + "e" + " " + "t" + "o" + " " + "p" + "a" + "r" + "s" + "e" + ":" + "{" + "0" + "}"), data), Common.LogLevel.Error);
                // Unparsable integers are logged and give long 0, not int 0.
                return 0L;
              }
            case 3:
              if (data != null)
              {
                if (NSPropertyList._stringToDoubleIDMap == null)
                {
                  var d = new Dictionary<string, int>(7);
                  d.Add(("-" + "i" + "n" + "f"), 0);
                  d.Add(("-" + "I" + "n" + "f" + "i" + "n" + "i" + "t" + "y"), 0);
                  d.Add(("i" + "n" + "f"), 1);
                  d.Add(("i" + "n" + "f" + "i" + "n" + "i" + "t" + "y"), 1);
                  d.Add(("I" + "n" + "f" + "i" + "n" + "i" + "t" + "y"), 1);
                  d.Add(("I" + "N" + "F" + "I" + "N" + "I" + "T" + "Y"), 1);
                  d.Add(("n" + "a" + "n"), 2);
                  NSPropertyList._stringToDoubleIDMap = d;
                }
                int rid;
                // This lookup is case-sensitive, so only the exact spellings in the map give
                // special values. Anything else goes on to Double.Parse.
                if (NSPropertyList._stringToDoubleIDMap.TryGetValue(data, out rid))
                {
                  switch (rid)
                  {
                    case 0:
                      return Double.NegativeInfinity;
                    case 1:
                      return Double.PositiveInfinity;
                    case 2:
                      return Double.NaN;
                    default:
                      break;
                  }
                }
              }
              // NumberStyles.Number allows sign, decimal point and thousands separators; the
              // exponent flag also accepts text like 1e5.
              return Double.Parse(data, NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo);
            case 4:
              return true;
            case 5:
              return false;
            case 6:
              // A nil element yields null, the same value returned for unknown element names.
              return null;
            case 7:
              // Base64 whitespace, such as the line breaks the writer inserts, is ignored by
              // FromBase64String.
              return Convert.FromBase64String(data);
            case 8:
              // Dictionaries and arrays parse their own children from the element.
              return new NSDictionary(node);
            case 9:
              return new NSArray(node);
            default:
              break;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Encodes a .NET object into an XmlNode that is compatible with property lists.
    /// </summary>
    /// <param name="parentNode">The parent node to set new child nodes into.</param>
    /// <param name="value">The .NET value.</param>
    /// <returns>The new child node.</returns>
    public static XmlElement ObjectToNode(XmlElement parentNode, object value)
    {
      NSDataType type;
      Type t;
      // Null values are written as nil without looking up a type.
      if (value == null)
      {
        t = null;
        type = NSDataType.Null;
      }
      else
      {
        t = value.GetType();
        type = NSPropertyList.GetDataType(t);
      }
      return NSPropertyList.ObjectToNode_aux(parentNode, type, value, t);
    }

    /// <summary>
    /// Creates the element for one value, appends it to parentNode and returns it. Unsupported
    /// types throw NotSupportedException.
    /// </summary>
    private static XmlElement ObjectToNode_aux(XmlElement parentNode, NSDataType type, object value, Type valueType)
    {
      string nodeName = string.Empty;
      string nodeData = string.Empty;

      XmlElement node = null;
      switch (type)
      {
        case NSDataType.Null:
          nodeName = "n" + "i" + "l";
          break;
        case NSDataType.String:
          nodeName = "s" + "t" + "r" + "i" + "n" + "g";
          // Convert.ToString of a null gives an empty string, and the check below keeps nodeData
          // non-null either way.
          nodeData = Convert.ToString(value, CultureInfo.InvariantCulture);
          if (nodeData == null)
          {
            nodeData = string.Empty;
          }
          break;
        case NSDataType.Integer:
          nodeName = "i" + "n" + "t" + "e" + "g" + "e" + "r";
          nodeData = Convert.ToString(value, CultureInfo.InvariantCulture);
          break;
        case NSDataType.Date:
          nodeName = ("d" + "a" + "t" + "e");
          DateTime date = (DateTime)value;
          // Dates are stored in UTC to whole seconds, so any fraction of a second is lost on the
          // way out.
          nodeData = NSPropertyList.DateTimeToString(date);
          break;
        case NSDataType.Boolean:
          if ((bool)value)
          {
            nodeName = ("t" + "r" + "u" + "e");
          }
          else
          {
            nodeName = ("f" + "a" + "l" + "s" + "e");
          }
          // Booleans are carried only by the element name (true or false) and never get inner
          // text.
          nodeData = null;
          break;
        case NSDataType.Data:
          nodeName = ("d" + "a" + "t" + "a");
          // Line breaks come every 76 characters; the reader ignores them, so the data
          // round-trips.
          nodeData = Convert.ToBase64String((byte[])value, Base64FormattingOptions.InsertLineBreaks);
          if (nodeData == null)
          {
            nodeData = string.Empty;
          }
          break;
        case NSDataType.Real:
          nodeName = ("r" + "e" + "a" + "l");
          if (value is double)
          {
            double d = Convert.ToDouble(value);
            if (double.IsNegativeInfinity(d))
            {
              // These tokens are spellings that the reader's map turns back into infinities and
              // NaN.
              nodeData = ("-" + "i" + "n" + "f");
            }
            else if (double.IsPositiveInfinity(d))
            {
              nodeData = ("i" + "n" + "f");
            }
            else if (double.IsNaN(d))
            {
              nodeData = ("n" + "a" + "n");
            }
            else
            {
              // F15 gives a fixed 15 decimals in invariant format, e.g. 1.5 becomes
              // 1.500000000000000. Very large values are written out as long digit strings.
              nodeData = string.Format(CultureInfo.InvariantCulture, ("{" + "0" + ":" + "F" + "1" + "5" + "}"), d);
            }
          }
          else if (value is float)
          {
            float f = Convert.ToSingle(value);
            if (float.IsNegativeInfinity(f))
            {
              nodeData = ("-" + "i" + "n" + "f");
            }
            else if (float.IsPositiveInfinity(f))
            {
              nodeData = ("i" + "n" + "f");
            }
            else if (float.IsNaN(f))
            {
              nodeData = ("n" + "a" + "n");
            }
            else
            {
              // The float is widened to double for formatting, so its binary rounding shows in the
              // 15 decimals.
              nodeData = string.Format(CultureInfo.InvariantCulture, ("{" + "0" + ":" + "F" + "1" + "5" + "}"), f);
            }
          }
          else if (value is decimal)
          {
            decimal m = Convert.ToDecimal(value);
            // Decimal has no infinity or NaN, so it only needs the fixed format.
            nodeData = string.Format(CultureInfo.InvariantCulture, ("{" + "0" + ":" + "F" + "1" + "5" + "}"), m);
          }
          break;
        case NSDataType.Array:
          nodeName = ("a" + "r" + "r" + "a" + "y");
          // The container element is appended before its children are written, so they nest under
          // it. The return skips the shared scalar tail below.
          node = parentNode.OwnerDocument.CreateElement(nodeName);
          parentNode.AppendChild(node);
          ((NSArray)value).SaveToXml(node);
          return node;
        case NSDataType.Dict:
          nodeName = ("d" + "i" + "c" + "t");
          node = parentNode.OwnerDocument.CreateElement(nodeName);
          parentNode.AppendChild(node);
          ((NSDictionary)value).SaveToXml(node);
          return node;
        default:
          // Types that GetDataType can't map end up here, so saving fails on the first such value.
          string message = ("T" + "h" + "e" + " " + "t" + "y" + "p" + "e" + ":") + valueType.Name;
          Trace.WriteLine(message);
          throw new NotSupportedException(message);
      }
      // Scalar cases share this tail. An empty or null nodeData leaves an empty element, e.g.
      // <string/> for an empty string or <true/>.
      if (!string.IsNullOrEmpty(nodeName))
      {
        node = parentNode.OwnerDocument.CreateElement(nodeName);
        parentNode.AppendChild(node);
        if (nodeData != null)
        {
          if (!string.IsNullOrEmpty(nodeData))
          {
            node.InnerText = nodeData;
          }
        }
      }
      return node;
    }

    /// <summary>
    /// Null maps to Null; every other value is classified by its runtime type.
    /// </summary>
    public static NSDataType GetDataType(object value)
    {
      if (value == null)
        return NSDataType.Null;
      return NSPropertyList.GetDataType(value.GetType()); ;
    }

    /// <summary>
    /// Numeric type codes map to Integer or Real, and unsigned and 64-bit values are included.
    /// Objects match by exact type only, so a subclass of NSArray or NSDictionary gives Unknown.
    /// </summary>
    public static NSDataType GetDataType(Type type)
    {
      if (type == null)
        return NSDataType.Null;
      switch (Type.GetTypeCode(type))
      {
        case TypeCode.Boolean:
          return NSDataType.Boolean;
        case TypeCode.SByte:
        case TypeCode.Byte:
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Int64:
        case TypeCode.UInt64:
          return NSDataType.Integer;
        case TypeCode.Single:
        case TypeCode.Double:
        case TypeCode.Decimal:
          return NSDataType.Real;
        case TypeCode.String:
          return NSDataType.String;
        case TypeCode.DateTime:
          return NSDataType.Date;
        case TypeCode.Object:
          // Only byte arrays are binary data; other arrays give Unknown.
          if (type == typeof(byte[]))
          {
            return NSDataType.Data;
          }
          else if (type == typeof(NSArray))
          {
            return NSDataType.Array;
          }
          else if (type == typeof(NSDictionary))
          {
            return NSDataType.Dict;
          }
          break;
        case TypeCode.Empty:
          return NSDataType.Null;
        default:
          break;
      }
      return NSDataType.Unknown;
    }

    public static string DateTimeToString(DateTime date)
    {
      // A Local or Unspecified kind is converted with the local time zone before formatting, e.g.
      // 12:00 local at UTC+2 is written as 10:00Z.
      DateTime d = date.ToUniversalTime();
      return d.ToString(("y" + "y" + "y" + "y" + "-" + "M" + "M" + "-" + "d" + "d" + "T" + "H" + "H" + ":" + "m" + "m" + ":" + "s" + "s" + "Z"), CultureInfo.InvariantCulture);
    }

    public static DateTime DateTimeFromString(string value)
    {
      DateTime date;
      // This is the same format and style as the date case in NodeToObject. Failure gives
      // MinValue, and success gives a local-time value.
      if (!DateTime.TryParseExact(value, ("y" + "y" + "y" + "y" + "-" + "M" + "M" + "-" + "d" + "d" + "T" + "H" + "H" + ":" + "m" + "m" + ":" + "s" + "s" + "Z"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date))
      {
        return DateTime.MinValue;
      };
      return date;
    }

    #endregion Helper methods

    #endregion Static methods

    #region Public properties

    /// <summary>
    /// Gets or sets the root object.
    /// </summary>
    public object ContentObject
    {
      get
      {
        return this._contentObject;
      }
      set
      {
        this._contentObject = value;
      }
    }

    /// <summary>
    /// Gets or sets the root dictionary referenced by the ContentObject.
    /// </summary>
    public NSDictionary ContentDict
    {
      get
      {
        // The getter creates an empty dictionary when there is no root object. If the root is of
        // another type, the cast throws InvalidCastException.
        if (this._contentObject == null)
        {
          this._contentObject = new NSDictionary();
        }
        return (NSDictionary)_contentObject;
      }
      set
      {
        this._contentObject = value;
      }
    }

    /// <summary>
    /// Gets or sets the root array referenced by the ContentObject.
    /// </summary>
    public NSArray ContentArray
    {
      get
      {
        // The getter creates an empty array when there is no root object. If the root is of
        // another type, the cast throws InvalidCastException.
        if (this._contentObject == null)
        {
          this._contentObject = new NSArray();
        }
        return (NSArray)_contentObject;
      }
      set
      {
        this._contentObject = value;
      }
    }

    /// <summary>
    /// Gets or sets the data type of the ContentObject.
    /// </summary>
    public NSDataType ContectType
    {
      get
      {
        // A missing root object reports Null.
        return NSPropertyList.GetDataType(this._contentObject);
      }
    }

    #endregion Public properties
  }
}
