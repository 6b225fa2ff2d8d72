using System;
using System.Runtime.InteropServices;

namespace Syromex.COM
{
    /// <summary>
    /// A stream that reads into and writes from native memory.
    /// </summary>
    [ComVisible(false)]
    public interface IMemoryAccessStream
    {
        int Read(IntPtr buffer, int count);
        int Write(IntPtr buffer, int count);
    }
}
