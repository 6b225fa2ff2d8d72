/*
 * Returns the length of a byte array. A null array throws NullReferenceException.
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
	internal sealed class GHE {
		internal static Int32 I(Byte[] buffer) {
			return buffer.Length;
		}
	}
}
