/*
 * Device node status codes. The values other than -1 and 0 follow the Windows Configuration
 * Manager problem codes, and -1 is what EGE.AV reports when no node matches.
 */
using System;
using ZALRELIN.Device;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

namespace ZALRELIN.Device {
	public enum DeviceNodeStatus {
		Unknown = -1,
		OK = 0,
		NotConfured = 1,
		NeedRestart = 14,
		/// <summary>
		/// NeedReboot shares the value 14 with NeedRestart, so the string printed for 14 may be
		/// either name.
		/// </summary>
		[Obsolete]
		NeedReboot = 14,
		Disabled = 22,
		WillBeRemoved = 21,
		HeldForEject = 47,
		FailedInstall = 28,
		ReInstall = 18,
		DriverFailedPriorUnload = 38,
		DriverFailedLoad = 39,
		DeviceNotThere = 24,
		FailedStart = 10,
		WaitingOnDependency = 51,
		UnsignedDriver = 52
	}
}
