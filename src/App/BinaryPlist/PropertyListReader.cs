/*
 * Parses an XML property-list document into an NSPropertyList tree by recursive descent over one
 * shared XmlReader. Either constructor builds the reader, calls ReadRoot once and disposes the
 * readers before returning, so Result is all that stays usable afterward. ReadElement moves to the
 * next start tag and passes it to ReadElementValue. That method looks the tag name up in a lazily
 * built static table and dispatches to a typed reader. Dictionaries, arrays and the root call
 * ReadElement again for their children, so the order of reads on the shared cursor defines the
 * tree.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using System.Globalization;

namespace App.BinaryPlist
{
	/// <summary>
	/// Parse state lives here only during construction; both reader fields are disposed by the time
	/// the constructor returns.
	/// </summary>
	internal struct PropertyListReader
	{
		/// <summary>
		/// One parsed element: its tag name, its converted value, whether it was the key kind (0),
		/// and whether it was self-closing, which tells typed readers there is no content to read.
		/// </summary>
		private struct ElementInfo
		{
			public string Name;
			public object Value;
			public bool IsKey;
			public bool IsEmpty;
		}
		private ZALRELIN.Serialization.NSPropertyList propertyList;
		private System.Xml.XmlReader reader;
		private System.IO.StreamReader streamReader;
		/// <summary>
		/// Built on first use and then shared by all instances; maps tag names to the kind numbers
		/// switched on in ReadElementValue.
		/// </summary>
		private static Dictionary<string, int> elementKinds;
		/// <summary>
		/// Built on first use; maps special real spellings to 0 (negative infinity), 1 (positive
		/// infinity) or 2 (NaN).
		/// </summary>
		private static Dictionary<string, int> specialReals;
		/// <summary>
		/// CloseInput is false in the settings, so the outer using is what disposes the
		/// StreamReader and the DecodingStream it wraps.
		/// </summary>
		public PropertyListReader(System.IO.Stream stream)
		{
			this.propertyList = null;
			using (this.streamReader = new System.IO.StreamReader(new DecodingStream(stream)))
			{
				using (this.reader = System.Xml.XmlReader.Create(this.streamReader, PropertyListReader.CreateReaderSettings()))
				{
					this.propertyList = this.ReadRoot();
				}
			}
		}
		public PropertyListReader(string xml)
		{
			this.propertyList = null;
			this.streamReader = null;
			using (this.reader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml), PropertyListReader.CreateReaderSettings()))
			{
				this.propertyList = this.ReadRoot();
			}
		}
		/// <summary>
		/// The null resolver and ignored DTD stop external entities from being fetched. Comments,
		/// processing instructions and whitespace are dropped, so ReadElement mostly meets only
		/// elements and end tags.
		/// </summary>
		private static System.Xml.XmlReaderSettings CreateReaderSettings()
		{
			return new System.Xml.XmlReaderSettings
			{
				XmlResolver = null,
				CloseInput = false,
				CheckCharacters = false,
				IgnoreComments = true,
				IgnoreProcessingInstructions = true,
				IgnoreWhitespace = true,
				DtdProcessing = System.Xml.DtdProcessing.Ignore
			};
		}
		/// <summary>
		/// The value is cast, so a root of kind 10 gives a list, any other known kind throws
		/// InvalidCastException, and kind 11, an unknown root or no element gives null.
		/// </summary>
		private ZALRELIN.Serialization.NSPropertyList ReadRoot()
		{
			PropertyListReader.ElementInfo current;
			this.ReadElement(out current);
			return (ZALRELIN.Serialization.NSPropertyList)current.Value;
		}
		/// <summary>
		/// Returns true with a filled element for the next known start tag. Returns false at the
		/// next end tag (the end of the enclosing container), at end of input, or for an unknown
		/// tag, and each of these ends the caller's child loop.
		/// </summary>
		private bool ReadElement(out PropertyListReader.ElementInfo element)
		{
			while (this.reader.Read())
			{
				System.Xml.XmlNodeType nodeType = this.reader.NodeType;
				if (nodeType == System.Xml.XmlNodeType.Element)
				{
					element = default(PropertyListReader.ElementInfo);
					element.Name = this.reader.Name;
					element.IsEmpty = this.reader.IsEmptyElement;
					return this.ReadElementValue(ref element);
				}
				if (nodeType == System.Xml.XmlNodeType.EndElement)
				{
					break;
				}
			}
			element = default(PropertyListReader.ElementInfo);
			return false;
		}
		private bool ReadElementValue(ref PropertyListReader.ElementInfo element)
		{
			string key = element.Name;
			if (key != null)
			{
				Dictionary<string, int> dictionary;
				// The table is built here only the first time and is stored in the static field
				// for every later call.
				if ((dictionary = PropertyListReader.elementKinds) == null)
				{
					dictionary = new Dictionary<string, int>(12)
					{
						{ StringTable.ReadString(398), 0 },
						{ StringTable.ReadString(740), 1 },
						{ StringTable.ReadString(762), 2 },
						{ StringTable.ReadString(777), 3 },
						{ StringTable.ReadString(753), 4 },
						{ StringTable.ReadString(786), 5 },
						{ StringTable.ReadString(795), 6 },
						{ StringTable.ReadString(815), 7 },
						{ StringTable.ReadString(550), 8 },
						{ StringTable.ReadString(387), 9 },
						{ StringTable.ReadString(376), 10 },
						{ StringTable.ReadString(806), 11 },
					};
					PropertyListReader.elementKinds = dictionary;
				}
				int kind;
				if (dictionary.TryGetValue(key, out kind))
				{
					switch (kind)
					{
					// Marks the element as a key so that ReadDictionary accepts its text as the
					// next entry name.
					case 0:
						element.IsKey = true;
						element.Value = this.ReadStringValue(ref element);
						return true;
					case 1:
						element.Value = this.ReadStringValue(ref element);
						return true;
					case 2:
						element.Value = this.ReadInteger(ref element);
						return true;
					case 3:
						element.Value = this.ReadReal(ref element);
						return true;
					case 4:
						element.Value = this.ReadDate(ref element);
						return true;
					// Kinds 5 and 6 take their value from the tag alone; any content of a
					// non-empty tag is skipped.
					case 5:
						element.Value = true;
						if (!element.IsEmpty)
						{
							this.reader.Skip();
						}
						return true;
					case 6:
						element.Value = false;
						if (!element.IsEmpty)
						{
							this.reader.Skip();
						}
						return true;
					case 7:
						element.Value = this.ReadData(ref element);
						return true;
					case 8:
						element.Value = this.ReadDictionary(ref element);
						return true;
					case 9:
						element.Value = this.ReadArray(ref element);
						return true;
					case 10:
						element.Value = this.ReadPlist(ref element);
						return true;
					case 11:
						element.Value = null;
						if (!element.IsEmpty)
						{
							this.reader.Skip();
						}
						return true;
					}
				}
			}
			// An unrecognized tag yields false; a self-closing one is skipped first.
			if (element.IsEmpty)
			{
				this.reader.Skip();
			}
			return false;
		}
		/// <summary>
		/// A self-closing tag gives an empty string. A read failure is logged and also gives an
		/// empty string instead of propagating.
		/// </summary>
		private string ReadStringValue(ref PropertyListReader.ElementInfo element)
		{
			string text = string.Empty;
			if (!element.IsEmpty)
			{
				try
				{
					text = this.reader.ReadString();
				}
				catch (System.Exception ex)
				{
					ZALRELIN.Common.Loger.Write(StringTable.ReadString(1148), ex);
				}
			}
			return text;
		}
		/// <summary>
		/// Text without a zone is taken as UTC. A self-closing tag or text that does not match the
		/// format gives default(DateTime), with no log entry.
		/// </summary>
		private DateTime ReadDate(ref PropertyListReader.ElementInfo element)
		{
			if (!element.IsEmpty)
			{
				string s = this.reader.ReadString();
				System.DateTime result;
				if (System.DateTime.TryParseExact(s, StringTable.ReadString(824), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out result))
				{
					return result;
				}
			}
			return default(System.DateTime);
		}
		/// <summary>
		/// "-42" gives -42. "4.5", or a value outside the long range, fails TryParse, is logged and
		/// gives 0.
		/// </summary>
		private long ReadInteger(ref PropertyListReader.ElementInfo element)
		{
			if (!element.IsEmpty)
			{
				string s = this.reader.ReadString();
				long num;
				if (long.TryParse(s, NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out num))
				{
					return num;
				}
				else
				{
					ZALRELIN.Common.Loger.WriteLine(string.Format(StringTable.ReadString(865), s), ZALRELIN.Common.LogLevel.ERROR);
				}
			}
			return 0L;
		}
		/// <summary>
		/// Special spellings are checked before normal parsing. Otherwise the invariant format is
		/// used, so "1.5e3" gives 1500 and text that cannot be parsed throws FormatException.
		/// </summary>
		private double ReadReal(ref PropertyListReader.ElementInfo element)
		{
			if (!element.IsEmpty)
			{
				string text = this.reader.ReadString();
				if (text != null)
				{
					Dictionary<string, int> dictionary;
					if ((dictionary = PropertyListReader.specialReals) == null)
					{
						dictionary = new Dictionary<string, int>(7)
						{
							{ StringTable.ReadString(930), 0 },
							{ StringTable.ReadString(949), 0 },
							{ StringTable.ReadString(958), 1 },
							{ StringTable.ReadString(977), 1 },
							{ StringTable.ReadString(994), 1 },
							{ StringTable.ReadString(1003), 1 },
							{ StringTable.ReadString(1010), 2 },
						};
						PropertyListReader.specialReals = dictionary;
					}
					int num;
					if (dictionary.TryGetValue(text, out num))
					{
						switch (num)
						{
						case 0:
							return double.NegativeInfinity;
						case 1:
							return double.PositiveInfinity;
						case 2:
							return double.NaN;
						}
					}
				}
				return double.Parse(text, NumberStyles.Number | NumberStyles.AllowExponent, NumberFormatInfo.InvariantInfo);
			}
			return 0.0;
		}
		/// <summary>
		/// The text is decoded as Base64, and invalid input throws FormatException. A self-closing
		/// tag gives a zero-length array.
		/// </summary>
		private byte[] ReadData(ref PropertyListReader.ElementInfo element)
		{
			if (!element.IsEmpty)
			{
				string s = this.reader.ReadString();
				return System.Convert.FromBase64String(s);
			}
			return new byte[0];
		}
		/// <summary>
		/// Reads children in pairs: a key element with non-empty text, then its value element. A
		/// non-key child or an empty key throws, a key with no value following it throws, and a
		/// duplicate key makes Dictionary.Add throw.
		/// </summary>
		private ZALRELIN.Serialization.NSDictionary ReadDictionary(ref PropertyListReader.ElementInfo element)
		{
			ZALRELIN.Serialization.NSDictionary nSDictionary = new ZALRELIN.Serialization.NSDictionary();
			if (!element.IsEmpty)
			{
				PropertyListReader.ElementInfo keyElement;
				while (this.ReadElement(out keyElement))
				{
					string text = keyElement.Value as string;
					if (keyElement.IsKey)
					{
						if (!string.IsNullOrEmpty(text))
						{
							PropertyListReader.ElementInfo current;
							if (this.ReadElement(out current))
							{
								((System.Collections.Generic.Dictionary<string, object>)nSDictionary).Add(text, current.Value);
								continue;
							}
							throw new System.ArgumentNullException(StringTable.ReadString(1199));
						}
					}
					throw new System.ArgumentNullException(StringTable.ReadString(1345));
				}
			}
			return nSDictionary;
		}
		/// <summary>
		/// Appends child values in document order, keeping nulls from kind 11, until the first end
		/// tag or unknown tag.
		/// </summary>
		private ZALRELIN.Serialization.NSArray ReadArray(ref PropertyListReader.ElementInfo element)
		{
			ZALRELIN.Serialization.NSArray nSArray = new ZALRELIN.Serialization.NSArray();
			if (!element.IsEmpty)
			{
				PropertyListReader.ElementInfo item;
				while (this.ReadElement(out item))
				{
					nSArray.Add(item.Value);
				}
			}
			return nSArray;
		}
		/// <summary>
		/// A mismatched attribute value is only logged as a warning and parsing continues. After
		/// that, at most one child is read as the list's content.
		/// </summary>
		private ZALRELIN.Serialization.NSPropertyList ReadPlist(ref PropertyListReader.ElementInfo element)
		{
			while (this.reader.MoveToNextAttribute())
			{
				string name = this.reader.Name;
				string value = this.reader.Value;
				if (name == StringTable.ReadString(725))
				{
					if (value != StringTable.ReadString(559))
					{
						ZALRELIN.Common.Loger.WriteFormat(ZALRELIN.Common.LogLevel.WARN, StringTable.ReadString(1483), new object[]
						{
							value
						});
					}
				}
			}
			if (!element.IsEmpty)
			{
				PropertyListReader.ElementInfo content;
				this.ReadElement(out content);
				return new ZALRELIN.Serialization.NSPropertyList(content.Value);
			}
			return new ZALRELIN.Serialization.NSPropertyList();
		}
		/// <summary>
		/// Holds what ReadRoot returned, which is null when the document had no recognized root.
		/// </summary>
		public ZALRELIN.Serialization.NSPropertyList Result
		{
			get
			{
				return this.propertyList;
			}
		}
	}
}
