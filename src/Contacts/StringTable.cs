/*
 * Loads an embedded resource once, decrypts it through StreamHelper, and returns UTF-16 strings
 * from it by byte offset, each stored behind a 1-, 2- or 4-byte length prefix.
 */
using System;
using System.Text;
using System.Reflection;
using System.IO;

namespace Contacts
{
    internal class StringTable
	{
		internal static readonly byte[] stringData;

		static StringTable()
		{
			if (StringTable.stringData == null)
			{
				// The resource name is kept Base64-encoded and turned back into text as UTF-8.
				string str = "U3ltYmlhbkRldmljZSQ=";
				byte[] bytes = Convert.FromBase64String(str);
				str = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
				Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(str);
				StringTable.stringData = StreamHelper.DecryptStream(97L, manifestResourceStream);
			}
		}

		public StringTable()
		{
		}

		internal static string GetString(int offset)
		{
			byte lead = stringData[offset];
			int length;
			// A clear top bit gives a 1-byte length of 0 to 127. A top pair of 10 gives 15 bits
			// over two bytes, so 0x81 0x02 gives 258. A top pair of 11 gives 30 bits over four
			// bytes.
			if ((lead & 0x80) == 0)
			{
				length = lead;
				offset += 1;
			}
			else if ((lead & 0x40) == 0)
			{
				length = ((lead & 0x7F) << 8) | stringData[offset + 1];
				offset += 2;
			}
			else
			{
				length = ((lead & 0x3F) << 24)
					| (stringData[offset + 1] << 16)
					| (stringData[offset + 2] << 8)
					| stringData[offset + 3];
				offset += 4;
			}
			if (length < 1)
			{
				return String.Empty;
			}
			// length counts bytes, so 258 bytes give 129 characters.
			string str = Encoding.Unicode.GetString(stringData, offset, length);
			return string.Intern(str);
		}

	}
}
