/*
 * Implementations of the InternalStream interfaces, over the file system and over existing COM
 * streams. Folder classes map a child name to a file object under their directory. File classes
 * open the file as a COM IStream through ComStreamAdapter: read-only on the source side, created
 * or overwritten on the saver side. SimpleStream and SimpleSaver instead hold a caller's IStream,
 * hand out IStreamAlone views that share one lock object, report size through IStream.Stat, and
 * release the stream on Dispose when asked to.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.IO;

namespace ShellExtLib
{
    public class SimpleFolderStream : InternalStreamBase, InternalFolderFrom
    {
        public SimpleFolderStream(string pcsName)
            : base(new DirectoryInfo(pcsName))
        {
        }

        public SimpleFolderStream(DirectoryInfo directory)
            : base(directory)
        {
        }

        public InternalStreamFrom GetFile(string name)
        {
            // Path.Combine joins the folder's full path and the name, so "a.txt" in C:\d becomes
            // C:\d\a.txt; an absolute name replaces the folder path entirely.
            return new SimpleFileStream(Path.Combine(fileinfo.FullName, name));
        }
    }

    public class SimpleFolderSaver : InternalStreamBase, InternalFolderTo
    {
        public SimpleFolderSaver(string pcsName)
            : base(new DirectoryInfo(pcsName))
        {
        }

        public SimpleFolderSaver(DirectoryInfo directory)
            : base(directory)
        {
        }

        public InternalStreamTo CreateFile(string name)
        {
            // Same path joining as GetFile, producing a saver for the combined path.
            return new SimpleFileSaver(Path.Combine(fileinfo.FullName, name));
        }
    }

    public class SimpleFileStream : InternalStreamBase, InternalStreamFile, InternalStreamFrom
    {
        public SimpleFileStream(string pcsName)
            : base(pcsName)
        {
        }

        public SimpleFileStream(FileInfo file)
            : base(file)
        {
        }

        public System.Runtime.InteropServices.ComTypes.IStream AsStream(int grfMode)
        {
            // grfMode is not consulted; the file is always opened with OpenRead, and each call
            // opens a new FileStream.
            return new Syromex.COM.ComStreamAdapter(((FileInfo)fileinfo).OpenRead(), true);
        }
    }

    public class SimpleFileSaver : InternalStreamBase, InternalStreamFile, InternalStreamTo
    {
        public SimpleFileSaver(string pcsName)
            : base(pcsName)
        {
        }

        public SimpleFileSaver(FileInfo file)
            : base(file)
        {
        }

        public System.Runtime.InteropServices.ComTypes.IStream AsStream(int grfMode)
        {
            // FileInfo.Create makes the file or truncates an existing one, so each AsStream call
            // starts the file empty.
            return new Syromex.COM.ComStreamAdapter(((FileInfo)fileinfo).Create(), true);
        }
    }


    public class SimpleStream : InternalStreamBase, InternalStreamFrom
    {
        System.Runtime.InteropServices.ComTypes.IStream _Stream = null;
        bool _ReleaseCOM = false;
        /// <summary>
        /// One lock object per instance, passed to every IStreamAlone this instance creates.
        /// </summary>
        object syn = new object();
        public SimpleStream(System.Runtime.InteropServices.ComTypes.IStream stream, string pcsName, bool isRelease)
            : base(pcsName)
        {
            _Stream = stream;
            _ReleaseCOM = isRelease;
        }

        protected override void Dispose(bool disposing)
        {
            // Copying the field to a local and clearing it before releasing means a second Dispose
            // finds null and does nothing.
            System.Runtime.InteropServices.ComTypes.IStream stream = _Stream;
            if (stream != null)
            {
                _Stream = null;
                if (_ReleaseCOM)
                {
                    // ComUtils.ReleaseComObject final-releases the stream when it is a COM
                    // wrapper, and traces rather than throws on Dispose errors.
                    ComUtils.ReleaseComObject(stream);
                }
            }

        }


        public System.Runtime.InteropServices.ComTypes.IStream AsStream(int grfMode)
        {
            // Every view shares this instance's stream and syn object; after Dispose the field is
            // null, so new views receive null.
            return new IStreamAlone(_Stream, syn);
        }


        public override long SizeL
        {
            get
            {
                System.Runtime.InteropServices.ComTypes.STATSTG stat;
                // Flag 1 is STATFLAG_NONAME, so Stat does not allocate the name; cbSize is the
                // stream size in bytes.
                _Stream.Stat(out stat, 1);
                return stat.cbSize;
            }
        }

        public override bool IsValid
        {
            get
            {
                // True until Dispose clears the stream.
                return _Stream != null && _Stream != null;
            }
        }


        public override bool CanRead
        {
            get
            {
                // Reports readable regardless of state, even after Dispose.
                return true;
            }
        }
    }

    /// <summary>
    /// Same holder as SimpleStream, offered as a write target through InternalStreamTo.
    /// </summary>
    public class SimpleSaver : InternalStreamBase, InternalStreamTo
    {
        System.Runtime.InteropServices.ComTypes.IStream _Stream = null;
        bool _ReleaseCOM = false;
        object syn = new object();
        public SimpleSaver(System.Runtime.InteropServices.ComTypes.IStream stream, string pcsName, bool isRelease)
            : base(pcsName)
        {
            _Stream = stream;
            _ReleaseCOM = isRelease;
        }

        protected override void Dispose(bool disposing)
        {
            System.Runtime.InteropServices.ComTypes.IStream stream = _Stream;
            if (stream != null)
            {
                _Stream = null;
                if (_ReleaseCOM)
                {
                    ComUtils.ReleaseComObject(stream);
                }
            }

        }

        public System.Runtime.InteropServices.ComTypes.IStream AsStream(int grfMode)
        {
            return new IStreamAlone(_Stream, syn);
        }


        public override long SizeL
        {
            get
            {
                System.Runtime.InteropServices.ComTypes.STATSTG stat;
                // Size comes from the same no-name Stat call as in SimpleStream.
                _Stream.Stat(out stat, 1);
                return stat.cbSize;
            }
        }

        public override bool IsValid
        {
            get
            {
                return _Stream != null && _Stream != null;
            }
        }


        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
    }
}
