/*
 * Numbered enum with five members running from -1 (I) to 3 (CB). WFE exposes a value of it through
 * JC.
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
	public enum BGE {
		I = -1,
		Z = 0,
		AB = 1,
		BB = 2,
		CB = 3
	}
}
