/*
 * Joins two strings in order. Null arguments count as empty, so the result is never null.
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
	internal sealed class QGE {
		internal static String I(String first, String second) {
			return first + second;
		}
	}
}
