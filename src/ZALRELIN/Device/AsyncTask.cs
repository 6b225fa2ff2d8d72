using System;
using System.Threading;

using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A task whose work runs on a worker thread (Start), on the caller's thread (Run) or on a
    /// scheduler's. The work reports progress, steps and completion through the task's events and
    /// runs child tasks through ExecuteTask; a cancel reaches the running child too.
    /// </summary>
    public class AsyncTask : BaseAsyncTask, IAsyncTaskExecution, ISchedulableAsyncTask
    {
        private readonly AsyncTaskWorkCallback work;
        private readonly object workArgument;
        private IAsyncTaskScheduler scheduler;
        private IAsyncTaskScheduler runBy;
        private bool started;
        private bool autoStart = true;
        private IAsyncTask childTask;
        private int stepCount = 1;
        private int stepIndex;
        private int stepBase;
        private double stepRange = 100;

        /// <summary>
        /// Error output that a process task collects.
        /// </summary>
        protected string outputString;

        public AsyncTask()
        {
        }

        public AsyncTask(SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
        }

        public AsyncTask(AsyncTaskWorkCallback work, object argument)
            : this(string.Empty, work, argument, null, null)
        {
        }

        /// <summary>
        /// The argument reaches the work as its state; a SyncItemCompletedHandler given here is how
        /// a save work finds its per-item handler.
        /// </summary>
        public AsyncTask(AsyncTaskWorkCallback work, object argument, SyncCompletedHandler completed, object userState)
            : this(string.Empty, work, argument, completed, userState)
        {
        }

        public AsyncTask(string name, AsyncTaskWorkCallback work, object argument, SyncCompletedHandler completed, object userState)
            : base(name, completed, userState)
        {
            this.work = work;
            this.workArgument = argument;
        }

        public static AsyncTask NewTask<T1>(string name, AsyncTaskFunc<T1> func, T1 arg1,
            SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, delegate(AsyncTask task, object state) { return func(task, arg1); },
                null, completed, userState);
        }

        public static AsyncTask NewTask<T1, T2>(string name, AsyncTaskFunc<T1, T2> func, T1 arg1, T2 arg2,
            SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask(name, delegate(AsyncTask task, object state) { return func(task, arg1, arg2); },
                null, completed, userState);
        }

        #region State fields under the names the task kinds use

        protected TaskCompletedStatus completedStatus
        {
            get { return completionStatus; }
            set { completionStatus = value; }
        }

        protected string errorText
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        protected string _strErrorText
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        protected int _nErrorCode
        {
            get { return errorNumber; }
            set { errorNumber = value; }
        }

        protected Exception ex
        {
            get { return lastError; }
            set { lastError = value; }
        }

        #endregion

        /// <summary>
        /// True once Start or Run has begun the task.
        /// </summary>
        public bool IsStarted
        {
            get { return started; }
        }

        /// <summary>
        /// Whether waiting on a task that nobody started or queued starts it. A held task sets it
        /// to false, so only its owner runs it.
        /// </summary>
        public bool AutoStart
        {
            get { return autoStart; }
            set { autoStart = value; }
        }

        /// <summary>
        /// The work; the default runs the callback given to the constructor, and succeeds when
        /// there is none.
        /// </summary>
        protected virtual bool OnWork(object workUserState)
        {
            AsyncTaskWorkCallback callback = work;
            return callback == null || callback(this, workUserState);
        }

        #region Running

        public bool Start()
        {
            return Start(false);
        }

        /// <summary>
        /// Starts the work on a worker thread, or on this thread when synchronous. A task queued on
        /// a scheduler is left to it: the scheduler is only asked to run its queue.
        /// </summary>
        public bool Start(bool synchronous)
        {
            IAsyncTaskScheduler queue = scheduler;
            if (queue != null && !started)
            {
                queue.StartSchedule(false);
                return true;
            }
            return StartCore(synchronous, null);
        }

        /// <summary>
        /// Runs the work on this thread and returns whether it succeeded. A task that has already
        /// started is only waited for.
        /// </summary>
        public bool Run()
        {
            return Run(null);
        }

        public bool Run(object argument)
        {
            if (!TryMarkStarted())
            {
                return WaitDone();
            }
            return Execute(argument ?? workArgument);
        }

        /// <summary>
        /// Runs the task when the given status is a success; otherwise completes it with that
        /// status and error, without its work.
        /// </summary>
        public bool RunWithStatus(bool success, bool cancelled, int errorCode, string errorText, Exception error)
        {
            if (success && !cancelled)
            {
                return Run(null);
            }
            if (!TryMarkStarted())
            {
                return WaitDone();
            }
            errorNumber = errorCode;
            errorMessage = errorText;
            lastError = error;
            if (cancelled)
            {
                IsCancelled = true;
                completionStatus = TaskCompletedStatus.Cancelled;
            }
            else
            {
                IsSuccess = false;
            }
            Finish();
            return false;
        }

        /// <summary>
        /// Marks the task as waiting for someone else, a transaction say, to run it.
        /// </summary>
        public void StartWaiting()
        {
            if (!started)
            {
                SetState(AsyncTaskState.Waiting);
            }
        }

        public override bool WaitDone(int millisecondsTimeout)
        {
            if (autoStart && !started && scheduler == null && State == AsyncTaskState.None)
            {
                Start();
            }
            return base.WaitDone(millisecondsTimeout);
        }

        public override void Cancel()
        {
            base.Cancel();
            IAsyncTask child = childTask;
            if (child != null)
            {
                child.Cancel();
            }
        }

        protected override void Reset()
        {
            base.Reset();
            lock (LockObject)
            {
                started = false;
                scheduler = null;
            }
            stepIndex = 0;
            stepCount = 1;
            SetStepRange();
            State = AsyncTaskState.None;
        }

        private bool TryMarkStarted()
        {
            lock (LockObject)
            {
                if (started)
                {
                    return false;
                }
                started = true;
                return true;
            }
        }

        private bool StartCore(bool synchronous, IAsyncTaskScheduler startedBy)
        {
            if (!TryMarkStarted())
            {
                return false;
            }
            runBy = startedBy;
            SetState(AsyncTaskState.Starting);
            if (synchronous)
            {
                Execute(workArgument);
            }
            else
            {
                Thread thread = new Thread(delegate() { Execute(workArgument); });
                thread.IsBackground = true;
                if (!string.IsNullOrEmpty(Name))
                {
                    thread.Name = Name;
                }
                thread.Start();
            }
            return true;
        }

        private bool Execute(object argument)
        {
            SetState(AsyncTaskState.Working);
            bool ok = false;
            try
            {
                if (!IsCancelled)
                {
                    ok = OnWork(argument);
                }
            }
            catch (Exception e)
            {
                Loger.Write("Task " + Name + " failed.", e);
                Error = e;
            }
            if (IsCancelled)
            {
                completionStatus = TaskCompletedStatus.Cancelled;
            }
            else if (!ok)
            {
                IsSuccess = false;
            }
            Finish();

            IAsyncTaskScheduler queue = runBy;
            runBy = null;
            if (queue != null)
            {
                queue.OnTaskCompleted(this);
            }
            return IsSuccess;
        }

        private void Finish()
        {
            SetState(AsyncTaskState.Completed);
            try
            {
                DoComplete();
            }
            catch (Exception e)
            {
                // A completion handler threw: the handle is still set, so waiters go on.
                Loger.Write("Exception in a completion handler of task " + Name + ".", e);
                DoComplete();
            }
            SetState(AsyncTaskState.End);
        }

        private void SetState(AsyncTaskState state)
        {
            State = state;
            OnStateChanged(EventArgs.Empty);
        }

        #endregion

        #region Scheduling

        public bool AddToSchedule(IAsyncTaskScheduler scheduler)
        {
            lock (LockObject)
            {
                if (started || IsCompleted || (this.scheduler != null && this.scheduler != scheduler))
                {
                    return false;
                }
                this.scheduler = scheduler;
            }
            SetState(AsyncTaskState.Waiting);
            return true;
        }

        /// <summary>
        /// A task that has already started (queued twice, say) refuses, and gives its slot back
        /// at once.
        /// </summary>
        public bool StartByScheduler(IAsyncTaskScheduler scheduler, bool synchronous)
        {
            if (StartCore(synchronous, scheduler))
            {
                return true;
            }
            scheduler.OnTaskCompleted(this);
            return false;
        }

        #endregion

        #region Child tasks

        public bool ExecuteTask(IAsyncTask task)
        {
            return ExecuteTask(task, 1d);
        }

        /// <summary>
        /// Reports the step, then runs the task; a handler that cancels the step cancels the task.
        /// </summary>
        public bool ExecuteTask(IAsyncTask task, string stepName, TaskStep step, double weight)
        {
            if (!OnStepChanging(stepName, step))
            {
                if (task != null)
                {
                    task.Cancel();
                }
                return false;
            }
            return ExecuteTask(task, weight);
        }

        /// <summary>
        /// Runs a child task to its end and returns whether it succeeded. A child nobody started
        /// runs on this thread; a queued one is left to its scheduler and waited for. Its progress
        /// fills the given share (1 = all) of the current step.
        /// </summary>
        public bool ExecuteTask(IAsyncTask task, double weight)
        {
            if (task == null)
            {
                return false;
            }
            IProgressChangedEventHandler progress = null;
            if (weight > 0)
            {
                int from = stepBase;
                double range = stepRange * weight;
                progress = delegate(object sender, IProgressChangedEventArgs e)
                {
                    int percent = Math.Max(0, Math.Min(100, e.ProgressPercentage));
                    OnProgress(from + (int)(percent * range / 100));
                };
                task.AsyncProgressChanged += progress;
            }
            IAsyncTask outer = childTask;
            childTask = task;
            bool ok;
            try
            {
                if (IsCancelled)
                {
                    task.Cancel();
                }
                AsyncTask child = task as AsyncTask;
                if (child != null && !child.IsStarted && child.scheduler == null)
                {
                    ok = child.Run(null);
                }
                else
                {
                    if (child != null && !child.IsStarted)
                    {
                        child.Start();
                    }
                    ok = WaitTaskDone(task, Timeout.Infinite);
                }
            }
            finally
            {
                childTask = outer;
                if (progress != null)
                {
                    task.AsyncProgressChanged -= progress;
                }
            }
            BaseAsyncTask ended = task as BaseAsyncTask;
            AssignChildTaskResult(ended != null ? ended.GetCompletedEventArgs() : task.WaitResult(0));
            return ok;
        }

        /// <summary>
        /// Takes over a failed child's error code, text and exception.
        /// </summary>
        protected virtual void AssignChildTaskResult(IAsyncTaskCompletedEventArgs result)
        {
            if (result != null && result.Status != TaskCompletedStatus.Success)
            {
                ErrorCode = result.ErrorCode;
                ErrorText = result.ErrorText;
                if (result.Error != null)
                {
                    Error = result.Error;
                }
            }
        }

        public bool WaitTaskDone(IAsyncTask task)
        {
            return WaitTaskDone(task, Timeout.Infinite);
        }

        /// <summary>
        /// Waits for a task and returns whether it succeeded; cancelling this task cancels it and
        /// ends the wait.
        /// </summary>
        public bool WaitTaskDone(IAsyncTask task, int millisecondsTimeout)
        {
            return task != null && WaitEnded(task, millisecondsTimeout) && task.IsSuccessCompleted;
        }

        /// <summary>
        /// True when every task ended (completed or was cancelled) within the time.
        /// </summary>
        protected bool WaitAll(IAsyncTask[] tasks, int millisecondsTimeout)
        {
            int start = Environment.TickCount;
            foreach (IAsyncTask task in tasks)
            {
                if (!WaitEnded(task, Remaining(start, millisecondsTimeout)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The first task, in array order, found ended; null when none ended within the time.
        /// </summary>
        protected IAsyncTask WaitAny(IAsyncTask[] tasks, int millisecondsTimeout)
        {
            int start = Environment.TickCount;
            while (true)
            {
                foreach (IAsyncTask task in tasks)
                {
                    if (task.IsCompleted || task.IsCancelled)
                    {
                        return task;
                    }
                }
                int left = Remaining(start, millisecondsTimeout);
                if (left == 0 || IsCancelled || tasks.Length == 0)
                {
                    return null;
                }
                Thread.Sleep(left < 0 ? 20 : Math.Min(20, left));
            }
        }

        private bool WaitEnded(IAsyncTask task, int millisecondsTimeout)
        {
            int start = Environment.TickCount;
            while (!task.IsCompleted && !task.IsCancelled)
            {
                if (IsCancelled)
                {
                    task.Cancel();
                    return false;
                }
                int left = Remaining(start, millisecondsTimeout);
                if (left == 0)
                {
                    return false;
                }
                task.WaitDone(left < 0 ? 200 : Math.Min(200, left));
            }
            return true;
        }

        private static int Remaining(int start, int millisecondsTimeout)
        {
            if (millisecondsTimeout < 0)
            {
                return Timeout.Infinite;
            }
            return Math.Max(0, millisecondsTimeout - (Environment.TickCount - start));
        }

        #endregion

        #region Steps and progress

        /// <summary>
        /// The number of equal steps the progress is split into; IncStep moves to the next.
        /// </summary>
        public int StepCount
        {
            get { return stepCount; }
            set
            {
                stepCount = Math.Max(1, value);
                SetStepRange();
            }
        }

        public void IncStep()
        {
            stepIndex++;
            SetStepRange();
            OnProgress(stepBase);
        }

        /// <summary>
        /// Reports the percent reached and sets the share (0..1) of the whole that the next step,
        /// its child tasks included, fills.
        /// </summary>
        public void OnStepChanged(int percent, double range)
        {
            stepBase = percent;
            stepRange = range * 100;
            OnProgress(percent);
        }

        private void SetStepRange()
        {
            stepBase = Math.Min(100, stepIndex * 100 / stepCount);
            stepRange = 100d / stepCount;
        }

        public bool OnStepChanging(string stepName, TaskStep step)
        {
            return OnStepChanging(stepName, step, null);
        }

        /// <summary>
        /// Raises StepChanged; returns false when a handler cancelled the step or the task is
        /// cancelled.
        /// </summary>
        public bool OnStepChanging(string stepName, TaskStep step, object userValue)
        {
            AsyncTaskStepEventArgs e = new AsyncTaskStepEventArgs(this, this, stepName, step, step.ToString(), CompletedStatus);
            e.UserValue = userValue;
            OnStepChanged(e);
            return !e.Cancel && !IsCancelled;
        }

        #endregion
    }
}
