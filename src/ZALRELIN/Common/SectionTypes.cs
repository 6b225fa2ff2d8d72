/*
 * Section attribute flags; each member occupies its own high bit, so members combine with bitwise
 * OR.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common
{
	[Flags, Serializable, ComVisible(false)]
    public enum SectionTypes
    {
        SecCommit = 0x08000000,
        SecImage = 0x1000000,
        SecNoCache = 0x10000000,
        SecReserve = 0x04000000,
    }
}
