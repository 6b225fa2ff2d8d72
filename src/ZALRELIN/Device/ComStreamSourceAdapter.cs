using System.IO;
using Syromex.COM;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Hands a stream source to COM under a file name: every OpenRead opens a new stream from the
    /// source (the read counterpart of ComStreamStorageAdapter).
    /// </summary>
    public class ComStreamSourceAdapter : ComStreamFileInfo, IComStreamSource
    {
        IStreamSource _Source;

        public ComStreamSourceAdapter(string fileName, IStreamSource source)
            : base(fileName)
        {
            _Source = source;
        }

        public System.Runtime.InteropServices.ComTypes.IStream OpenRead(int options)
        {
            return new ComStreamAdapter(_Source.OpenRead((FileOptions)options), true);
        }

        public override long Length
        {
            get { return _Source.Length; }
        }

        public override bool Exists
        {
            get { return _Source.Exists; }
        }

        public override bool IsVirtual
        {
            get { return true; }
        }
    }
}
