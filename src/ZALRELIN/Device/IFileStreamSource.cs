using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A file that can be read as a stream.
    /// </summary>
    public interface IFileStreamSource : IFileInfo, IStreamSource, IDisposable
    {
    }
}
