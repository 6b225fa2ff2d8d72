/*
 * Hard cast of an object to WFE. Null passes through, and any other type throws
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
	internal sealed class ZGE {
		internal static WFE I(Object value) {
			return (WFE)value;
		}
	}
}
