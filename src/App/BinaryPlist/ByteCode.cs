namespace App.BinaryPlist {
internal enum ByteCode : byte
{
	/// <summary>
	/// Code0 and Code0Alias share the value 0, so they compare equal and cannot be told apart at
	/// run time.
	/// </summary>
	Code0 = 0x0,	// 00000000b
	Code0Alias = 0x0,	// 00000000b
	Code1 = 0x1,	// 00000001b
	Code2 = 0x2,	// 00000010b
	Code3 = 0x3,	// 00000011b
	Code4 = 0x4,	// 00000100b
	Code8 = 0x8,	// 00001000b
	Code9 = 0x9,	// 00001001b
	Code15 = 0xF,	// 00001111b
	Code16 = 0x10,	// 00010000b
	Code32 = 0x20,	// 00100000b
	Code48 = 0x30,	// 00110000b
	Code64 = 0x40,	// 01000000b
	Code80 = 0x50,	// 01010000b
	Code96 = 0x60,	// 01100000b
	Code112 = 0x70,	// 01110000b
	Code128 = 0x80,	// 10000000b
	Code160 = 0xA0,	// 10100000b
	Code192 = 0xC0,	// 11000000b
	Code208 = 0xD0,	// 11010000b
	Code240 = 0xF0,	// 11110000b
}

}
