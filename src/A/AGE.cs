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
	/// Values run from -1 to 10. WFE.IC reports one of them.
	/// </summary>
	public enum AGE {
		I = -1,
		Z = 0,
		AB = 1,
		BB = 2,
		CB = 3,
		DB = 4,
		EB = 5,
		FB = 6,
		GB = 7,
		HB = 8,
		IB = 9,
		JB = 10
	}
}
