using System;
using System.Text;

namespace Syromex.iTunes
{
	/// <summary>
	/// Class that makes working with HOHM property nodes easily.
	/// </summary>
	public class Property : Hohm, IItem
	{
		public Property(INode node, Endian endian) : base(node, endian) { }

		/// <summary>
		/// Construct a new string HOHM node for Property instances.
		/// </summary>
		public Property(HohmKind kind, PropertyEncoding encodingFlag, string value, Endian endian) : base(kind, 2, 0, endian)
		{
			// A string record's header is built with 2 in the second field, while a bytes record
			// gets 0.
			this.SetStringValue(encodingFlag, value);
		}

		/// <summary>
		/// Construct a new bytes HOHM node for Property instances.
		/// </summary>
		public Property(HohmKind type, byte[] data, Endian endian) : base(type, 0, 0, endian)
		{
			this.SetBytesValue(data);
		}

		/// <summary>
		/// Set string value with the currently stored encoding.
		/// </summary>
		public void SetStringValue(string value) { this.SetStringValue(this.__GetEncodingFlag(), value); }

		/// <summary>
		/// Get the string value, decoded with the stored encoding.
		/// </summary>
		public string GetStringValue()
		{
			UnknownNode container = this.__IMUnknownNode;
			int strSize = EndianAwareBinaryReader.ReadInt32(container.Data, 4, this._endian);
			// The string occupies the last strSize bytes of the value node, so any header bytes
			// before it are skipped regardless of their length.
			return this.__GetEncoding(this.__GetEncodingFlag()).GetString(container.Data, container.Data.Length - strSize, strSize);
		}

		/// <summary>
		/// Set the binary data value.
		/// </summary>
		public void SetBytesValue(byte[] value)
		{
			if (this._data != null && this._data.Children.Count > 0)
			{
				UnknownNode binaryChildNode = (UnknownNode)this._data.Children[0];
				if (binaryChildNode != null)
				{
					binaryChildNode.Data = value;
					return;
				}
			}

			UnknownNode bNode = new UnknownNode(value);
			this._data.Children.Add(bNode);
		}

		/// <summary>
		/// Get the binary data value.
		/// </summary>
		public byte[] GetBytesValue()
		{
			if (this._data != null && this._data.Children.Count > 0)
			{
				UnknownNode binaryChildNode = (UnknownNode)this._data.Children[0];
				if (binaryChildNode != null)
				{
					// A copy is returned so callers cannot change the stored bytes through the
					// result.
					return (byte[])binaryChildNode.Data.Clone();
				}
			}

			// An empty array, not null, is returned when the record has no value node.
			return new byte[0];
		}

		/// <summary>
		/// Get encoding flag.
		/// </summary>
		private PropertyEncoding __GetEncodingFlag()
		{
			return (PropertyEncoding)EndianAwareBinaryReader.ReadInt32(this.__IMUnknownNode.Data, 0, this._endian);
		}

		/// <summary>
		/// Get code page from encoding flag.
		/// </summary>
		private Encoding __GetEncoding(PropertyEncoding flag)
		{
			switch (flag)
			{
				case PropertyEncoding.ASCII:
					return Encoding.ASCII;
				case PropertyEncoding.Unicode:
					// UTF-16 byte order follows the file's byte order, so big-endian files read
					// and write big-endian text.
					return this._endian == Endian.Big ? Encoding.BigEndianUnicode : Encoding.Unicode;
				case PropertyEncoding.UTF8:
					return Encoding.UTF8;
				case PropertyEncoding.Windows1252:
					return Encoding.GetEncoding(1252);
				default:
					// Unrecognised flags fall back to the machine's default code page, so decoding
					// of unknown flags depends on the host.
					return Encoding.Default;
			}
		}

		/// <summary>
		/// Set string value and encoding.
		/// </summary>
		public void SetStringValue(PropertyEncoding encodingFlag, string value)
		{
			// UTF8: should not be used: iTunes will encode in UTF16 all the libraries
			// if changes are made in an XML file with <flags>2</flags> for an UTF8 property.
			// The only solution is to mimic iTunes and use UTF16 instead for new software.
			// Some other software created their own code page to store UTF8 (under Windows), which makes
			// iTunes loose all your metadata for software integration.

			byte[] bytes;
			// Windows-1252 is rewritten to UTF-16 here, so the stored flag can differ from the one
			// passed in.
			if (encodingFlag == PropertyEncoding.Windows1252)
			{
				// Never store anything in WINDOWS-1252, to avoid losing data. Use UTF16.
				encodingFlag = PropertyEncoding.Unicode;

				// Get bytes
				bytes = this.__GetEncoding(encodingFlag).GetBytes(value);
			}
			else
			{
				// Get bytes
				bytes = this.__GetEncoding(encodingFlag).GetBytes(value);
			}

			// Save
			int keywords = 16;
			// Layout is a 16-byte prefix then the encoded text: flag at offset 0, byte length at
			// offset 4, and the remaining eight prefix bytes left as zero. For example, "ab" in
			// UTF-16 gives 4 text bytes and a 20-byte buffer.
			byte[] data = new byte[bytes.Length + keywords];
			EndianAwareBinaryWriter.WriteInt(data, 0, (int)encodingFlag, this._endian);
			EndianAwareBinaryWriter.WriteInt(data, 4, bytes.Length, this._endian);
			Array.Copy(bytes, 0, data, keywords, bytes.Length);
			// An existing first child is overwritten in place, so the record keeps exactly one
			// value node and its position among the children.
			if (this._data.Children.Count > 0)
			{
				UnknownNode node = (UnknownNode)this._data.Children[0];
				node.Data = data;
				return;
			}

			UnknownNode newNode = new UnknownNode(data);
			this._data.Children.Add(newNode);
		}

		/// <summary>
		/// Get the value of the property node inside node container.
		/// </summary>
		/// <param name="data">Root node with HOHM node as child.</param>
		/// <param name="type">Type of HOHM Kind to search for.</param>
		/// <returns>Property value</returns>
		public static string GetHohmChildValue(NodeContainer data, HohmKind type, Endian endian)
		{
			// Only "hohm" containers are checked and the first whose kind matches wins; later
			// duplicates are ignored.
			foreach (INode node in data.Children)
			{
				if (node is NodeContainer)
				{
					NodeContainer container = (NodeContainer)node;
					if (container.Signature == "hohm")
					{
						Property hohmNode = new Property(node, endian);
						if (hohmNode.Kind == type)
						{
							return hohmNode.GetStringValue();
						}
					}
				}
			}
			// A missing property gives an empty string, which callers cannot tell apart from a
			// stored empty value.
			return String.Empty;
		}

		/// <summary>
		/// Get the first child node holding the raw value data.
		/// </summary>
		internal UnknownNode __IMUnknownNode
		{
			get
			{
				// Reading the flag or text of a record with no value node throws instead of
				// returning a default.
				if (this._data.Children.Count <= 0)
				{
					throw new InvalidOperationException();
				}

				UnknownNode node = (UnknownNode)this._data.Children[0];
				if (node == null)
				{
					throw new InvalidOperationException();
				}

				return node;
			}
		}
	}
}
