namespace App.Media
{
  using ZALRELIN.Device;

  /// <summary>
  /// Reports progress to a sync callback unless it has been cancelled.
  /// </summary>
  internal static class SyncStateHelper
  {
    /// <summary>
    /// Returns true when cancelled; otherwise reports the percentage if it changed.
    /// </summary>
    public static bool TryReportProgress(ISyncCallback callback, ref SyncResult result, ref int lastPercent, int percent)
    {
      // Only the cancellation check is under the lock; the progress report below runs outside it.
      lock (callback.SyncRoot2)
      {
        if (callback.IsCancelled)
        {
          // The caller's result is set to Cancelled and lastPercent is left unchanged.
          result = SyncResult.Cancelled;
          return true;
        }
      }
      // Repeated equal percentages are not re-reported, e.g. 40 after 40 does nothing.
      if (percent != lastPercent)
      {
        lastPercent = percent;
        callback.ReportProgress(lastPercent);
      }
      return false;
    }

    /// <summary>
    /// Returns true when cancelled; otherwise reports the percentage.
    /// </summary>
    public static bool TryReportProgress(ISyncCallback callback, int percent)
    {
      lock (callback.SyncRoot2)
      {
        if (callback.IsCancelled)
        {
          // Unlike the overload above, the cancelled state is written to the callback itself.
          callback.Result = SyncResult.Cancelled;
          return true;
        }
      }
      // Reported every time, even when unchanged.
      callback.ReportProgress(percent);
      return false;
    }
  }
}
