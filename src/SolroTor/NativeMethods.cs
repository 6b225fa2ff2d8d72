/*
 * Declares the Win32 entry points this program calls through P/Invoke, together with the MSG and
 * VS_FIXEDFILEINFO layouts they exchange. From user32 come the thread message loop functions; from
 * kernel32 the thread, module and error-mode calls; from ole32 a COM stream over an HGLOBAL; and
 * from version.dll the file-version resource functions. Win32 requires the version functions in
 * order: GetFileVersionInfoSize sizes a buffer, GetFileVersionInfo fills that buffer, and
 * VerQueryValue returns pointers into it. Util.HIWORD and Util.LOWORD then split the 32-bit
 * version fields into 16-bit parts.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Microsoft.Win32;

namespace SolroTor
{
    /// <summary>
    /// The empty public constructor does nothing; every member used through this class is static or
    /// a nested type.
    /// </summary>
    internal sealed class NativeMethods
    {
        public NativeMethods()
        {

        }

        /// <summary>
        /// Passes a null handle to calls that take a HandleRef. For GetMessage or PeekMessage this
        /// reads messages for any window of the calling thread, and for GetModuleFileName it names
        /// the current process's executable.
        /// </summary>
        public static HandleRef NullHandleRef = new HandleRef(null, IntPtr.Zero);

        /// <summary>
        /// Field order and sizes must match the native MSG structure exactly, because user32 fills
        /// it in place through the ref parameters below; a struct uses sequential layout by
        /// default.
        /// </summary>
        [SerializableAttribute()] public struct MSG
        {
            public System.IntPtr hwnd;
            public int message;
            public System.IntPtr wParam;
            public System.IntPtr lParam;
            public int time;
            /// <summary>
            /// The native structure ends with a POINT, flattened here into two ints so the layout
            /// stays the same without a nested struct.
            /// </summary>
            public int pt_x;
            public int pt_y;
        }

        /// <summary>
        /// SetErrorMode takes these values ORed together and returns the previous mode. Main in the
        /// converter combines all three.
        /// </summary>
        public enum ErrorModes
        {
            SEM_FAILCRITICALERRORS = 0x00000001,
            SEM_NOGPFAULTERRORBOX = 0x00000002,
            SEM_NOOPENFILEERRORBOX = 0x00008000,
        }

        /// <summary>
        /// Values for PeekMessage's remove argument. PM_NOYIELD can be ORed with either of the
        /// other two.
        /// </summary>
        public const int PM_NOREMOVE = 0;
        public const int PM_REMOVE = 1;
        public const int PM_NOYIELD = 2;

        public const int WM_QUIT = 0x0012;

        /// <summary>
        /// With CharSet.Auto, GetMessage and DispatchMessage bind to the W entry points on Unicode
        /// systems. The explicit A and W imports let a caller use the same character set as the
        /// window, which IsWindowUnicode reports.
        /// </summary>
        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)] public static extern System.Boolean IsWindowUnicode(
            System.Runtime.InteropServices.HandleRef hWnd);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)] public static extern System.Boolean GetMessage(
            [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OutAttribute()] ref MSG msg,
            System.Runtime.InteropServices.HandleRef hWnd,
            System.Int32 filterMin,
            System.Int32 filterMax);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)] public static extern System.Boolean GetMessageA(
            [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OutAttribute()] ref MSG msg,
            System.Runtime.InteropServices.HandleRef hWnd,
            System.Int32 filterMin,
            System.Int32 filterMax);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true)] public static extern System.Boolean GetMessageW(
            [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OutAttribute()] ref MSG msg,
            System.Runtime.InteropServices.HandleRef hWnd,
            System.Int32 filterMin,
            System.Int32 filterMax);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)] public static extern System.Boolean PeekMessage(
            [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OutAttribute()] ref MSG msg,
            System.Runtime.InteropServices.HandleRef hwnd,
            System.Int32 msgMin,
            System.Int32 msgMax,
            System.Int32 remove);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)] 
        public static extern System.Boolean TranslateMessage(
            [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.OutAttribute()] ref MSG msg);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)] 
        public static extern void WaitMessage();

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)] 
        public static extern System.IntPtr DispatchMessage(
            [System.Runtime.InteropServices.In()] ref MSG msg);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi, ExactSpelling = true)] public static extern System.IntPtr DispatchMessageA(
            [System.Runtime.InteropServices.In()] ref MSG msg);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true)] public static extern System.IntPtr DispatchMessageW(
            [System.Runtime.InteropServices.In()] ref MSG msg);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)] public static extern void PostQuitMessage(
            int exitCode);

        [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)] public static extern System.Boolean PostThreadMessage(
            int threadId,
            int msg,
            int wParam,
            int lParam);

        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)] 
        public static extern int GetCurrentThreadId();

        /// <summary>
        /// The length argument should equal the StringBuilder's capacity. The call returns the
        /// number of characters copied, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)] public static extern int GetModuleFileName(
            System.Runtime.InteropServices.HandleRef hModule,
            System.Text.StringBuilder buffer,
            int length);

        /// <summary>
        /// Returns an HRESULT rather than throwing. Passing IntPtr.Zero for hGlobal makes the call
        /// allocate the memory itself, and deleteOnRelease true frees that memory when the stream
        /// is released.
        /// </summary>
        [DllImport("ole32.dll", ExactSpelling = true)]
        public static extern int CreateStreamOnHGlobal(
            System.IntPtr hGlobal,
            [System.Runtime.InteropServices.MarshalAs(UnmanagedType.Bool)] System.Boolean deleteOnRelease,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out System.Runtime.InteropServices.ComTypes.IStream stream);

        [DllImport("version.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)] public static extern int VerLanguageName(
            int langID,
            System.Text.StringBuilder lpBuffer,
            int nSize);

        /// <summary>
        /// lplpBuffer receives a pointer into pBlock's memory, not a copy, so pBlock must stay
        /// allocated for as long as that pointer is read.
        /// </summary>
        [DllImport("version.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)] public static extern System.Boolean VerQueryValue(
            System.Runtime.InteropServices.HandleRef pBlock,
            System.String lpSubBlock,
            [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Out()]
                ref System.IntPtr lplpBuffer,
            out int len);

        [DllImport("version.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)] public static extern System.Boolean GetFileVersionInfo(
            System.String fileName,
            int dwHandle,
            int len,
            System.Runtime.InteropServices.HandleRef data);

        /// <summary>
        /// SetLastError lets a caller read the failure reason with Marshal.GetLastWin32Error when
        /// the size returned is 0.
        /// </summary>
        [DllImport("version.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError=true)] public static extern int GetFileVersionInfoSize(
            System.String fileName,
            out int handle);

        [DllImport("kernel32.dll")] public static extern int SetErrorMode(ErrorModes mode);

        public static string GetLocalPath(string path) 
        {
            Uri uri = new Uri(path);
            return uri.LocalPath + uri.Fragment;
        }

        /// <summary>
        /// A class rather than a struct, so Marshal.PtrToStructure can fill it from the pointer
        /// VerQueryValue returns. The fields must stay in native order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal class VS_FIXEDFILEINFO // VS_FIXEDFILEINFO
        {
            public int dwSignature;
            public int dwStrucVersion;
            public int dwFileVersionMS;
            public int dwFileVersionLS;
            public int dwProductVersionMS;
            public int dwProductVersionLS;
            public int dwFileFlagsMask;
            public int dwFileFlags;
            public int dwFileOS;
            public int dwFileType;
            public int dwFileSubtype;
            public int dwFileDateMS;
            public int dwFileDateLS;
        }

        public static class Util
        {
            /// <summary>
            /// The shift and the mask always give a value from 0 to 65535, even for negative n. For
            /// example, 0x00010002 gives HIWORD 1 and LOWORD 2, and -1 gives HIWORD 65535.
            /// </summary>
            public static int HIWORD(int n)
            {
                return (n >> 16) & 0xFFFF;
            }

            public static int LOWORD(int n)
            {
                return n & 0xFFFF;
            }
        }
    }

}
