/*
 * Compares two Version values with Version's == operator. That operator compares by value and
 * treats two nulls as equal, so a null and a non-null value are unequal.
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
	internal sealed class BHE {
		internal static Boolean I(Version left, Version right) {
			return left == right;
		}
	}
}
