/*
 * Holds one shared Version in a static field. EGE compares a device's NU against it to decide
 * whether a parsed version may replace NU.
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
	internal sealed class AHE {
		internal static Version I;
	}
}
