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
	/// <summary>
	/// Eight consecutive values from 0 to 7.
	/// </summary>
	public enum SFE {
		I = 0,
		Z = 1,
		AB = 2,
		BB = 3,
		CB = 4,
		DB = 5,
		EB = 6,
		FB = 7
	}
}
