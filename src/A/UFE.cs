/*
 * Flags enum of device platforms. EGE.CV matches only the single flags Android, iOS, iPod, Symbian
 * and Windows.
 */
using System;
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
	[Flags]
	public enum UFE {
		I = 0x3F,
		Unknown = 0,
		Android = 1,
		iOS = 2,
		Symbian = 4,
		Windows = 8,
		BlackBerry = 16,
		MTK = 32,
		Backup = 64,
		iPod = 128,
		Z = 0x8F
	}
}
