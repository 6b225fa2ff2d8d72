/*
 * Returns the runtime type handle of WindowsPhoneVenderIds.
 */
using System;
using ZALRELIN.Device.Interop;

namespace A {
	internal sealed class DHE {
		internal static RuntimeTypeHandle I() {
			return (typeof(WindowsPhoneVenderIds)).TypeHandle;
		}
	}
}
