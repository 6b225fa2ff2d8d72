namespace ZALRELIN.Tasks.Download {
  /// <summary>
  /// This information about progress is passed to subscribers through the 
  /// event arguments object.
  /// </summary>
  public class DownloadFileTaskEventArgs : IDownloadFileTaskEventArgs {

    IDownloadFileTask task;

    /// <summary>
    /// Carries only the task. Subscribers read progress from the task itself.
    /// </summary>
    public DownloadFileTaskEventArgs(IDownloadFileTask task) {
      this.task = task;
    }

    public IDownloadFileTask Task {
      get { return task; }
    }
  }
}
