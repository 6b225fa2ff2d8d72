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
      string text = "V1BDb25uZWN0aW9uJA==";
      byte[] array = Convert.FromBase64String(text);
      text = Encoding.UTF8.GetString(array, 0, array.Length);
      Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(text);
      stringTable = ResourceDecoder.ReadResource(97L, manifestResourceStream);
    }

    internal static string DecodeString(int index)
		{
      int num = 0;
			// The length prefix counts UTF-16 bytes. Top bit 0 gives a 1-byte length of 7 bits.
			// Top bits 10 give a 2-byte length of 14 bits, for example 0x81 0x02 = 258 bytes = 129
			// chars. Top bits 11 give a 4-byte length of 30 bits.
			if ((stringTable[index] & 0x80) == 0)
			{
        num = stringTable[index];
				index++;
			}
			else if ((stringTable[index] & 0x40) == 0)
			{
        num = (stringTable[index] & 0xFFFF7F) << 8;
        num |= stringTable[index + 1];
        index += 2;
      }
			else
			{
        num = (stringTable[index] & 0xFFFF3F) << 24;
        num |= stringTable[index + 1] << 16;
        num |= stringTable[index + 2] << 8;
        num |= stringTable[index + 3];
				index += 4;
			}
			// A zero length yields an empty string.
			if (num < 1)
				return string.Empty;
			string text = Encoding.Unicode.GetString(stringTable, index, num);
			// Interning makes repeated lookups of the same entry return one shared instance.
			return string.Intern(text);
		}
	}
}
