/*
 * Bit flags for access rights that combine with bitwise OR; ReadWrite is the union of Write and
 * Read.
 */
using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common
{
	[Flags, Serializable, ComVisible(false)]
    public enum AccessTypes
    {
        /* Differentiate Processes */
        Copy = 0x00000001,
        Write = 0x00000002,
        Read = 0x00000004,
        ReadWrite = AccessTypes.Write | AccessTypes.Read,
        /// <summary>
        /// Full is a literal value rather than an OR of the named members.
        /// </summary>
        Full = 983071,
    }
}
