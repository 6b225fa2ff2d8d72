using System;
using System.ComponentModel;

namespace ZALRELIN.Device {

  /// <summary>
  ///   Class for passing reading line from process 
  /// </summary>
  public class AsyncTaskReadLineEventArgs : AsyncCompletedEventArgs {

    AsyncTask      task;
    string         result;

    /// <summary>
    ///   Initializes a new instance of the AsyncTaskReadLineEventArgs class
    /// </summary>
    public AsyncTaskReadLineEventArgs(AsyncTask task, Exception error, bool cancelled, object userState, string result)
      : base(error, cancelled, userState) {

      // Raised from AsyncProcessTask with no error and not cancelled, so task is the process task.
      this.task = task;
      this.result = result;
    }

    /// <summary>
    ///   The Task that sent progress notification
    /// </summary>
    public AsyncTask Task {
      get { return task; }
    }

    /// <summary>
    ///   Result of process execution.
    /// </summary>
    /// <remarks>
    ///   Retrieving the Result property will raised an exception if occurs while executing AsyncTask:OnDoWork.
    /// </remarks>
    public string Result {
      // Throws the stored error or cancellation first. Line events carry neither, so they return
      // the line.
      get {
        RaiseExceptionIfNecessary();
        return result;
      }
    }
  }
}
