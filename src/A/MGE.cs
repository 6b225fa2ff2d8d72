/*
 * Tests two strings for inequality with ==, an ordinal comparison by value in which two nulls
 * count as equal.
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
	internal sealed class MGE {
		internal static Boolean I(String left, String right) {
			return left != right;
		}
	}
}
