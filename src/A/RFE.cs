/*
 * Exception type that stores an error code in HResult. The parameterless form uses string 804 from
 * IGE and code 7.
 */
using A;
using System;
using System.Security.Permissions;

namespace A {
	public class RFE : LFE {
		public RFE(String message, Int32 errorCode) : base(message) {
    		this.HResult = errorCode;
		}
		
		public RFE() : base(IGE.I(804), 7) {
		}
	}
}
