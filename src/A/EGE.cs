/*
 * Wraps a GFE device node as a device record built on FFE and fills the record's text fields from
 * that node. EU refreshes the base state, then copies the node's IB and JB strings into LU and MU
 * unless they match filtered values. It then asks vendor lookup tables for vendor, model, product
 * and version until one of those sets detailsResolved. DR selects an interface Guid and three
 * integer codes through the static CV. ZU and GZ use these to find the matching node, first the
 * wrapped node itself and then its children (NC). Every write to base fields sits between
 * base.GZ() and HZ(), with HZ in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Security.AccessControl;
using Microsoft.Win32;
using ZALRELIN.Device;
using System.IO.Compression;
using System.Security.Principal;
using System.Runtime.ConstrainedExecution;
using ZALRELIN.Device.Interop;
using System.Runtime.InteropServices.ComTypes;

namespace A {
	public partial class EGE : FFE, DGE, TFE {
		/// <summary>
		/// The node this record wraps. Equals, GetHashCode, DV and both XU getters all work through
		/// it.
		/// </summary>
		private GFE deviceNode;
		private ZALRELIN.Device.DeviceDriverInstallState driverInstallState;
		/// <summary>
		/// Set once ApplyVendorDetails applies a product or model name. After that, EU stops
		/// repeating the vendor lookup.
		/// </summary>
		private Boolean detailsResolved;
		private UInt64 storedValue;

		/// <summary>
		/// The base receives String.Empty in the slot that the other constructor fills with
		/// node.KB. GU is then patched from the freshly built node when its KB is non-empty.
		/// </summary>
		public EGE(String instanceId, String caption, String vendor, String product, String serial, UFE platform, String revision, String location, Boolean enabled) : base(instanceId, String.Empty, caption, vendor, product, serial, platform, revision, location, enabled) {
			deviceNode = new GFE(instanceId);
			if (!String.IsNullOrEmpty(deviceNode.KB)) {
				GU = deviceNode.KB;
			}
			DU();
		}

		/// <summary>
		/// Reuses an existing node and passes its EB and KB straight to the base, so GU needs no
		/// patching here.
		/// </summary>
		public EGE(GFE node, String caption, String vendor, String product, String serial, UFE platform, String revision, String location, Boolean enabled) : base(node.EB, node.KB, caption, vendor, product, serial, platform, revision, location, enabled) {
			deviceNode = node;
			DU();
		}

		/// <summary>
		/// Runs the base refresh first and then layers node data on top. It does nothing more when
		/// no node is attached.
		/// </summary>
		protected override void EU() {
			base.EU();
			GFE node = deviceNode;
			if (node == null) {
				return;
			}
			base.GZ();
			try {
				// In Bootloader mode, the node's IB and JB strings are not copied at all. The
				// vendor lookup below still runs.
				if (TU != VFE.Bootloader) {
					// IB becomes LU only when UU is false and IB matches neither of the two
					// filtered strings, compared case-insensitively.
					if (!String.IsNullOrEmpty(node.IB) && !UU
						&& !String.Equals(node.IB, IGE.I(843), StringComparison.InvariantCultureIgnoreCase)
						&& !String.Equals(node.IB, IGE.I(202), StringComparison.InvariantCultureIgnoreCase)) {
						LU = node.IB;
					}
					// JB becomes MU only when VU is false. JB must also not start with either
					// filtered prefix, not end with the second one, and not equal the third
					// string.
					if (!String.IsNullOrEmpty(node.JB) && !VU
						&& !node.JB.StartsWith(IGE.I(858), StringComparison.OrdinalIgnoreCase)
						&& !node.JB.StartsWith(IGE.I(843), StringComparison.OrdinalIgnoreCase)
						&& !node.JB.EndsWith(IGE.I(843), StringComparison.OrdinalIgnoreCase)
						&& !String.Equals(node.JB, IGE.I(202), StringComparison.OrdinalIgnoreCase)) {
						MU = node.JB;
					}
				}
				// Skipped once a previous lookup resolved product or model, so later refreshes
				// keep those values.
				if (!detailsResolved) {
					RefreshVendorDetails((WFE)node);
				}
			} finally {
				HZ();
			}
		}

		/// <summary>
		/// Acts only while QTK.BB is true; otherwise it leaves the record untouched.
		/// </summary>
		private void RefreshVendorDetails(WFE node) {
			if (QTK.BB) {
				ApplyVendorDetails((Object)node);
			}
		}

		/// <summary>
		/// ZGE.I is a hard cast, so a source that is not a WFE throws InvalidCastException.
		/// </summary>
		private void ApplyVendorDetails(Object source) {
			WFE node = ZGE.I(source);
			String vendorName = String.Empty;
			String modelName = String.Empty;
			String productName = String.Empty;
			String versionText = String.Empty;
			// The lookup is keyed by the parent node's EB and this node's KB. A node without a
			// parent leaves all four strings empty, so only the lock bracket runs.
			WFE parent = node.MB;
			if (parent != null) {
				// QTK.BB chooses between the IRH table (KRH entries) and the IQH table (JQH
				// entries). The two entry types store the same four strings under different
				// members.
				if (QTK.BB) {
					KRH entry = IRH.I(parent.EB, node.KB);
					if ((Object)entry != null) {
						vendorName = entry.I.I;
						modelName = entry.I.AB;
						productName = entry.I.Z;
						versionText = entry.I.CB;
					}
				} else {
					JQH entry = IQH.I(parent.EB, node.KB);
					if ((Object)entry != null) {
						vendorName = entry.DB;
						modelName = entry.BB;
						productName = entry.EB;
						versionText = entry.CB;
					}
				}
			}
			base.GZ();
			try {
				if (!String.IsNullOrEmpty(vendorName) && !UU) {
					LU = vendorName;
				}
				// The product name is applied only when it differs from the model name, ignoring
				// case. A product equal to the model therefore neither sets IU nor marks details
				// resolved.
				if (!String.IsNullOrEmpty(productName) && !String.Equals(productName, modelName, StringComparison.CurrentCultureIgnoreCase)) {
					IU = productName;
					detailsResolved = true;
				}
				if (!String.IsNullOrEmpty(modelName)) {
					MU = modelName;
					detailsResolved = true;
				}
				if (!SUK.I(versionText) && Char.IsDigit(versionText, 0)) {
					// NU is replaced only while it still equals AHE.I or has major version 0. For
					// example, versionText "4.2" then gives Version 4.2. An existing 3.1 is kept.
					if (BHE.I(NU, AHE.I) || NU.Major == 0) {
						try {
							NU = new Version(versionText);
						} catch (Exception error) {
							OUK.I(IGE.I(875), error);
						}
					}
				}
			} finally {
				HZ();
			}
		}

		/// <summary>
		/// Two records are equal when their nodes are equal: this node is compared with the other
		/// record's XU. Objects that are not DGE fall back to base equality.
		/// </summary>
		public override Boolean Equals(Object obj) {
			DGE other = YGE.I(obj);
			if (other != null) {
				return deviceNode.Equals((Object)other.XU);
			}
			return base.Equals(obj);
		}

		/// <summary>
		/// Hashes the node so that the hash agrees with Equals.
		/// </summary>
		public override Int32 GetHashCode() {
			if (deviceNode != null) {
				return deviceNode.GetHashCode();
			}
			return base.GetHashCode();
		}

		/// <summary>
		/// Renames the node through OC first and then mirrors the new id in WC.
		/// </summary>
		public void DV(String instanceId) {
			deviceNode.OC(instanceId);
			WC = instanceId;
		}

		/// <summary>
		/// Same lookup as CV, for callers that need only the Guid.
		/// </summary>
		public Boolean GZ(out Guid interfaceGuid) {
			Int32 deviceClass, subClass, protocol;
			return this.CV(out interfaceGuid, out deviceClass, out subClass, out protocol);
		}

		public virtual Boolean CV(out Guid interfaceGuid, out Int32 deviceClass, out Int32 subClass, out Int32 protocol) {
			return CV(DR, out interfaceGuid, out deviceClass, out subClass, out protocol);
		}

		/// <summary>
		/// Fixed table per platform. For example, Android yields YBE.HB with 255, 66 and 1, while
		/// Symbian and Windows yield Guid.Empty. UFE is a flags enum, so a combined value such as
		/// Android|iOS (3) matches no case.
		/// </summary>
		public static Boolean CV(UFE platform, out Guid interfaceGuid, out Int32 deviceClass, out Int32 subClass, out Int32 protocol) {
			switch (platform) {
				case UFE.Android:
					interfaceGuid = YBE.HB;
					deviceClass = 255;
					subClass = 66;
					protocol = 1;
					return true;
				case UFE.iOS:
					interfaceGuid = YBE.PB;
					deviceClass = 6;
					subClass = 1;
					protocol = 1;
					return true;
				case UFE.iPod:
					interfaceGuid = YBE.OB;
					deviceClass = 8;
					subClass = 6;
					protocol = 80;
					return true;
				case UFE.Symbian:
					deviceClass = 2;
					subClass = 11;
					protocol = 1;
					interfaceGuid = Guid.Empty;
					return true;
				case UFE.Windows:
					deviceClass = 255;
					subClass = 255;
					protocol = 255;
					interfaceGuid = Guid.Empty;
					return true;
			}
			// Reached for Unknown and every other unlisted or combined platform value. It reports
			// false with zeroed outputs.
			deviceClass = 0;
			subClass = 0;
			protocol = 0;
			interfaceGuid = Guid.Empty;
			return false;
		}

		/// <summary>
		/// Virtual hook so derived types can change how a node is matched. By default it defers to
		/// the node's four-argument BB.
		/// </summary>
		public virtual Boolean FV(WFE node, Guid interfaceGuid, Int32 deviceClass, Int32 subClass, Int32 protocol) {
			return node.BB(interfaceGuid, deviceClass, subClass, protocol);
		}

		/// <summary>
		/// Finds the node that carries the platform's interface. The search order is the wrapped
		/// node, then its children by codes, then children by Guid alone through GZ(). It returns
		/// null when every step fails.
		/// </summary>
		public WFE ZU() {
			WFE match = XGE.I;
			Guid interfaceGuid;
			Int32 deviceClass, subClass, protocol;
			if (this.CV(out interfaceGuid, out deviceClass, out subClass, out protocol)) {
				// Only iOS with a non-empty Guid matches on the Guid as well as the three codes;
				// every other platform matches on the codes alone.
				if (DR == UFE.iOS && interfaceGuid.CompareTo(Guid.Empty) != 0) {
					if (FV(deviceNode, interfaceGuid, deviceClass, subClass, protocol)) {
						return deviceNode;
					}
					// NC.AB() is called on the child collection right before each child search.
					deviceNode.NC.AB();
					match = deviceNode.NC.I(interfaceGuid, deviceClass, subClass, protocol, true);
				} else {
					if (deviceNode.BB(deviceClass, subClass, protocol)) {
						return deviceNode;
					}
					deviceNode.NC.AB();
					match = deviceNode.NC.I(deviceClass, subClass, protocol, true);
				}
			}
			// Covers both a failed child search and the XGE.I starting value when CV reports no
			// entry.
			if (match == null) {
				match = GZ();
			}
			return match;
		}

		public Boolean BV() {
			return BV(DR);
		}

		/// <summary>
		/// Searches the children by Guid only. Android gets a second try with YBE.IB when the first
		/// Guid finds nothing.
		/// </summary>
		public WFE GZ() {
			Guid interfaceGuid;
			WFE match = XGE.I;
			if (GZ(out interfaceGuid)) {
				match = deviceNode.NC.I(interfaceGuid, true);
				if (match == null && DR == UFE.Android) {
					match = deviceNode.NC.I(YBE.IB, true);
				}
			}
			return match;
		}

		/// <summary>
		/// Status of the matched node when there is one. If no node matches, a platform with a CV
		/// entry reports Unknown. Only platforms without an entry fall back to the wrapped node's
		/// own GC.
		/// </summary>
		public ZALRELIN.Device.DeviceNodeStatus AV {
			get {
				WFE match = ZU();
				if (match != null) {
					return match.GC;
				}
				Guid interfaceGuid;
				Int32 deviceClass, subClass, protocol;
				if (this.CV(out interfaceGuid, out deviceClass, out subClass, out protocol)) {
					return ZALRELIN.Device.DeviceNodeStatus.Unknown;
				}
				return deviceNode.GC;
			}
		}

		public Boolean WU {
			get {
				return detailsResolved;
			}
		}

		/// <summary>
		/// The explicit interface form and the public GFE form return the same node object.
		/// </summary>
		WFE DGE.XU {
			get {
				return deviceNode;
			}
		}

		public GFE XU {
			get {
				return deviceNode;
			}
		}

		public UInt64 EV {
			get {
				return storedValue;
			}
			set {
				storedValue = value;
			}
		}

		public ZALRELIN.Device.DeviceDriverInstallState YU {
			get {
				return driverInstallState;
			}
			set {
				driverInstallState = value;
			}
		}
	}

	/// <summary>
	/// Common contract for a device record. EGE writes LU, MU and IU through it and reads UU, VU,
	/// TU, DR and NU to decide those writes.
	/// </summary>
	public interface TFE {
		String WC {
			get;
		}

		String GU {
			get;
		}

		String HU {
			get;
		}

		String IU {
			get;
			set;
		}

		String IC {
			get;
		}

		String JU {
			get;
		}

		String KU {
			get;
			set;
		}

		String LU {
			get;
			set;
		}

		String MU {
			get;
			set;
		}

		String VG {
			get;
			set;
		}

		UFE DR {
			get;
		}

		Version NU {
			get;
		}

		String PU {
			get;
			set;
		}

		String QU {
			get;
			set;
		}

		String SU {
			get;
		}

		String[] RU {
			get;
		}

		Boolean IsUnknown {
			get;
		}

		Boolean UU {
			get;
		}

		Boolean VU {
			get;
		}

		VFE TU {
			get;
			set;
		}

		event EventHandler GR;

		MMK FU(BKK I, Object Z);
	}
}
