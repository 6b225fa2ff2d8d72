using ZALRELIN.Device;

namespace ZALRELIN.Tasks.Download
{
    /// <summary>
    /// What a download does when its file is already there.
    /// </summary>
    public enum DownloadFileExistBehavior
    {
        Skip,
        TimeSizeMatchSkip,
        UsedExistedFile,
        ReplaceFile,
        Rename,
    }

    public interface IDownloadFileTask : ISchedulableAsyncTask
    {
        string DestFileName { get; }
    }

    public interface IDownloadFileTaskEventArgs
    {
        IDownloadFileTask Task { get; }
    }

    public delegate void DownloadFileTaskEventHandler(object sender, IDownloadFileTaskEventArgs e);

    public interface IDownloadFileTaskCollection
    {
        IDownloadFileTask Add(string folder, string fileName, string sourceUrl, string pageUrl,
            DownloadFileExistBehavior existBehavior, object userState);

        void Remove(IDownloadFileTask item);

        void Clear();
    }

    /// <summary>
    /// The download service; nothing calls it through this interface yet.
    /// </summary>
    public interface IDownloadServices
    {
    }
}
