/*
 * Loads a string table once from a manifest resource through ResourceDecoder and returns its
 * entries by byte offset.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace MtpConnection
{
  internal class StringResources
	{
		internal static readonly byte[] stringTable;

    static StringResources ()
    {
      string resourceName = "V1BDb25uZWN0aW9uJA==";
      byte[] nameBytes = Convert.FromBase64String(resourceName);
      resourceName = Encoding.UTF8.GetString(nameBytes, 0, nameBytes.Length);
      Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
      stringTable = ResourceDecoder.ReadResource(97L, stream);
    }

    /// <summary>
    /// Index is the offset of a length prefix. A clear top bit means a one-byte length (0–127),
    /// bits 10 mean two bytes holding 14 bits, and bits 11 mean four bytes holding 30 bits. For
    /// example, 0x81 0x02 gives 258 bytes, which is 129 UTF-16 characters.
    /// </summary>
    internal static string DecodeString(int index)
		{
      int length = 0;
			if ((stringTable[index] & 0x80) == 0)
			{
        length = stringTable[index];
				index++;
			}
			else if ((stringTable[index] & 0x40) == 0)
			{
        length = (stringTable[index] & 0xFFFF7F) << 8;
        length |= stringTable[index + 1];
        index += 2;
      }
			else
			{
        length = (stringTable[index] & 0xFFFF3F) << 24;
        length |= stringTable[index + 1] << 16;
        length |= stringTable[index + 2] << 8;
        length |= stringTable[index + 3];
				index += 4;
			}
			if (length < 1)
				return string.Empty;
			string text = Encoding.Unicode.GetString(stringTable, index, length);
			// Interning makes repeated lookups share one string instance.
			return string.Intern(text);
		}
	}
}
