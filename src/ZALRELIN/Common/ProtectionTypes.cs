/*
 * Page protection flags; each member is a distinct single bit, so they combine with OR.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common
{
	[Flags, Serializable, ComVisible(false)]
    public enum ProtectionTypes
    {
        PageReadOnly = 0x00000002,
        PageReadWrite = 0x00000004,
        PageWriteCopy = 0x00000008,
    }
}
