/*
 * Declares the Win32 COM constants and ole32 entry points that ComObjectFactory uses to offer and
 * withdraw its class factory, plus three plain data layouts. The HRESULT constants are thrown
 * through Marshal.ThrowExceptionForHR so the interop layer hands them back to COM callers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Syromex.COM
{
    public class COMNative
    {
        #region Public Constant
        /// <summary>
        /// Parsed into Guids by CreateInstance to recognise IUnknown and IDispatch requests.
        /// </summary>
        public const string IID_IClassFactory = "00000001-0000-0000-C000-000000000046";
        public const string IID_IUnknown = "00000000-0000-0000-C000-000000000046";
        public const string IID_IDispatch = "00020400-0000-0000-C000-000000000046";
        /// <summary>
        /// The unchecked cast is needed because these HRESULTs exceed int.MaxValue as unsigned
        /// values; for example, 0x80004002 is 2147500034, so its bit pattern becomes a negative
        /// int, which is how failure HRESULTs look.
        /// </summary>
        public const int CLASS_E_NOAGGREGATION = unchecked((int)0x80040110);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_CANCELLED = unchecked((int)0x800704C7);
        /// <summary>
        /// Passed together with REGCLS_MULTIPLEUSE to CoRegisterClassObject; both values must match
        /// the Win32 CLSCTX and REGCLS enumerations.
        /// </summary>
        public const int CLSCTX_LOCAL_SERVER = 4;
        public const int REGCLS_MULTIPLEUSE = 1;
        #endregion

        #region Native Methods
        /// <summary>
        /// Offers a class factory in COM's class table; the cookie is what CoRevokeClassObject takes back.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true)]
        public static extern int CoRegisterClassObject(ref Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnk, int dwClsContext, int flags, out int lpdwRegister);

        /// <summary>
        /// Takes the cookie stored by RegisterClassObject; RevokeClassObject calls it only while
        /// that cookie is not -1.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true)]
        public static extern int CoRevokeClassObject(int dwRegister);
        #endregion

        #region Interface Definition

        /// <summary>
        /// C# structs default to sequential layout, so field order here is memory order and
        /// reordering fields changes any native view of the struct.
        /// </summary>
        internal struct ComTypeLayout
        {
            public int Flags;
            public int Id;
            public ShellExtLib.ClassIdentifier Owner;
            public int Kind;
            public int Count;
            public int Size;
            public int Offset;
            public IntPtr Handle;
            public IntPtr Pointer;
        }

        /// <summary>
        /// Holds the same fields in the same order as ComTypeLayout, minus the trailing Pointer.
        /// </summary>
        internal struct ComTypeLayoutCompact
        {
            public int Flags;
            public int Id;
            public ShellExtLib.ClassIdentifier Owner;
            public int Kind;
            public int Count;
            public int Size;
            public int Offset;
            public IntPtr Handle;
        }

        /// <summary>
        /// Sequential layout applies here as well, so Data and Extra keep their positions between
        /// Tag and Length.
        /// </summary>
        internal struct ComLibraryLayout
        {
            public int Tag;
            public IntPtr Data;
            public IntPtr Extra;
            public int Length;
        }
        #endregion
    }
}
