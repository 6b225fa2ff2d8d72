/*
 * Flags enum of seven powers of two plus zero. WFE.LC reports a combination of them.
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
	public enum ZFE {
		I = 0,
		Z = 2,
		AB = 256,
		BB = 1024,
		CB = 8192,
		DB = 16384,
		EB = 262144
	}
}
