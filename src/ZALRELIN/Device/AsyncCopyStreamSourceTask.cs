using System.IO;
using ZALRELIN.Device;

namespace System.IO
{
    /// <summary>
    /// Copies a stream into a storage, which is created when the copy starts and closed when it ends.
    /// </summary>
    public class AsyncCopyStreamToStorage : AsyncCopyStreamTask
    {
        private readonly IStreamStorage storage;

        public AsyncCopyStreamToStorage(Stream source, IStreamStorage storage, int bufferSize, SyncCompletedHandler completed, object userState)
            : base(source, null, bufferSize, completed, userState)
        {
            this.storage = storage;
        }

        protected override bool OnWork(object workUserState)
        {
            using (destination = storage.Create(FileOptions.None))
            {
                return base.OnWork(workUserState);
            }
        }
    }
}

namespace ZALRELIN.Device
{
    /// <summary>
    /// Copies a stream source into a storage; the source is opened when the copy starts.
    /// </summary>
    public class AsyncCopyStreamSourceTask : AsyncCopyStreamToStorage
    {
        private readonly IStreamSource streamSource;

        public AsyncCopyStreamSourceTask(IStreamSource source, IStreamStorage storage, int bufferSize, SyncCompletedHandler completed, object userState)
            : base(null, storage, bufferSize, completed, userState)
        {
            streamSource = source;
        }

        protected override bool OnWork(object workUserState)
        {
            using (source = streamSource.OpenRead(FileOptions.SequentialScan))
            {
                return base.OnWork(workUserState);
            }
        }
    }

    public static class IStreamSourceHelper
    {
        public static AsyncTask CopyToAsync(this IStreamSource source, IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            return CopyToAsync(source, storage, StreamHelper.DefaultBufferSize, completed, userState);
        }

        public static AsyncTask CopyToAsync(this IStreamSource source, IStreamStorage storage, int bufferSize, SyncCompletedHandler completed, object userState)
        {
            return new AsyncCopyStreamSourceTask(source, storage, bufferSize, completed, userState);
        }

        public static string GetFileName(IStreamSource source)
        {
            IFileInfoName named = source as IFileInfoName;
            return named != null ? named.Name : null;
        }
    }
}
