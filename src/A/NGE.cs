/*
 * Allocates a char array of the given length. A negative length throws OverflowException.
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
	internal sealed class NGE {
		internal static Char[] I(Int32 length) {
			return new Char[length];
		}
	}
}
