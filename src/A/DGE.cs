/*
 * Extends TFE with access to the underlying device node, the driver install state, a node status,
 * and lookup of the platform's interface Guid plus its three integer codes. EGE implements it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Security.AccessControl;
using Microsoft.Win32;
using System.IO.Compression;
using System.Security.Principal;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Serialization;

namespace A {
	public interface DGE : TFE {
		Boolean WU {
			get;
		}

		/// <summary>
		/// XmlIgnore keeps this member, and the others marked the same way, out of XmlSerializer
		/// output.
		/// </summary>
		[XmlIgnore]
		WFE XU {
			get;
		}

		[XmlIgnore]
		ZALRELIN.Device.DeviceDriverInstallState YU {
			get;
			set;
		}

		WFE ZU();

		[XmlIgnore]
		ZALRELIN.Device.DeviceNodeStatus AV {
			get;
		}

		Boolean BV();

		/// <summary>
		/// Returns false when the platform has no entry; the out values are then zero and
		/// Guid.Empty, as EGE's static CV shows.
		/// </summary>
		Boolean CV(out Guid I, out Int32 Z, out Int32 AB, out Int32 BB);

		void DV(String I);

		void DU();

		UInt64 EV {
			get;
			set;
		}
	}
}
