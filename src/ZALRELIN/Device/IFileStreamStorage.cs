using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A file that can be written as a stream.
    /// </summary>
    public interface IFileStreamStorage : IFileInfo, IStreamStorage
    {
    }
}
