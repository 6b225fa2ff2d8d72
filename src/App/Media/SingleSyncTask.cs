/*
 * Runs one device operation as an asynchronous task. Subclasses supply the work in OnExecute and
 * react to the result in OnResultReady. Refresh resets the task and, unless it is cancelled,
 * raises Progress, runs OnExecute and raises Completed. On completion, OnCompleted raises
 * StatusChanged, then calls OnResultReady, then the base handler. ErrorMessage, Outcome and the
 * explicit interface members all read and write the base task's state.
 */
namespace App.Media
{
  using System;
  using ZALRELIN.Device;
  using System.Diagnostics;

  /// <summary>
  /// Single device operation run as an asynchronous task.
  /// </summary>
  internal class SingleSyncTask : BaseAsyncTask, IDeviceOperation, IRefreshable, ISyncCallback, IProgressReporter
  {

    /// <summary>
    /// Opaque value kept for subclasses. The single-argument constructor leaves it null.
    /// </summary>
    protected object state;

    #region fields

    #endregion

    #region Constructors

    public SingleSyncTask(object state, object stateObject, SyncCompletedHandler completed)
            : base(completed, stateObject)
    {
      this.state = state;
    }

    /// <summary>
    /// No completion handler is passed to the base.
    /// </summary>
    public SingleSyncTask(object stateObject)
            : base(null, stateObject)
    {
    }

    #endregion

    #region events

    #region OnRun

    /// <summary>
    /// Refresh runs the operation between the starting and started events.
    /// </summary>
    public void Refresh()
    {
      Reset();
      if (!this.IsCancelled)
      {
        // Any exception from the events or OnExecute is traced and stored in ErrorMessage; one
        // thrown before Completed marks the task failed, completes it and raises Completed.
        bool executed = false;
        try
        {

          OnStarting(EventArgs.Empty);

          OnExecute();

          // Set after OnExecute, so an exception from a Completed handler neither marks the task
          // failed nor raises Completed a second time.
          executed = true;
          OnStarted(EventArgs.Empty);


        }
        catch (Exception ex)
        {
          Trace.WriteLine("### Exception during iPodCopyOperation.OnRun():" + ex.Message);
          Trace.Write(ex.StackTrace);
          ErrorMessage = ex.Message;
          if (!executed)
          {
            Outcome = SyncResult.Failure;
            NotifyComplete();
            // Listeners still hear of the failed run. An exception thrown by these handlers
            // escapes Refresh.
            OnStarted(EventArgs.Empty);
          }
        }
      }
    }

    // fire the Progress event
    protected virtual void OnStarting(EventArgs e)
    {
      if (Progress != null)
      {
        Progress(this, e);
      }
    }

    // fire the Completed event
    protected virtual void OnStarted(EventArgs e)
    {
      if (Completed != null)
      {
        Completed(this, e);
      }
    }

    /// <summary>
    /// Performs the work of the operation.
    /// </summary>
    protected virtual void OnExecute()
    {
    }
    #endregion

    #region Completed

    public void NotifyComplete()
    {
      base.FireCompleted();
    }

    /// <summary>
    /// Empty hook for subclasses. It runs after StatusChanged and before the base completion
    /// handling.
    /// </summary>
    protected virtual void OnResultReady(SyncCompletedEventArgs e)
    {
    }

    protected override void OnCompleted(SyncCompletedEventArgs e)
    {
      // StatusChanged comes first because a parent CompositeSyncTask listens to it to count
      // finished children and read their result.
      OnCompleting(e);
      OnResultReady(e);
      base.OnCompleted(e);
    }

    // fire the StatusChanged event
    protected virtual void OnCompleting(EventArgs e)
    {
      if (StatusChanged != null)
      {
        StatusChanged(this, e);
      }
    }
    #endregion

    #region StatusChanged

    public event EventHandler StatusChanged;

    #endregion

    #region BeginUpdate

    public event EventHandler Progress;

    #endregion

    #region EndUpdate

    public event EventHandler Completed;

    #endregion

    #endregion





    #region Properties

    public string ErrorMessage
    {
      get { return base.ErrorText; }
      set { base.ErrorText = value; }
    }

    /// <summary>
    /// Same storage as ISyncCallback.Result.
    /// </summary>
    public SyncResult Outcome
    {
      get { return base.SyncResult; }
      set { base.SyncResult = value; }
    }

    public bool IsCancelled
    {
      get { return base.IsCancelled; }
    }

    public int LastPercent
    {
      get { return base.LastPercent; }
    }

    object ISyncCallback.SyncRoot2
    {
      get { return base.SyncRoot; }
    }

    int ISyncCallback.ErrorCode
    {
      get { return base.ErrorCode; }
      set { base.ErrorCode = value; }
    }

    SyncResult ISyncCallback.Result
    {
      get { return base.SyncResult; }
      set { base.SyncResult = value; }
    }

    /// <summary>
    /// Reported through base.OnProgress, like the composite.
    /// </summary>
    void IProgressReporter.ReportProgress(int percent)
    {
      base.OnProgress(percent);
    }

    #endregion
  }
}
