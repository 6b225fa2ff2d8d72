/*
 * Lifecycle states of a device driver installation. EGE stores one per record in YU, without any
 * transition logic.
 */
using ZALRELIN.Device;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;

namespace ZALRELIN.Device {
	public enum DeviceDriverInstallState {
		None = 0,
		Installed = 1,
		Installing = 2,
		NeedsReinstall = 3,
		FailedInstall = 4,
		FinishInstall = 5
	}
}
