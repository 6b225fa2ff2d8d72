/*
 * Bit flags for device platforms; the two combined masks are mixes of single members.
 */
using System;

namespace App.Embedded
{
    [Flags()]
    public enum PlatformKind
    {
		/// <summary>
		/// 63 is 1|2|4|8|16|32, Android through MTK.
		/// </summary>
		MainPlatforms = 63,
		Unknown=0,
        Android = 1,
        iOS = 2,
        Symbian = 4,
        Windows = 8,
        BlackBerry = 16,
        MTK = 32,
        Backup = 64,
        iPod = 128,
		CommonPlatforms = Android | iOS | Symbian | Windows | iPod
    }
}
