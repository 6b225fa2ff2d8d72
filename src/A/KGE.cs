/*
 * Returns the length of a string array. A null array throws NullReferenceException.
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
	internal sealed class KGE {
		internal static Int32 I(String[] items) {
			return items.Length;
		}
	}
}
