/*
 * Supplies strings from a byte table that the static constructor loads once from an embedded
 * manifest resource, passing it through PayloadDecoder. GetResourceString reads one
 * length-prefixed UTF-16 string at a given byte offset and returns it interned.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace DeviceSync
{
	internal class ResourceStrings
	{
		internal static readonly byte[] ResourceData;
		static ResourceStrings()
		{
			if (ResourceData == null)
			{
				string resourceName = "QmxhY2tCZXJyeUJhY2t1cDEwRGV2aWNlJA==";
				byte[] nameBytes = System.Convert.FromBase64String(resourceName);
				resourceName = System.Text.Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
				System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
				ResourceData = PayloadDecoder.DecodeStream(97L, stream);
			}
		}
		/// <summary>
		/// index is a byte offset into ResourceData, not an ordinal. A top bit of 0 gives a
		/// one-byte length of 0 to 127. Bits 10 give a 14-bit length over two bytes, and bits 11 a
		/// 30-bit length over four. Example: 0x81 0x04 gives (1&lt;&lt;8)|4 = 260 bytes, read as
		/// 130 UTF-16 characters. A length of 0 returns string.Empty.
		/// </summary>
		internal static string GetResourceString(int index)
		{
			int length = 0;
			if ((ResourceData[index] & 128) == 0)
			{
				length = (int)ResourceData[index];
				index++;
			}
			else
			{
				if ((ResourceData[index] & 64) == 0)
				{
					length = ((int)(ResourceData[index] & 127) << 8);
					length |= (int)ResourceData[index + 1];
					index += 2;
				}
				else
				{
					length = ((int)(ResourceData[index] & 63) << 24);
					length |= ((int)ResourceData[index + 1] << 16);
					length |= ((int)ResourceData[index + 2] << 8);
					length |= (int)ResourceData[index + 3];
					index += 4;
				}
			}
			if (length < 1)
			{
				return string.Empty;
			}
			string text = System.Text.Encoding.Unicode.GetString(ResourceData, index, length);
			return string.Intern(text);
		}
	}
}
