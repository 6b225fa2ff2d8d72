/*
 * Numbered enum declared out of numeric order: CB is 3 while AB is 4. WFE.Z takes a value of it.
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
	public enum YFE {
		I = 1,
		Z = 2,
		AB = 4,
		BB = 5,
		CB = 3
	}
}
