/*
 * Groups child device operations and runs them as one task. Refresh raises Progress, then
 * OnExecute subscribes to each child's StatusChanged and ProgressChanged and refreshes it, then
 * raises Completed. Completed can therefore fire before the children finish. Each child
 * StatusChanged increments opCount, and the task completes once the count equals the number of
 * children. Progress is recomputed as the average of the children's LastPercent, and the optional
 * addOpCompleted handler runs after the base completion handling.
 */
namespace App.Media
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using ZALRELIN.Device;
  using System.Diagnostics;


  /// <summary>
  /// Composite of several device operations; completes when all of them complete.
  /// </summary>
  internal class CompositeSyncTask : BaseAsyncTask, IDeviceOperation, IRefreshable, ISyncCallback, IProgressReporter
  {

    #region fields

    /// <summary>
    /// Children in the order added; its Count is the target that opCount must reach.
    /// </summary>
    private List<IDeviceOperation> copyOperations;
    /// <summary>
    /// Optional extra completion handler. It is null when the two-argument constructor is used.
    /// </summary>
    private SyncCompletedHandler addOpCompleted;

    /// <summary>
    /// Children whose StatusChanged has fired since the last OnExecute.
    /// </summary>
    private int opCount;

    #endregion

    #region Constructors

    public CompositeSyncTask(SyncCompletedHandler completed, object stateObject)
      : this(completed, null, stateObject)
    {
    }

    public CompositeSyncTask(SyncCompletedHandler completed, SyncCompletedHandler addOpCompleted, object stateObject)
      : base(completed, stateObject)
    {
      this.addOpCompleted = addOpCompleted;
      copyOperations = new List<IDeviceOperation>();
    }



    #endregion

    #region events

    #region OnRun

    /// <summary>
    /// Null operations are skipped, so they never count toward completion.
    /// </summary>
    public void AddChild(IDeviceOperation copyOp)
    {
      if (copyOp != null)
      {
        copyOperations.Add(copyOp);
      }
    }

    /// <summary>
    /// Refresh runs all child operations between the starting and started events.
    /// </summary>
    public void Refresh()
    {
      // An exception from the events or from starting children is traced, stored in ErrorText and
      // ends the task through NotifyComplete. Completed is not raised in that case.
      try
      {

        OnStarting(EventArgs.Empty);

        OnExecute();

        OnStarted(EventArgs.Empty);


      }
      catch (Exception ex)
      {
        Trace.WriteLine("### Exception during CompoundCopyOperation.OnRun():" + ex.Message);
        Trace.WriteLine(ex.StackTrace);
        ErrorText = ex.Message;
        NotifyComplete();
      }
    }

    protected virtual void OnExecute()
    {
      // Reset so that each Refresh counts completions from zero.
      opCount = 0;

      if (copyOperations.Count > 0)
      {
        foreach (IDeviceOperation copyOp in copyOperations)
        {
          // Subscribing before calling Refresh means a child that finishes synchronously inside
          // Refresh is still counted. The casts require each child to also implement
          // ISyncTaskEvents and IRefreshable.
          copyOp.StatusChanged += new EventHandler(OnCopyOpCompleted);
          ((ISyncTaskEvents)copyOp).ProgressChanged += new ProgressChangedEventHandler(OnCopyOpProgressChanged);
          ((IRefreshable)copyOp).Refresh();
        }
      }
      else
      {
        // With no children nothing would ever report, so the task completes at once.
        NotifyComplete();
      }
    }

    // callback from a child operation
    private void OnCopyOpCompleted(Object sender, EventArgs eventArgs)
    {
      IDeviceOperation copyOp = (IDeviceOperation)sender;
      // Each finishing child overwrites ErrorText and SyncResult, so the last child to report
      // decides them. For example, a failed first child followed by a successful second one leaves
      // the success result.
      ErrorText = ((ISyncCallback)copyOp).ErrorText;
      base.SyncResult = ((ISyncCallback)copyOp).Result;

      opCount++;
      // With 3 children, completion fires on the third report.
      if (opCount == copyOperations.Count)
      {
        NotifyComplete();
      }
    }

    /// <summary>
    /// Completion event.
    /// </summary>
    public void NotifyComplete()
    {
      base.FireCompleted();
    }


    protected override void OnCompleted(SyncCompletedEventArgs e)
    {
      base.OnCompleted(e);
      if (addOpCompleted != null)
      {
        // Receives the same event args after the base completion handling.
        addOpCompleted(this, e);
      }
    }

    // callback for child progress.
    private void OnCopyOpProgressChanged(Object sender, ProgressChangedEventArgs eventArgs)
    {
      // The child's own percent is ignored, and the recomputed average is reported instead.
      base.OnProgress(LastPercent);
    }

    #endregion

    #region BeginCopy

    protected virtual void OnStarting(EventArgs e)
    {
      if (Progress != null)
      {
        Progress(this, e);
      }
    }

    public event EventHandler Progress;

    #endregion

    #region EndCopy

    protected virtual void OnStarted(EventArgs e)
    {
      if (Completed != null)
      {
        Completed(this, e);
      }
    }

    public event EventHandler Completed;

    #endregion

    #region StatusChanged

    protected virtual void OnCompleting(EventArgs e)
    {
      if (StatusChanged != null)
      {
        StatusChanged(this, e);
      }
    }

    public event EventHandler StatusChanged;

    #endregion

    #endregion






    #region Properties

    public bool IsCancelled
    {
      get { return base.IsCancelled; }
    }

    public int LastPercent
    {
      get
      {
        // Once the base task is completed, this returns 100 regardless of the children.
        if (base.IsCompleted)
        {
          return 100;
        }
        int total = 0;
        foreach (IDeviceOperation copyOp in copyOperations)
        {
          total += ((IProgressReporter)copyOp).LastPercent;
        }
        if (copyOperations.Count > 0)
        {
          // Integer average, so children at 50, 75 and 0 give 125 / 3 = 41.
          return total / copyOperations.Count;
        }
        // No children means 0%.
        return 0;
      }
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

    void IProgressReporter.ReportProgress(int percent)
    {
      base.OnProgress(percent);
    }

    #endregion
  }
}
