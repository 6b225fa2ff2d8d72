using System.IO;

namespace ZALRELIN.Device.MtpPlatform
{
    /// <summary>
    /// A stream over a temporary file that deletes the file when the stream is closed, so that the
    /// reader of a file copied off the device owns the copy through the stream.
    /// </summary>
    public class AutoDelFileStream : FileStream
    {
        public AutoDelFileStream(string path, FileMode mode)
            : base(path, mode)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (File.Exists(Name))
            {
                File.Delete(Name);
            }
        }
    }
}
