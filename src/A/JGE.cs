/*
 * Casts an object to EventHandler. Null passes through as null, and any other type throws
 * InvalidCastException.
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
	internal sealed class JGE {
		internal static EventHandler I(Object value) {
			return (EventHandler)value;
		}
	}
}
