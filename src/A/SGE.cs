/*
 * Converts an object to TFE with as. It returns null for null or for any object that does not
 * implement TFE.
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
	internal sealed class SGE {
		internal static TFE I(Object value) {
			return value as TFE;
		}
	}
}
