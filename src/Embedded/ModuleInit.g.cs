using System;
using System.Reflection;
using System.IO;

namespace Embedded {
	internal class StringLookup {
		internal static readonly byte[] encodedData;

		static StringLookup ()
		{
			if (encodedData == null) {
				string embeddedResourceName = "SGVscGVyJA==";
				byte [] data = Convert.FromBase64String (embeddedResourceName);
				embeddedResourceName = System.Text.Encoding.UTF8.GetString (data, 0, data.Length);
				Stream stream = Assembly.GetExecutingAssembly ().GetManifestResourceStream (embeddedResourceName);

				encodedData = ResourceDecompressor.Decompress (97L, stream);
			}
		}

		internal static string DecodeString (int index)
		{
			int length = 0;
			if ((encodedData [index] & 0x80) == 0) {
				length = encodedData [index++];
			} else if ((encodedData [index] & 0x40) == 0) {
				length = ((encodedData [index++] & ~0x80) << 8);
				length |= encodedData [index++];
			} else {
				length = ((encodedData [index++] & ~0xc0) << 24);
				length |= encodedData [index++] << 16;
				length |= encodedData [index++] << 8;
				length |= encodedData [index++];
			}
			
			if (length < 1) {
				return string.Empty;
			}
			
			string result = System.Text.Encoding.Unicode.GetString (encodedData, index, length);

			return string.Intern (result);
		}
	}
}
