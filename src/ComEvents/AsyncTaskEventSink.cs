/*
 * Subscribes itself to a COM object's connection point for IAsyncTaskHandlers and re-raises each
 * incoming callback as a managed event. The constructor registers the sink, and COM then calls the
 * explicit interface methods, each of which hands off to a matching protected On method. Each On
 * method fires the event of the same name when it has subscribers. Dispose or the finalizer
 * unregisters the sink with the saved cookie and releases the connection point.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using ZALRELIN.Device;

namespace ComEvents {

  /// <summary>
  ///   Receives task notifications from a COM connection point and forwards them to managed subscribers
  /// </summary>
  internal class AsyncTaskEventSink : IAsyncTaskEvents, IAsyncTaskHandlers, IDisposable {

    /// <summary>
    /// Registration token returned by Advise; Unadvise needs the same value to detach this sink.
    /// </summary>
    int                       cookie;
    IConnectionPoint          connectionPoint;
    IConnectionPointContainer container;

    /// <summary>
    ///   Initializes a new instance of the <see cref="AsyncTaskEventSink"/> class and subscribes to the container
    /// </summary>
    /// <param name="container">Connection point container of the COM object</param>
    public AsyncTaskEventSink(IConnectionPointContainer container) {
      this.container = container;
      // The interface GUID selects which connection point of the container delivers these
      // callbacks.
      Guid guid = typeof(IAsyncTaskHandlers).GUID;
      this.container.FindConnectionPoint(ref guid, out connectionPoint);
      // From here on, COM may call the IAsyncTaskHandlers methods below.
      connectionPoint.Advise(this, out cookie);
    }

    ~AsyncTaskEventSink() {
      Dispose(false);
    }

    public void Dispose() {
      Dispose(true);
      // The connection point is already released, so the finalizer's Dispose(false) is not needed.
      GC.SuppressFinalize(this);
    }

    void Dispose(bool disposing) {
      lock (this) {
        try {
          // Nulling the field under the lock makes later Dispose calls skip unregistering. Any
          // exception from Unadvise or ReleaseComObject is discarded.
          if (connectionPoint != null) {
            connectionPoint.Unadvise(cookie);
            Marshal.ReleaseComObject(connectionPoint);
            connectionPoint = null;
          }
        } catch (Exception) {
        }
      }
    }

    void IAsyncTaskHandlers.AsyncProgressChanged(object sender, IProgressChangedEventArgs e) {
      OnAsyncProgressChanged(sender, e);
    }

    void IAsyncTaskHandlers.AsyncCompleted(object sender, IAsyncTaskCompletedEventArgs e) {
      OnAsyncCompleted(sender, e);
    }

    void IAsyncTaskHandlers.StateChanged(object sender, EventArgs e) {
      OnStateChanged(sender, e);
    }

    void IAsyncTaskHandlers.Canceling(object sender, EventArgs e) {
      OnCanceling(sender, e);
    }

    void IAsyncTaskHandlers.StepChanged(object sender, IAsyncTaskStepEventArgs e) {
      OnStepChanged(sender, e);
    }

    protected void OnAsyncProgressChanged(object sender, IProgressChangedEventArgs e) {
      // Copying the delegate to a local means an unsubscribe between the null check and the call
      // cannot leave a null delegate to invoke.
      IProgressChangedEventHandler handler = AsyncProgressChanged;
      if (handler != null)
        handler(sender, e);
    }

    protected void OnAsyncCompleted(object sender, IAsyncTaskCompletedEventArgs e) {
      IAsyncTaskCompletedEventHandler handler = AsyncCompleted;
      if (handler != null)
        handler(sender, e);
    }

    protected void OnStateChanged(object sender, EventArgs e) {
      EventHandler handler = StateChanged;
      if (handler != null)
        handler(sender, e);
    }

    protected void OnCanceling(object sender, EventArgs e) {
      EventHandler handler = Canceling;
      if (handler != null)
        handler(sender, e);
    }

    protected void OnStepChanged(object sender, IAsyncTaskStepEventArgs e) {
      IAsyncTaskStepEventHandler handler = StepChanged;
      if (handler != null)
        handler(sender, e);
    }

    public event IProgressChangedEventHandler AsyncProgressChanged;

    public event IAsyncTaskCompletedEventHandler AsyncCompleted;

    public event EventHandler Canceling;

    public event EventHandler StateChanged;

    public event IAsyncTaskStepEventHandler StepChanged;
  }
}
