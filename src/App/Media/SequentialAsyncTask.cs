/*
 * Runs a list of device operations one after another as one asynchronous task, and maps per-step
 * progress onto a single 0–100 percentage. SequentialAsyncTask is queued on an ApartmentGate by
 * Start, and Refresh runs the chain from the first child. Each child's completion, status and
 * progress events then decide whether to start the next child, which result to keep, and the
 * overall percent. ProgressScaler passes error, result and completion through to a wrapped
 * ISyncCallback while scaling each step's percent into its share of the whole. DeviceRecord and
 * TrackInfo are plain structs whose MarshalAs attributes fix how they are marshaled to native
 * code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ZALRELIN.Device;

namespace App.Media
{
    /// <summary>
    /// Children run strictly in list order, and a child only starts after the previous one reports
    /// success.
    /// </summary>
    internal class SequentialAsyncTask : BaseAsyncTask, IDeviceOperation, IAsyncTask, IRefreshable, ISyncCallback, IAsyncResult, IAsyncTaskEvents, ISyncTaskEvents, IDisposable, IProgressReporter
    {
        /// <summary>
        /// Start only enqueues this task here and does not run any child itself.
        /// </summary>
        private ApartmentGate gate;

        private List<IDeviceOperation> tasks;

        /// <summary>
        /// Set when a child is started, so Cancel can reach the child that is in progress.
        /// </summary>
        private IDeviceOperation runningTask;

        /// <summary>
        /// Index of the child that was started most recently; stays 0 until Start(index) moves it.
        /// </summary>
        private int currentIndex;

        private SyncCompletedHandler completedCallback;

        /// <summary>
        /// Needs at least one added task, because with an empty list the List indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private IDeviceOperation CurrentTask
        {
            get
            {
                return tasks[currentIndex];
            }
        }

        /// <summary>
        /// Also reports true when only the current child was cancelled, so a cancel inside a child
        /// stops the whole chain.
        /// </summary>
        public bool IsCancelled => base.IsCancelled || ((ISyncCallback)CurrentTask).IsCancelled;

        /// <summary>
        /// Once the base task is completed this reports 100, even if the last computed percent was
        /// lower.
        /// </summary>
        public int LastPercent
        {
            get
            {
                if (base.IsCompleted)
                {
                    return 100;
                }
                return base.LastPercent;
            }
        }

        public event EventHandler StatusChanged;

        public event EventHandler Progress;

        public event EventHandler Completed;

        /// <summary>
        /// These explicit ISyncCallback members forward to the base task's state, so children and
        /// callers share one result and error code.
        /// </summary>
        object ISyncCallback.SyncRoot2 => base.SyncRoot;

        int ISyncCallback.ErrorCode
        {
            get
            {
                return base.ErrorCode;
            }
            set
            {
                base.ErrorCode = value;
            }
        }

        SyncResult ISyncCallback.Result
        {
            get
            {
                return base.SyncResult;
            }
            set
            {
                base.SyncResult = value;
            }
        }

        public SequentialAsyncTask(ApartmentGate gate, SyncCompletedHandler callback, object state)
        : this(gate, callback, (SyncCompletedHandler)null, state)
        {
        }

        /// <summary>
        /// The first callback goes to the base task; completedCallback is held here and invoked
        /// from OnCompleted.
        /// </summary>
        public SequentialAsyncTask(ApartmentGate gate, SyncCompletedHandler callback, SyncCompletedHandler completedCallback, object state)
        : base(callback, state)
        {
            this.gate = gate;
            tasks = new List<IDeviceOperation>();
            this.completedCallback = completedCallback;
        }

        /// <summary>
        /// Null tasks are dropped silently, so the count used for progress only includes real
        /// tasks.
        /// </summary>
        public void AddTask(IDeviceOperation task)
        {
            if (task != null)
            {
                tasks.Add(task);
            }
        }

        /// <summary>
        /// Advances the chain only on success and only if another child is left; the final
        /// completion is raised from OnTaskStatusChanged.
        /// </summary>
        private void OnTaskCompleted(object sender, EventArgs args)
        {
            IDeviceOperation task = CurrentTask;
            int next = currentIndex + 1;
            // The child's result becomes this task's result before the checks below read it.
            base.SyncResult = ((ISyncCallback)task).Result;
            if (base.IsCancelled)
            {
                base.SyncResult = SyncResult.Cancelled;
                base.FireCompleted();
            }
            else if (base.SyncResult == SyncResult.Success && next < tasks.Count)
            {
                // Starts the next child, which also subscribes this task's handlers to that
                // child's events.
                Start(next);
            }
        }

        /// <summary>
        /// With 4 tasks and currentIndex 1, next is 2, so progress is reported as 2*100/4 = 50
        /// before the result is examined.
        /// </summary>
        private void OnTaskStatusChanged(object sender, EventArgs args)
        {
            IDeviceOperation task = CurrentTask;
            int next = currentIndex + 1;
            base.OnProgress(next * 100 / tasks.Count);
            ErrorText = ((ISyncCallback)task).ErrorText;
            base.SyncResult = ((ISyncCallback)task).Result;
            if (base.IsCancelled)
            {
                base.SyncResult = SyncResult.Cancelled;
                base.FireCompleted();
            }
            else if (base.SyncResult != SyncResult.Success || next >= tasks.Count)
            {
                // A failure in any child, or a finished last child, completes the whole chain and
                // leaves the remaining children unstarted.
                base.FireCompleted();
            }
        }

        /// <summary>
        /// The extra callback runs after the base completion logic, so it sees the final
        /// SyncResult.
        /// </summary>
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            base.OnCompleted(e);
            SyncCompletedHandler callback = completedCallback;
            if (callback != null)
            {
                callback(this, e);
            }
        }

        public void NotifyComplete()
        {
            base.FireCompleted();
        }

        /// <summary>
        /// Returns as soon as the task is queued on the gate.
        /// </summary>
        public void Start()
        {
            gate.Enqueue(this);
        }

        /// <summary>
        /// An index past the end completes the chain at 100 percent, which is also what happens for
        /// an empty list.
        /// </summary>
        private void Start(int index)
        {
            if (tasks.Count > index)
            {
                currentIndex = index;
                IDeviceOperation task = tasks[index];
                // Handlers are attached before Refresh, so events the child raises during Refresh
                // are not missed.
                task.StatusChanged += OnTaskStatusChanged;
                task.Completed += OnTaskCompleted;
                runningTask = task;
                ((ISyncTaskEvents)runningTask).ProgressChanged += OnTaskProgressChanged;
                ((IRefreshable)task).Refresh();
                // Only the first child resets progress to 0, and it does so after that child's
                // Refresh has returned.
                if (index == 0)
                {
                    base.OnProgress(0);
                }
            }
            else
            {
                base.OnProgress(100);
                base.FireCompleted();
            }
        }

        /// <summary>
        /// Each child owns an equal slice: with 4 tasks, index 2 at 40 percent gives (200+40)/4 =
        /// 60.
        /// </summary>
        private void OnTaskProgressChanged(object sender, ProgressChangedEventArgs args)
        {
            base.OnProgress((currentIndex * 100 + args.ProgressPercentage) / tasks.Count);
        }

        /// <summary>
        /// Cancels the running child first, then every child after currentIndex, and only then
        /// marks the base task cancelled.
        /// </summary>
        public override void Cancel()
        {
            if (runningTask != null)
            {
                ((IAsyncTask)runningTask).Cancel();
            }
            for (int index = currentIndex + 1; index < tasks.Count; index++)
            {
                IDeviceOperation pending = tasks[index];
                ((IAsyncTask)pending).Cancel();
            }
            base.Cancel();
        }

        /// <summary>
        /// Raises the Progress event, runs the chain from index 0, then raises the Completed event;
        /// both events fire around the synchronous part of Start(0), not around the whole chain.
        /// </summary>
        public void Refresh()
        {
            OnStarted(EventArgs.Empty);
            Start(0);
            OnFinished(EventArgs.Empty);
        }

        /// <summary>
        /// Despite its name, this raises the Progress event.
        /// </summary>
        protected virtual void OnStarted(EventArgs args)
        {
            EventHandler handler = Progress;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Raises the Completed event; the SyncCompletedHandler callbacks fire separately through
        /// OnCompleted.
        /// </summary>
        protected virtual void OnFinished(EventArgs args)
        {
            EventHandler handler = Completed;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Raises the StatusChanged event.
        /// </summary>
        protected virtual void OnProgressed(EventArgs args)
        {
            EventHandler handler = StatusChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// External reports go straight to the base task without per-child scaling.
        /// </summary>
        void IProgressReporter.ReportProgress(int percent)
        {
            base.OnProgress(percent);
        }
    }

    /// <summary>
    /// Splits 100 percent evenly over a fixed number of steps and forwards the scaled value to the
    /// target, which also holds the error and result state.
    /// </summary>
    internal class ProgressScaler : ISyncCallback, IProgressReporter
    {
        private ISyncCallback target;

        private int totalSteps;

        private int completedSteps;

        /// <summary>
        /// Makes sure target.NotifyComplete is called at most once, whether through FinishOnce or
        /// AdvanceStep.
        /// </summary>
        private bool finished;

        /// <summary>
        /// The highest percent forwarded so far; starting at 0 means a first report of 0 is not
        /// forwarded.
        /// </summary>
        private int lastReported;

        private int lastPercent;

        public bool IsCancelled => target.IsCancelled;

        public int CompletedSteps => completedSteps;

        public string ErrorText
        {
            get
            {
                return target.ErrorText;
            }
            set
            {
                target.ErrorText = value;
            }
        }

        public int ErrorCode
        {
            get
            {
                return target.ErrorCode;
            }
            set
            {
                target.ErrorCode = value;
            }
        }

        public SyncResult Result
        {
            get
            {
                return target.Result;
            }
            set
            {
                target.Result = value;
            }
        }

        public object SyncRoot2 => target.SyncRoot2;

        public bool IsFinished => finished;

        public int LastPercent
        {
            get
            {
                if (IsFinished)
                {
                    return 100;
                }
                return lastPercent;
            }
        }

        /// <summary>
        /// totalSteps must be positive, because ReportProgress divides by it.
        /// </summary>
        public ProgressScaler(ISyncCallback target, int totalSteps)
        {
            this.target = target;
            this.totalSteps = totalSteps;
            completedSteps = 0;
        }

        /// <summary>
        /// With 3 steps, stepShare is 33, so step 1 at 50 percent gives 33 + 16 = 49; after all
        /// steps the total is 99, and LastPercent reports 100 only once finished.
        /// </summary>
        public void ReportProgress(int percent)
        {
            int stepShare = 100 / totalSteps;
            int overall = stepShare * completedSteps + stepShare * percent / 100;
            overall = Math.Min(100, overall);
            // Progress never goes backwards: a lower value is replaced by the previous one.
            if (lastReported > overall)
            {
                overall = lastReported;
            }
            // Only changed values reach the target, so repeated reports do not cause repeated
            // callbacks.
            if (lastReported != overall)
            {
                lastReported = overall;
                lastPercent = overall;
                target.ReportProgress(overall);
            }
        }

        public void NotifyComplete()
        {
            AdvanceStep();
        }

        /// <summary>
        /// Completes the target immediately, regardless of how many steps are done.
        /// </summary>
        public void FinishOnce()
        {
            if (!finished)
            {
                target.NotifyComplete();
                finished = true;
            }
        }

        /// <summary>
        /// Each step reports progress at the step boundary, and the step that reaches totalSteps
        /// completes the target.
        /// </summary>
        public void AdvanceStep()
        {
            completedSteps++;
            ReportProgress(0);
            if (completedSteps >= totalSteps && !finished)
            {
                target.NotifyComplete();
                finished = true;
            }
        }

        /// <summary>
        /// Advances step by step, so progress and completion go through the same path as normal
        /// steps.
        /// </summary>
        public void FinishRemaining()
        {
            while (completedSteps < totalSteps)
            {
                AdvanceStep();
            }
        }
    }

    /// <summary>
    /// Nineteen fixed 184-character strings, three 64-bit sizes and a 4-character code, marshaled
    /// inline in field order.
    /// </summary>
    internal struct DeviceRecord
    {
        /// <summary>
        /// ByValTStr embeds the string as a fixed-length character array, so longer values are cut
        /// when marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text01;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text02;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text03;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text04;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text05;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text06;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text07;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text08;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text09;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text10;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text11;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text12;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text13;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text14;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text15;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text16;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text17;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text18;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 184)]
        public string Text19;

        public ulong Size01;

        public ulong Size02;

        public ulong Size03;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public string Code;

        /// <summary>
        /// Default returns a copy of default(DeviceRecord), with null strings and zero sizes.
        /// </summary>
        private static DeviceRecord defaultRecord;

        public static DeviceRecord Default => defaultRecord;

        static DeviceRecord()
        {
            DeviceRecord record = default(DeviceRecord);
            defaultRecord = record;
        }
    }

    /// <summary>
    /// Field order defines the marshaled layout, because C# structs default to sequential layout.
    /// </summary>
    internal struct TrackInfo
    {
        public long StartTicks;

        public long EndTicks;

        public int Width;

        public int Height;

        public int Depth;

        public int Channels;

        public int Rate;

        public int Bits;

        public int Offset;

        public int Length;

        public int Index;

        public int Reserved;

        /// <summary>
        /// Marshaled as a COM BSTR rather than an inline character array.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string Label;

        /// <summary>
        /// The argument is never read; unlike default(TrackInfo), this constructor sets Label to
        /// string.Empty instead of null.
        /// </summary>
        public TrackInfo(int unused)
        {
            StartTicks = 0L;
            EndTicks = 0L;
            Width = 0;
            Height = 0;
            Depth = 0;
            Channels = 0;
            Rate = 0;
            Bits = 0;
            Offset = 0;
            Length = 0;
            Index = 0;
            Label = string.Empty;
            Reserved = 0;
        }
    }
}
