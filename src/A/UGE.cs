/*
 * Compares two Guid values with ==, which checks all 128 bits. Guid.Empty equals only another
 * Guid.Empty.
 */
using System;
using System.Runtime.InteropServices;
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
	internal sealed class UGE {
		internal static Boolean I(Guid left, Guid right) {
			return left == right;
		}
	}
}
