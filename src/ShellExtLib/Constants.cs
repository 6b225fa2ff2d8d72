/*
 * Well-known COM interface identifiers stored as strings ready for new Guid, HRESULT codes
 * returned through Marshal.ThrowExceptionForHR, and structures for native class registration data.
 */
#pragma warning disable 1591

using System;

namespace ShellExtLib
{
	/// <summary>
	/// Well-known COM identifiers and result codes.
	/// </summary>
	public class Constants
	{
		/// <summary>
		/// IClassFactory IID {00000001-0000-0000-C000-000000000046}
		/// </summary>
		public const string IID_IClassFactory = "00000001-0000-0000-C000-000000000046";

		/// <summary>
		/// IUnknown IID {00000000-0000-0000-C000-000000000046}
		/// </summary>
		public const string IID_IUnknown = "00000000-0000-0000-C000-000000000046";

		/// <summary>
		/// IDispatch IID {00020400-0000-0000-C000-000000000046}
		/// </summary>
		public const string IID_IDispatch = "00020400-0000-0000-C000-000000000046";

		/// <summary>
		/// unchecked is required because these HRESULTs have the high bit set and exceed
		/// int.MaxValue; the cast keeps the bit pattern as a negative int.
		/// </summary>
		public const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);
		public const int E_NOINTERFACE = unchecked((int)0x80004002);
		public const int ERROR_CANCELLED = unchecked((int)0x800704C7);

		public Constants()
		{
		}

		/// <summary>
		/// C# structs default to sequential layout, so field order is the marshalled order;
		/// reordering fields would change what native code sees.
		/// </summary>
		internal struct COSERVERINFO
		{
			public int dwReserved1;
			public IntPtr pwszName;
			public IntPtr pAuthInfo;
			public int dwReserved2;
		}

		internal struct ClassRegistrationInfo
		{
			public int cbSize;
			public int dwFlags;
			public ClassIdentifier clsid;
			public int dwParam1;
			public int dwParam2;
			public int dwParam3;
			public int dwParam4;
			public IntPtr pData;
		}

		/// <summary>
		/// Same fields as ClassRegistrationInfo, plus a trailing pExtra pointer.
		/// </summary>
		internal struct ClassRegistrationInfoEx
		{
			public int cbSize;
			public int dwFlags;
			public ClassIdentifier clsid;
			public int dwParam1;
			public int dwParam2;
			public int dwParam3;
			public int dwParam4;
			public IntPtr pData;
			public IntPtr pExtra;
		}
	}
}

#pragma warning restore 1591
