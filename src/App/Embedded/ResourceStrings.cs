/*
 * Decodes a string table from a manifest resource the first time the class is used, then returns
 * strings by their byte offset in that table. Each entry is a length prefix followed by that many
 * bytes of UTF-16 text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;




namespace App.Embedded
{
internal class ResourceStrings
{
	#region Fields: Load Data and return String

	internal static readonly byte[] stringData;
	#endregion
	
	#region Constructor

	static ResourceStrings()
		{
		#region Load Data

		if (stringData == null)
			{
			const string encodedName = "RGV2aWNlSW5mbyQ=";
			byte[] nameBytes = System.Convert.FromBase64String(encodedName);
			string resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
			Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
			stringData = CompressedStreamReader.DecodeStream(97, stream);
			}
		#endregion
		}
	#endregion

	#region Methods: Retrieve String

	internal static String GetString(int index)
		{
		int length;

		// The prefix is 1 byte for lengths up to 127. When the top bits are 10 it is 2 bytes (e.g.
		// 0x81 0x02 gives 258), and when they are 11 it is 4 bytes. The flag bits are masked off
		// the length.
		if ((stringData[index] & 0x80) == 0)
			{
			length = stringData[index];
			index += 1;
			}
		else if ((stringData[index] & 0x40) == 0)
			{
			length = (stringData[index] & ~0x80) << 8;
			length |= stringData[index + 1];
			index += 2;
			}
		else
			{
			length = (stringData[index] & ~0xC0) << 24;
			length |= stringData[index + 1] << 16;
			length |= stringData[index + 2] << 8;
			length |= stringData[index + 3];
			index += 4;
			}

		if (length < 1)
			{
			return string.Empty;
			}

		// The length counts bytes, not characters. Interning makes repeated lookups of the same
		// text share one string instance.
		String text = Encoding.Unicode.GetString(stringData, index,
			length);
		return string.Intern(text);
		}
	#endregion
}
}
