/*
 * Uses the same thirteen numeric values as DeviceNodeStatus apart from -1 and 0, so casting
 * between the two enums keeps the number.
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
	internal enum IFE {
		I = 1,
		Z = 14,
		AB = 18,
		BB = 21,
		CB = 22,
		DB = 24,
		EB = 28,
		FB = 38,
		GB = 39,
		HB = 47,
		IB = 10,
		JB = 51,
		KB = 52
	}
}
