/*
 * Holds a shared byte array in a static field. GetPublicKeyToken returns it when an assembly name
 * has no token or a null token.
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
	internal sealed class HHE {
		internal static Byte[] I;
	}
}
