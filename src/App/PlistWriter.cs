/*
 * Serializes a property-list object tree as XML text to a caller-supplied stream. The constructor
 * builds an XmlWriter, stores it in the only field, and writes the whole document before disposing
 * it. WriteDocument emits the doctype and a root element with one attribute, then hands the
 * content object to WriteValue. WriteValue asks NSPropertyList for each value's data type and
 * sends it to a per-type writer; dictionaries and arrays call WriteValue again for their children,
 * so the XML nesting follows the object tree. Every element and attribute name comes from
 * StringTable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

#pragma warning disable 1591, 0419, 1574

namespace App {
  namespace BinaryPlist {
    internal struct PlistWriter {
      private XmlWriter writer;

      /// <summary>
      /// All output happens here; the writer field must be set before WriteDocument runs, because
      /// every helper writes through it. Disposing the XmlWriter flushes it, but the stream stays
      /// open.
      /// </summary>
      public PlistWriter(ZALRELIN.Serialization.NSPropertyList propertyList, Stream stream, Encoding encoding, bool indent, bool checkCharacters) {
        using (XmlWriter a = writer = XmlWriter.Create(stream, CreateSettings(encoding, indent, checkCharacters)))
          WriteDocument(propertyList);
      }

      /// <summary>
      /// With CloseOutput false the caller keeps ownership of the stream, and with
      /// OmitXmlDeclaration true WriteStartDocument adds no XML declaration before the doctype.
      /// </summary>
      private static XmlWriterSettings CreateSettings(Encoding encoding, bool indent, bool checkCharacters) {
        XmlWriterSettings a = new XmlWriterSettings();
        a.CheckCharacters = checkCharacters;
        a.Encoding = encoding;
        a.Indent = indent;
        a.CloseOutput = false;
        a.OmitXmlDeclaration = true;
        return a;
      }

      private void WriteDocument(ZALRELIN.Serialization.NSPropertyList propertyList) {
        writer.WriteStartDocument();
        // The null last argument means the doctype has no internal subset.
        writer.WriteDocType(StringTable.ReadString(376), StringTable.ReadString(577), StringTable.ReadString(632), (string)null);
        writer.WriteStartElement(StringTable.ReadString(376));
        writer.WriteAttributeString(StringTable.ReadString(725), StringTable.ReadString(559));
        WriteValue(propertyList.ContentObject);
        writer.WriteEndElement();
        writer.WriteEndDocument();
      }

      private void WriteValue(object value) {
        // UID values are cast to string like strings, so a UID held as any other type throws
        // InvalidCastException. A type that matches no case writes nothing.
        switch (ZALRELIN.Serialization.NSPropertyList.GetDataType(value)) {
          case ZALRELIN.Serialization.NSDataType.String:
          case ZALRELIN.Serialization.NSDataType.UID:
            WriteString((string)value);
            break;
          case ZALRELIN.Serialization.NSDataType.Integer:
            WriteInteger(value);
            break;
          case ZALRELIN.Serialization.NSDataType.Real:
            if (value is double) {
              WriteDouble((double)value);
            } else if (value is decimal) {
              WriteDouble(Convert.ToDouble(value));
            } else {
              WriteSingle((float)value);
            }
            break;
          case ZALRELIN.Serialization.NSDataType.Date:
            WriteDate((DateTime)value);
            break;
          case ZALRELIN.Serialization.NSDataType.Data:
            WriteData((byte[])value);
            break;
          case ZALRELIN.Serialization.NSDataType.Boolean:
            WriteBoolean((bool)value);
            break;
          case ZALRELIN.Serialization.NSDataType.Dict:
            WriteDictionary((ZALRELIN.Serialization.NSDictionary)value);
            break;
          case ZALRELIN.Serialization.NSDataType.Array:
            WriteArray((ZALRELIN.Serialization.NSArray)value);
            break;
          case ZALRELIN.Serialization.NSDataType.Null:
            WriteNull(value);
            break;
        }
      }

      private void WriteElement(string name, string value) {
        writer.WriteStartElement(name);
        writer.WriteString(value);
        writer.WriteEndElement();
      }

      private void WriteKey(string value) {
        WriteElement(StringTable.ReadString(398), value);
      }

      private void WriteString(string value) {
        WriteElement(StringTable.ReadString(740), value);
      }

      /// <summary>
      /// Invariant formatting keeps the output free of culture-specific characters, so -1234 is
      /// written as "-1234" with no group separators.
      /// </summary>
      private void WriteInteger(object value) {
        WriteElement(StringTable.ReadString(762), Convert.ToString(value, CultureInfo.InvariantCulture));
      }

      /// <summary>
      /// The value is carried by the element name alone, and the element has no content.
      /// </summary>
      private void WriteBoolean(bool value) {
        string a = !value ? StringTable.ReadString(795) : StringTable.ReadString(786);
        writer.WriteStartElement(a);
        writer.WriteEndElement();
      }

      private void WriteDate(DateTime value) {
        WriteElement(StringTable.ReadString(753), ZALRELIN.Serialization.NSPropertyList.DateTimeToString(value));
      }

      /// <summary>
      /// Infinities and NaN get fixed strings instead of the numeric format. Every other value goes
      /// through a format string in the invariant culture, so the decimal separator is always '.'.
      /// </summary>
      private void WriteDouble(double value) {
        string a;
        if (double.IsNegativeInfinity(value)) {
          a = StringTable.ReadString(930);
        } else if (double.IsPositiveInfinity(value)) {
          a = StringTable.ReadString(958);
        } else if (double.IsNaN(value)) {
          a = StringTable.ReadString(1010);
        } else {
          a = string.Format(CultureInfo.InvariantCulture, StringTable.ReadString(1017), value);
        }
        WriteElement(StringTable.ReadString(777), a);
      }

      /// <summary>
      /// Follows the same steps as WriteDouble and writes the same element name, so float and
      /// double output differ only in the digits the format gives.
      /// </summary>
      private void WriteSingle(float value) {
        string a;
        if (float.IsNegativeInfinity(value)) {
          a = StringTable.ReadString(930);
        } else if (float.IsPositiveInfinity(value)) {
          a = StringTable.ReadString(958);
        } else if (float.IsNaN(value)) {
          a = StringTable.ReadString(1010);
        } else {
          a = string.Format(CultureInfo.InvariantCulture, StringTable.ReadString(1017), value);
        }
        WriteElement(StringTable.ReadString(777), a);
      }

      private void WriteData(byte[] value) {
        // InsertLineBreaks breaks the Base64 text every 76 characters. A null array makes
        // Convert.ToBase64String throw.
        WriteElement(StringTable.ReadString(815), Convert.ToBase64String(value, System.Base64FormattingOptions.InsertLineBreaks));
      }

      /// <summary>
      /// The argument is ignored, and every null becomes the same empty element.
      /// </summary>
      private void WriteNull(object value) {
        writer.WriteStartElement(StringTable.ReadString(806));
        writer.WriteEndElement();
      }

      /// <summary>
      /// Each entry is written as a key element followed directly by its value, in the order the
      /// dictionary enumerates them. Nested containers recurse through WriteValue.
      /// </summary>
      private void WriteDictionary(ZALRELIN.Serialization.NSDictionary dictionary) {
        writer.WriteStartElement(StringTable.ReadString(550));
        using (Dictionary<string, object>.Enumerator a = dictionary.GetEnumerator()) {
          while (a.MoveNext()) {
            KeyValuePair<string, object> b = a.Current;
            WriteKey(b.Key);
            WriteValue(b.Value);
          }
        }
        writer.WriteEndElement();
      }

      /// <summary>
      /// Items keep the array's order. Each nesting level adds one recursive call, so very deep
      /// trees can exhaust the stack.
      /// </summary>
      private void WriteArray(ZALRELIN.Serialization.NSArray array) {
        writer.WriteStartElement(StringTable.ReadString(387));
        foreach (object item in array)
          WriteValue(item);
        writer.WriteEndElement();
      }
    }
  }
}
