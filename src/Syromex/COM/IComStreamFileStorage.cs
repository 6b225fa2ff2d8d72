/*
 * Exposes a stream-backed virtual file that hands out named sub-storages over that same stream, in
 * one variant over a COM IStream and one over a .NET Stream. GetStorage joins this file's resolved
 * path with the given name. It then wraps the shared stream in a new wrapper that shares this
 * instance's lock. The IStream variant hands out storages that do not own their stream, and the
 * Stream variant hands out storages that do.
 */
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Syromex.COM
{
    public class IComStreamFileStorage : ComStreamFileInfo, IComFileStorage
    {
        private IStream _Stream;
        private bool _Owned;
        private readonly object locker = new object();

        public IComStreamFileStorage(IStream stream, string fileName, bool owned)
            : base(fileName)
        {
            this._Stream = stream;
            this._Owned = owned;
        }

        /// <summary>
        /// An owned stream is released through COMHelper.DisposeComObject; in either case the
        /// reference is cleared first.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            IStream stream = this._Stream;
            if (stream != null)
            {
                this._Stream = null;
                if (this._Owned)
                {
                    COMHelper.DisposeComObject(stream);
                }
            }
        }
        
        public IComStreamStorage GetStorage(string fileName)
        {
            // Uses the FileInfo's resolved FullName, not the raw fullName field; Path.Combine
            // returns fileName alone when it is rooted, otherwise /data/pkg with a.bin gives
            // /data/pkg/a.bin.
            return new IIStreamStorage(new IStreamAlone(this._Stream, this.locker), Path.Combine(this.info.FullName, fileName), false);
        }

        public override bool IsVirtual
        {
            get { return true; }
        }
    }
    public class ComStreamFileStorage : ComStreamFileInfo, IComFileStorage
    {
        private Stream _Stream;
        private bool _Owned;
        private readonly object locker = new object();

        public ComStreamFileStorage(Stream stream, string fileName, bool owned)
            : base(fileName)
        {
            this._Stream = stream;
            this._Owned = owned;
        }

        protected override void Dispose (bool disposing)
        {
            Stream stream = this._Stream;
            if (stream != null)
            {
                this._Stream = null;
                if (this._Owned)
                {
                    COMHelper.DisposeComObject(stream);
                }
            }
        }
        
        public IComStreamStorage GetStorage(string fileName)
        {
            return new ComStreamStorage(new StreamAlone(this._Stream, this.locker), Path.Combine(this.info.FullName, fileName), true);
        }

        public override bool IsVirtual
        {
            get { return true; }
        }
    }
}
