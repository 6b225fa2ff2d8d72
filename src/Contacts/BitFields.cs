/*
 * Holds integer code constants and helpers that read and combine 4-bit and 8-bit fields of an int.
 * Getters mask a field out of a value and shift it down for nibbles 2 and 3 and the high byte.
 * Setters OR a field into a ref int and never clear bits already set, so the target field must
 * start at zero. Code073 (15) is also the nibble mask for nibble 0 and for the values SetNibble2
 * and SetNibble3 shift.
 */
namespace Contacts
{
	internal class BitFields
	{
		public const int Code001 = 1;
		public const int Code002 = 2;
		public const int Code003 = 3;
		public const int Code004 = 4;
		public const int Code005 = 5;
		public const int Code006 = 6;

		public const int Code007 = 1;
		public const int Code008 = 2;

		public const int Code009 = 1;
		public const int Code010 = 2;

		public const int Code011 = 16;
		public const int Code012 = 32;
		public const int Code013 = 64;

		public const int Code014 = 1;
		public const int Code015 = 3;

		public const int Code016 = 1;
		public const int Code017 = 2;
		public const int Code018 = 3;
		public const int Code019 = 4;
		public const int Code020 = 5;
		public const int Code021 = 6;
		public const int Code022 = 16;

		public const int Code023 = 1;
		public const int Code024 = 2;

		public const int Code025 = 2;
		public const int Code026 = 4;
		public const int Code027 = 5;
		public const int Code028 = 6;
		public const int Code029 = 7;
		public const int Code030 = 9;
		public const int Code031 = 12;

		public const int Code032 = 1;
		public const int Code033 = 2;

		public const int Code034 = 1;
		public const int Code035 = 2;
		public const int Code036 = 3;
		public const int Code037 = 4;
		public const int Code038 = 5;
		public const int Code039 = 6;
		public const int Code040 = 7;

		public const int Code041 = 1;
		public const int Code042 = 2;
		public const int Code043 = 3;
		public const int Code044 = 4;
		public const int Code045 = 16;

		public const int Code046 = 0;
		public const int Code047 = 1;
		public const int Code048 = 2;
		public const int Code049 = 3;
		public const int Code050 = 4;

		public const int Code051 = 1;
		public const int Code052 = 2;
		public const int Code053 = 3;

		public const int Code054 = 1;
		public const int Code055 = 2;

		public const int Code056 = 1;
		public const int Code057 = 2;
		public const int Code058 = 3;

		public const int Code059 = 1;
		public const int Code060 = 2;
		public const int Code061 = 3;
		public const int Code062 = 4;
		public const int Code063 = 5;
		public const int Code064 = 6;
		public const int Code065 = 7;
		public const int Code066 = 8;
		public const int Code067 = 9;
		public const int Code068 = 10;
		public const int Code069 = 11;
		public const int Code070 = 12;
		public const int Code071 = 13;
		public const int Code072 = 14;
		public const int Code073 = 15;
		public const int Code074 = 19;
		public const int Code075 = 20;

		/// <summary>
		/// From here on the values have a nonzero upper nibble: Code079 (35) splits into GetNibble1
		/// = 32 and GetNibble0 = 3.
		/// </summary>
		public const int Code076 = 32;
		public const int Code077 = 33;
		public const int Code078 = 34;
		public const int Code079 = 35;
		public const int Code080 = 36;
		public const int Code081 = 37;

		public const int Code082 = 48;

		public const int Code083 = 64;
		public const int Code084 = 65;
		public const int Code085 = 66;

		public const int Code086 = 80;
		public const int Code087 = 81;
		public const int Code088 = 82;

		public const int Code089 = 96;
		public const int Code090 = 97;
		public const int Code091 = 98;

		public const int Code092 = 112;
		public const int Code093 = 113;
		public const int Code094 = 114;

		/// <summary>
		/// Values from 256 up also use bits 8 to 11. GetNibble2 gives 1 for Code095 to Code106, 2
		/// for Code107 to Code110 and 3 for Code111 to Code115. For Code103 (274), GetNibble1 gives
		/// 16 and GetNibble0 gives 2.
		/// </summary>
		public const int Code095 = 256;
		public const int Code096 = 257;
		public const int Code097 = 258;
		public const int Code098 = 259;
		public const int Code099 = 260;
		public const int Code100 = 261;

		public const int Code101 = 272;
		public const int Code102 = 273;
		public const int Code103 = 274;

		public const int Code104 = 288;
		public const int Code105 = 289;

		public const int Code106 = 304;

		public const int Code107 = 512;
		public const int Code108 = 513;
		public const int Code109 = 514;
		public const int Code110 = 515;

		public const int Code111 = 768;
		public const int Code112 = 769;
		public const int Code113 = 770;
		public const int Code114 = 771;
		public const int Code115 = 772;


		#region  basic operations

		/// <summary>
		/// 获取最低 4 bit 的值
		/// </summary>
		public static int GetNibble0(int aValue)
		{
			return aValue & Code073;
		}
		/// <summary>
		/// 获取 bit 4～7（不移位）
		/// </summary>
		public static int GetNibble1(int aValue)
		{
			// Unlike the other getters, the result stays in place: for 0x1234 it returns 0x30
			// (48), not 3.
			return aValue & 240;
		}
		/// <summary>
		/// 获取 bit 8～11，右移 8 位
		/// </summary>
		public static int GetNibble2(int aValue)
		{
			// 15 * 16 * 16 is 0xF00; for 0x1234 the mask leaves 0x200 and the shift gives 2.
			return (aValue & (15 * 16 * 16)) >> 8;
		}
		/// <summary>
		/// 获取 bit 12～15，右移 12 位
		/// </summary>
		public static int GetNibble3(int aValue)
		{
			// 240 * 16 * 16 is 0xF000; for 0x1234 this gives 1, and the mask keeps the result in 0
			// to 15 even for negative input.
			return (aValue & (240 * 16 * 16)) >> 12;
		}
		public static void SetNibble0(ref int aRes, int aValue)
		{
			aRes |= aValue & Code073;
		}
		public static void SetNibble1(ref int aRes, int aValue)
		{
			// Expects the value already in position, matching GetNibble1: pass 48, not 3, to set
			// bits 4 to 7.
			aRes |= aValue & 240;
		}
		public static void SetNibble2(ref int aRes, int aValue)
		{
			// Only the low 4 bits of aValue are kept before the shift, so SetNibble2(ref r, 0x1F)
			// sets 0xF00.
			aRes |= (aValue & Code073) << 8;
		}
		public static void SetNibble3(ref int aRes, int aValue)
		{
			aRes |= (aValue & Code073) << 12;
		}

		/// <summary>
		/// 最低 8 位
		/// </summary>
		public static int GetLowByte(int aVersion)
		{
			return aVersion & (255);
		}
		public static void SetLowByte(ref int aVersion, int aByteValue)
		{
			// aByteValue is ORed unmasked, so it stays within bits 0 to 7 only for inputs 0 to
			// 255.
			aVersion |= aByteValue;
		}
		/// <summary>
		/// 右移 8 位后的低 8 位
		/// </summary>
		public static int GetHighByte(int aVersion)
		{
			return (aVersion >> 8) & 255;
		}
		public static void SetHighByte(ref int aVersion, int aByteValue)
		{
			// Also unmasked: a value above 255 reaches bits 16 and up, which GetHighByte ignores.
			aVersion |= aByteValue << 8;
		}
		#endregion

	}
}
