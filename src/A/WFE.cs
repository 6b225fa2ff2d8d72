/*
 * Read-only view of one device node together with its parent (MB) and its child collection (NC).
 * It also carries status GC, flags LC, drive lists and a family of BB matchers. EGE uses EB and KB
 * as identifiers, IB and JB as vendor and model text, and the BB overloads to test Guid or integer
 * codes. Lookups in NC return WFE too, so a found child offers the same members.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Security.AccessControl;
using Microsoft.Win32;
using ZALRELIN.Device;
using System.IO.Compression;
using System.Security.Principal;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices.ComTypes;
using ZALRELIN.Device.Interop;

namespace A {
	public interface WFE {
		String EB {
			get;
		}

		String IB {
			get;
		}

		String JB {
			get;
		}

		String KB {
			get;
		}

		String LB {
			get;
		}

		String PB {
			get;
		}

		String QB {
			get;
		}

		String SB {
			get;
		}

		String RB {
			get;
		}

		String TB {
			get;
		}

		String UB {
			get;
		}

		Guid VB {
			get;
		}

		Int32 WB {
			get;
		}

		Int32 XB {
			get;
		}

		String FB {
			get;
		}

		Int32 GB {
			get;
		}

		Int32 HB {
			get;
		}

		String[] YB {
			get;
		}

		Int32 ZB {
			get;
		}

		Int32 AC {
			get;
		}

		WFE MB {
			get;
		}

		String NB {
			get;
		}

		String OB {
			get;
		}

		Int32 CC {
			get;
		}

		DriveInfo[] EC {
			get;
		}

		DriveInfo[] FC {
			get;
		}

		DeviceNodeStatus GC {
			get;
		}

		Boolean HC {
			get;
		}

		ZFE LC {
			get;
		}

		XFE NC {
			get;
		}

		void I(Boolean I);

		MMK Z(YFE I);

		Boolean AB(CGE I);

		Boolean BB(Guid I, Int32 Z, Int32 AB, Int32 BB);

		Boolean BB(Int32 I, Int32 Z, Int32 AB);

		Boolean BB(Int32 I, Int32 Z);

		Boolean BB(Int32 I);

		Boolean BB(String I);

		Boolean BB(Guid I);

		Boolean CB();

		Boolean DB(String I);

		AGE IC {
			get;
		}

		BGE JC {
			get;
		}
	}
}
