using System;

namespace ZALRELIN.Device {
  /// <summary>
  ///   How to wait for process to complete
  /// </summary>
  public enum ExecuteWait {
    /// <summary>
    ///   Do not wait
    /// </summary>
    None,
    /// <summary>
    ///   Wait until termination
    /// </summary>
    UntilTerminated,
    /// <summary>
    ///   Wait until idle
    /// </summary>
    UntilIdle
  }

  /// <summary>
  ///   Asynchronous task
  /// </summary>
  public interface IAsyncTask : IAsyncTaskEvents, ISyncTaskEvents, IDisposable {
    /// <summary>
    ///   Start work
    /// </summary>
    /// <param name="obj">Any user defined object</param>
    /// <returns>true if it completed successfully</returns>
    bool Invoke(object obj);

    /// <summary>
    ///   Cancels async task
    /// </summary>
    void Cancel();

    /// <summary>
    ///   Checks and throws ann exceiption from async task
    /// </summary>
    void RaiseExceptionIfNecessary();

    /// <summary>
    ///   Waits to complted
    /// </summary>
    /// <param name="millisecondsTimeout">Miliseconds</param>
    /// <returns>AsyncTaskCompletedEventArgs</returns>
    IAsyncTaskCompletedEventArgs WaitResult(int millisecondsTimeout);
  }



  /// <summary>
  /// Implemented by tasks that report output line by line. HandledOutput tells callers whether any
  /// handler was ever attached.
  /// </summary>
  public interface IAsyncReadLineTask {
    bool HandledOutput { get; }
    event AsyncTaskReadLineEventHandler NewOutputLine;
  }

}
