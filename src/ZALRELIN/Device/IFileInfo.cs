/*
 * File node contract combining metadata, length and MIME type with a Source for reading streams
 * and a Storage for creating them.
 */
namespace ZALRELIN.Device
{
    public interface IFileInfo : IFileSystemInfo, IFileInfoLength, IFileInfoExists, IFileInfoName, IFileInfoDelete
    {
        string MimeType { get; }

        IStreamSource Source { get; }

        IStreamStorage Storage { get; }
    }
}
