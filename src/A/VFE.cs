/*
 * Device mode values. EGE.EU skips copying node vendor and model strings while a record is in
 * Bootloader mode.
 */
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.IO.Compression;
using System.Security.Principal;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices.ComTypes;

namespace A {
	public enum VFE {
		Unknown = -1,
		Normal = 0,
		Recovery = 1,
		DFU = 2,
		Bootloader = 3
	}
}
