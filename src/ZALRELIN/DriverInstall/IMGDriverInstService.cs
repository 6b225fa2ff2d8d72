/*
 * Declares a dual COM interface for a service that starts a process on a caller's behalf,
 * optionally elevated, and ends processes by id.
 */
using System;

namespace ZALRELIN.DriverInstall
{
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("45DAF66A-C1D7-42B0-9671-CCE17CE57186")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IMGDriverInstService
    {
        bool Exec(int callerPid, string fileName, string arguments, string workingDirectory, int showCmd, bool elevation, out int procId, [MarshalAs(UnmanagedType.SysInt)]out IntPtr targetHandle);
        void Kill(int pid);
    }
}
