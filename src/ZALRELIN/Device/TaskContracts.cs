using System;
using System.ComponentModel;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Raised when a sync task completes.
    /// </summary>
    public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);

    /// <summary>
    /// Raised when one item of a sync completes.
    /// </summary>
    public delegate void SyncItemCompletedHandler(object sender, SyncItemCompletedEventArgs e);

    public delegate void IProgressChangedEventHandler(object sender, IProgressChangedEventArgs e);

    public delegate void IAsyncTaskCompletedEventHandler(object sender, IAsyncTaskCompletedEventArgs e);

    public delegate void IAsyncTaskStepEventHandler(object sender, IAsyncTaskStepEventArgs e);

    public interface ICancelEventArgs
    {
        bool Cancel { get; set; }
    }

    public interface IProgressChangedEventArgs
    {
        int ProgressPercentage { get; }

        object UserState { get; }
    }

    public interface IAsyncTaskCompletedEventArgs
    {
        IAsyncTask Task { get; }

        object Result { get; }

        TaskCompletedStatus Status { get; }

        int ErrorCode { get; }

        string ErrorText { get; }

        Exception Error { get; }

        bool Cancelled { get; }

        object UserState { get; }
    }

    /// <summary>
    /// A named step of a running task. A handler may answer through UserValue, or stop the task
    /// with Cancel.
    /// </summary>
    public interface IAsyncTaskStepEventArgs : IAsyncTaskCompletedEventArgs
    {
        IAsyncTaskExecution ParentTask { get; }

        string Name { get; }

        TaskStep Value { get; }

        string ValueName { get; }

        object UserValue { get; set; }

        bool Cancel { get; set; }

        bool Handled { get; set; }
    }

    /// <summary>
    /// The managed events of a task; they mirror <see cref="IAsyncTaskHandlers"/>.
    /// </summary>
    public interface IAsyncTaskEvents
    {
        event IProgressChangedEventHandler AsyncProgressChanged;

        event IAsyncTaskCompletedEventHandler AsyncCompleted;

        event EventHandler Canceling;

        event EventHandler StateChanged;

        event IAsyncTaskStepEventHandler StepChanged;
    }

    public interface ISyncTaskEvents
    {
        event ProgressChangedEventHandler ProgressChanged;

        event SyncCompletedHandler Completed;
    }

    /// <summary>
    /// A running task as its work sees it: it runs child tasks, reports steps and sleeps until
    /// cancelled.
    /// </summary>
    public interface IAsyncTaskExecution : IAsyncTask
    {
        bool ExecuteTask(IAsyncTask task);

        bool ExecuteTask(IAsyncTask task, double weight);

        bool ExecuteTask(IAsyncTask task, string stepName, TaskStep step, double weight);

        bool WaitTaskDone(IAsyncTask task, int millisecondsTimeout);

        bool OnStepChanging(string stepName, TaskStep step);

        void OnStepChanged(int percent, double range);

        void Sleep(int millisecondsTimeout);
    }

    public interface IMultiAsyncTask : IAsyncTask
    {
        IAsyncTask[] Tasks { get; }
    }

    /// <summary>
    /// A task that a scheduler queues and then starts.
    /// </summary>
    public interface ISchedulableAsyncTask : IAsyncTask
    {
        /// <summary>
        /// Asks the task to join the scheduler's queue; false when it refuses.
        /// </summary>
        bool AddToSchedule(IAsyncTaskScheduler scheduler);

        /// <summary>
        /// Starts the task for the scheduler, on the calling thread when synchronous. The task
        /// calls the scheduler's OnTaskCompleted when it ends.
        /// </summary>
        bool StartByScheduler(IAsyncTaskScheduler scheduler, bool synchronous);
    }

    public interface IAsyncTaskScheduler
    {
        void Clear();

        void Suspend();

        bool Resume();

        void CancelWorking();

        bool Add(ISchedulableAsyncTask task);

        bool Remove(ISchedulableAsyncTask task);

        T Find<T>(Predicate<T> pred) where T : class, ISchedulableAsyncTask;

        bool Start(ISchedulableAsyncTask task);

        bool StartSchedule(bool synchronous);

        void OnTaskCompleted(ISchedulableAsyncTask task);
    }

    public interface IParallelAsyncTaskScheduler : IAsyncTaskScheduler
    {
        int MaxParallelTaskCount { get; set; }

        int WorkingTaskCount { get; }
    }
}
