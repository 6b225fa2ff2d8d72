using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Apple.CoreFoundation
{
    /// <summary>
    /// A CoreFoundation object reference (CFTypeRef).
    /// </summary>
    public class CFType
    {
        public CFType(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }

    /// <summary>
    /// The 16 bytes of a CFUUID, passed by value as COM-style interface ids are.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CFUUIDBytes
    {
        public byte byte0, byte1, byte2, byte3, byte4, byte5, byte6, byte7;
        public byte byte8, byte9, byte10, byte11, byte12, byte13, byte14, byte15;
    }

    /// <summary>
    /// A CoreFoundation UUID (CFUUIDRef).
    /// </summary>
    public class CFUUID : CFType
    {
        private CFUUID(IntPtr handle)
            : base(handle)
        {
        }

        /// <summary>
        /// The constant UUID with these bytes; CoreFoundation keeps one object per value and never
        /// frees it.
        /// </summary>
        public static CFUUID GetConstantUUID(byte byte0, byte byte1, byte byte2, byte byte3, byte byte4, byte byte5, byte byte6, byte byte7,
            byte byte8, byte byte9, byte byte10, byte byte11, byte byte12, byte byte13, byte byte14, byte byte15)
        {
            return new CFUUID(CFLibrary.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, byte0, byte1, byte2, byte3, byte4, byte5, byte6, byte7,
                byte8, byte9, byte10, byte11, byte12, byte13, byte14, byte15));
        }

        public CFUUIDBytes GetBytes()
        {
            return CFLibrary.CFUUIDGetUUIDBytes(Handle);
        }
    }

    /// <summary>
    /// The CoreFoundation framework's functions that the USB arrival code calls: UUIDs and run
    /// loops.
    /// </summary>
    public static class CFLibrary
    {
        private const string CoreFoundationLibraryPath = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

        private const string SystemLibraryPath = "/usr/lib/libSystem.dylib";

        private const int RTLD_NOW = 2;

        [DllImport(CoreFoundationLibraryPath)]
        internal static extern IntPtr CFUUIDGetConstantUUIDWithBytes(IntPtr allocator, byte byte0, byte byte1, byte byte2, byte byte3,
            byte byte4, byte byte5, byte byte6, byte byte7, byte byte8, byte byte9, byte byte10, byte byte11,
            byte byte12, byte byte13, byte byte14, byte byte15);

        [DllImport(CoreFoundationLibraryPath)]
        internal static extern CFUUIDBytes CFUUIDGetUUIDBytes(IntPtr uuid);

        [DllImport(CoreFoundationLibraryPath)]
        public static extern IntPtr CFRunLoopGetCurrent();

        /// <summary>
        /// Runs the current thread's run loop until CFRunLoopStop or until it has no sources left.
        /// </summary>
        [DllImport(CoreFoundationLibraryPath)]
        public static extern void CFRunLoopRun();

        [DllImport(CoreFoundationLibraryPath)]
        public static extern void CFRunLoopStop(IntPtr runLoop);

        [DllImport(CoreFoundationLibraryPath)]
        public static extern void CFRunLoopAddSource(IntPtr runLoop, IntPtr source, IntPtr mode);

        [DllImport(CoreFoundationLibraryPath)]
        public static extern void CFRunLoopRemoveSource(IntPtr runLoop, IntPtr source, IntPtr mode);

        [DllImport(SystemLibraryPath)]
        private static extern IntPtr dlopen(string path, int mode);

        [DllImport(SystemLibraryPath)]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        /// <summary>
        /// The run-loop mode constant kCFRunLoopDefaultMode (a CFStringRef exported as data).
        /// </summary>
        public static IntPtr kCFRunLoopDefaultMode
        {
            get
            {
                IntPtr library = dlopen(CoreFoundationLibraryPath, RTLD_NOW);
                return Marshal.ReadIntPtr(dlsym(library, "kCFRunLoopDefaultMode"));
            }
        }
    }
}
