/*
 * Standalone holder of progress, result and error values, with one static instance exposed through
 * Shared. ReportProgress stores a percent. NotifyComplete sets the completed flag and raises
 * Finished, after which LastPercent reads 100. SyncRoot2 supplies a lazily created lock object,
 * which SyncStateHelper locks before checking IsCancelled.
 */
namespace App.Media
{
  using System;
  using ZALRELIN.Device;


  /// <summary>
  /// Shared synchronisation state holding progress, result and error information.
  /// </summary>
  internal class SyncCallback : ISyncCallback, IProgressReporter
  {

    #region fields

    /// <summary>
    /// Created during type initialization. The constructor is public, so other instances can also
    /// exist.
    /// </summary>
    static SyncCallback instance = new SyncCallback();

    string errorText;
    SyncResult syncResult;
    int errorCode;

    // for multitasking
    private Object syncRoot;
    private Boolean cancelled;

    /// <summary>
    /// Last value passed to ReportProgress, stored without a range check.
    /// </summary>
    private int lastPercent;

    private Boolean completed;

    #endregion

    #region construction
    public SyncCallback()
    {
    }
    #endregion

    #region methods

    public void ReportProgress(int percent)
    {
      lastPercent = percent;
    }

    /// <summary>
    /// Marks the state as complete and fires the Finished event.
    /// </summary>
    public void NotifyComplete()
    {
      // Set before Finished is raised, so handlers reading LastPercent see 100.
      completed = true;
      OnFinished(EventArgs.Empty);
    }



    protected virtual void OnFinished(EventArgs e)
    {
      if (Finished != null)
      {
        Finished(this, e);
      }
    }


    #endregion

    #region properties

    public Object SyncRoot2
    {
      get
      {
        if (syncRoot == null)
        {
          // Created on first access and returned unchanged afterwards.
          syncRoot = new Object();
        }
        return syncRoot;
      }
    }

    public String ErrorText
    {
      get { return errorText; }
      set { errorText = value; }
    }

    public SyncResult Result
    {
      get { return syncResult; }
      set { syncResult = value; }
    }
    public Int32 ErrorCode
    {
      get { return errorCode; }
      set { errorCode = value; }
    }

    public Int32 LastPercent
    {
      get
      {
        // Completion overrides the stored value, so a last report of 40 followed by NotifyComplete
        // reads 100.
        if (completed)
        {
          return 100;
        }
        return lastPercent;
      }
    }

    public Boolean IsCancelled
    {
      get
      {
        return cancelled;
      }
    }

    #endregion

    #region singleton

    public static SyncCallback Shared
    {
      get
      {
        return instance;
      }
    }

    #endregion

    #region events


    public event EventHandler Finished;

    #endregion
  }
}
