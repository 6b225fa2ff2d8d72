/*
 * Converts an object to DGE with as. It returns null for null or for non-DGE objects, which
 * EGE.Equals relies on.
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
	internal sealed class YGE {
		internal static DGE I(Object value) {
			return value as DGE;
		}
	}
}
