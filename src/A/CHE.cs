/*
 * Returns the runtime type handle of AndroidVenderIds.
 */
using System;
using ZALRELIN.Device.Interop;

namespace A {
	internal sealed class CHE {
		internal static RuntimeTypeHandle I() {
			return (typeof(AndroidVenderIds)).TypeHandle;
		}
	}
}
