/*
 * Carries the results of sync operations and supporting async plumbing. SyncCompletedEventArgs
 * converts between SyncResult and TaskCompletedStatus in both directions, so either value can be
 * derived from the other, and SyncItemCompletedEventArgs adds a per-item action.
 * DelayExecutionHelper runs a callback once a timer period passes with no ContinueDelay request,
 * and each request pushes it back by another period. AsyncReadLineTask gathers output lines into
 * one text buffer and raises an event for each line. AsyncResult implements IAsyncResult with a
 * wait handle that is created only when first requested.
 */
namespace ZALRELIN.Device {
    using System;
    using System.Reflection.Emit;
    using System.Security.Cryptography;
    using System.Resources;
    using System.Threading;
    using ZALRELIN.Common;

    public class SyncCompletedEventArgs : AsyncTaskCompletedEventArgs {
        private object syncObject;
        private SyncResult result;
        private int progressPercentage;
        /// <summary>
        /// Passes no sync object, no exception, a 100 percent progress value and no result payload,
        /// and lets the base status come from the SyncResult.
        /// </summary>
        public SyncCompletedEventArgs(object userState, SyncResult result, int errorCode, string errorText)
            : this(userState, null, result, errorCode, errorText, null, 100, null) {
        }
        public SyncCompletedEventArgs(object userState, object syncObject, SyncResult result, int errorCode, string errorText, System.Exception error)
            : this(userState, syncObject, result, errorCode, errorText, error, 100, null) {
        }
        /// <summary>
        /// The base receives no task, and its status is derived from the SyncResult, for example
        /// SyncResult.Timeout becomes TaskCompletedStatus.Timeout.
        /// </summary>
        public SyncCompletedEventArgs(object userState, object syncObject, SyncResult result, int errorCode, string errorText, System.Exception error, int percent, object syncResult)
            : base(null, userState, syncResult, ToTaskStatus(result), errorCode, errorText, error) {
            this.syncObject = syncObject;
            this.result = result;
            this.progressPercentage = percent;
        }
        /// <summary>
        /// Works the other way round from the other constructors: the status is given, and the
        /// stored SyncResult is derived from it. progressPercentage is not assigned here, so it
        /// keeps the int default of 0.
        /// </summary>
        public SyncCompletedEventArgs(IAsyncTask task, object userState, object syncObject, object result, TaskCompletedStatus status, int errorCode, string errorText, System.Exception error)
            : base(task, userState, result, status, errorCode, errorText, error) {
            this.result = ToSyncResult(status);
            this.syncObject = syncObject;
        }
        /// <summary>
        /// The enum is written with its full namespace because inside this class the bare name
        /// SyncResult would find the object-typed property of that name. Unknown and any value not
        /// listed map to TaskCompletedStatus.Unknown.
        /// </summary>
        internal static TaskCompletedStatus ToTaskStatus(SyncResult result) {
            switch (result) {
                case ZALRELIN.Device.SyncResult.Success:
                    return TaskCompletedStatus.Success;
                case ZALRELIN.Device.SyncResult.Failure:
                    return TaskCompletedStatus.Failure;
                case ZALRELIN.Device.SyncResult.Cancelled:
                    return TaskCompletedStatus.Cancelled;
                case ZALRELIN.Device.SyncResult.Timeout:
                    return TaskCompletedStatus.Timeout;
                case ZALRELIN.Device.SyncResult.Unknown:
                default:
                    return TaskCompletedStatus.Unknown;
            }
        }
        /// <summary>
        /// Mirror of ToTaskStatus, and any status not listed likewise falls back to Unknown.
        /// </summary>
        internal static SyncResult ToSyncResult(TaskCompletedStatus result) {
            switch (result) {
                case TaskCompletedStatus.Success:
                    return ZALRELIN.Device.SyncResult.Success;
                case TaskCompletedStatus.Failure:
                    return ZALRELIN.Device.SyncResult.Failure;
                case TaskCompletedStatus.Cancelled:
                    return ZALRELIN.Device.SyncResult.Cancelled;
                case TaskCompletedStatus.Timeout:
                    return ZALRELIN.Device.SyncResult.Timeout;
                case TaskCompletedStatus.Unknown:
                default:
                    return ZALRELIN.Device.SyncResult.Unknown;
            }
        }
        /// <summary>
        /// Copies the args with only the user state replaced, going through the task-based
        /// constructor, so the copy's Result is recomputed from Status.
        /// </summary>
        public SyncCompletedEventArgs Clone(object newUserState) {
            return new SyncCompletedEventArgs(
                this.Task,
                newUserState,
                this.SyncObject,
                this.SyncResult,
                this.Status,
                this.ErrorCode,
                this.ErrorText,
                this.Error);
        }
        /// <summary>
        /// Typed outcome of the sync, as opposed to the object payload returned by the SyncResult
        /// property.
        /// </summary>
        public SyncResult Result {
            get {
                return this.result;
            }
        }
        /// <summary>
        /// Object payload kept by the base class as its Result, passed in as syncResult or result
        /// by the constructors.
        /// </summary>
        public object SyncResult {
            get {
                return base.Result;
            }
        }
        public object SyncObject {
            get {
                return this.syncObject;
            }
            set {
                this.syncObject = value;
            }
        }
        [Obsolete]
        public int ProgressPercentage {
            get {
                return this.progressPercentage;
            }
        }
    }

    // ----------------------------------------------------------------------
    // SyncItemCompletedEventArgs
    // ----------------------------------------------------------------------
    public class SyncItemCompletedEventArgs : SyncCompletedEventArgs {
        private SyncItemAction action;
        /// <summary>
        /// Uses error code 0, empty error text and SyncItemAction.None.
        /// </summary>
        public SyncItemCompletedEventArgs(object userState, object syncObject, SyncResult result)
            : this(userState, syncObject, result, 0, string.Empty, SyncItemAction.None) {
        }
        public SyncItemCompletedEventArgs(object userState, object syncObject, SyncResult result, int errorCode, string errorText, SyncItemAction action)
            : base(userState, syncObject, result, errorCode, errorText, null) {
            this.action = action;
        }
        /// <summary>
        /// Copies every base value from an existing args object, so Result is derived from
        /// args.Status and not taken from args.Result.
        /// </summary>
        public SyncItemCompletedEventArgs(SyncCompletedEventArgs args, SyncItemAction action)
            : base(args.Task, args.UserState, args.SyncObject, args.SyncResult, args.Status, args.ErrorCode, args.ErrorText, args.Error) {
            this.action = action;
        }
        /// <summary>
        /// Leaves action at the SyncItemAction default value.
        /// </summary>
        public SyncItemCompletedEventArgs(IAsyncTask task, object userState, object syncObject, object result, TaskCompletedStatus status, int errorCode, string errorText, System.Exception error)
            : base(task, userState, syncObject, result, status, errorCode, errorText, error) {

        }
        public SyncItemAction Action {
            get {
                return this.action;
            }
        }
    }
}
namespace ZALRELIN.Common {
    using System;
    using System.Threading;
    public class DelayExecutionHelper {

        private System.Threading.Timer timer;
        private WaitCallback callback;
        private object userState;
        private volatile bool extendTimer;


        /// <summary>
        /// The due time and the period are both the delay, so the timer fires again every delay
        /// until it is stopped. A delay of zero or less throws ArgumentException.
        /// </summary>
        public DelayExecutionHelper(int delayMilliseconds, WaitCallback callback, object userState) {
            if (delayMilliseconds <= 0) {
                throw new ArgumentException();
            }
            if (callback == null) {
                throw new ArgumentNullException();
            }
            this.callback = callback;
            this.userState = userState;
            this.timer = new Timer(this.OnTimerCallback, null, delayMilliseconds, delayMilliseconds);
        }

        /// <summary>
        /// The field is cleared before Dispose, so a second call finds null and does nothing.
        /// </summary>
        private void StopTimer() {
            Timer tm = this.timer;
            if (tm != null) {
                this.timer = null;
                tm.Dispose();
            }
        }

        public void Cancel() {
            // Setting the flag before stopping means a tick that is already running, and reads the
            // flag afterwards, skips the callback.
            this.extendTimer = true;
            this.StopTimer();
        }

        /// <summary>
        /// Only sets a flag that the next tick reads and then clears, so the callback waits one
        /// more full period. With a 500 ms delay and a call at 300 ms, the tick at 500 ms only
        /// resets the flag, and the callback runs at 1000 ms if there is no further call.
        /// </summary>
        public void ContinueDelay() {
            this.extendTimer = true;
        }

        private void OnTimerCallback(object ignore) {
            // If we've been asked to extend the timer, we do that (and 
            // restart the timer), otherwise we stop the timer and invoke 
            // the callback
            if (!this.extendTimer) {
                // The timer is stopped before the callback runs, so the callback is invoked once,
                // and later extension requests have no timer left to act on.
                this.Cancel();
                this.InvokeCallback();
            }
            // Runs on every tick, so one ContinueDelay call buys exactly one extra period.
            this.extendTimer = false;
        }

        private void InvokeCallback() {
            this.callback(this.userState);
        }
    }
}
namespace ZALRELIN.Device {
    using System;
    using System.Reflection.Emit;
    using System.Security.Cryptography;
    using System.Resources;
    using System.Threading;
    using System.Text;

    public class AsyncReadLineTask : AsyncTask, IAsyncReadLineTask {
        private AsyncTaskReadLineEventHandler newOutputLine;
        protected bool handledOutput;
        private readonly StringBuilder allInput;
        public AsyncReadLineTask(SyncCompletedHandler completed, object userState) : base(completed, userState) {
            this.allInput = new StringBuilder();
        }
        /// <summary>
        /// The child's text is appended straight after the existing text, with no line break added
        /// between them.
        /// </summary>
        protected override void AssignChildTaskResult(IAsyncTaskCompletedEventArgs result) {
            base.AssignChildTaskResult(result);
            AsyncReadLineTask t = result.Task as AsyncReadLineTask;
            if (t != null) {
                // The child's allInput field can be read directly because the child is the same
                // class.
                this.allInput.Append(t.allInput.ToString());
            }
        }
        /// <summary>
        /// Result and Output return the same accumulated text.
        /// </summary>
        public override object Result {
            get {
                return this.allInput.ToString();
            }
        }
        protected void OnNewOutputLine(string line) {
            // Null or empty lines are neither stored nor raised as events.
            if (!string.IsNullOrEmpty(line)) {
                // A line break goes only between lines, never before the first, so "a" then "b"
                // gives "a", Environment.NewLine, "b".
                if (this.allInput.Length > 0) {
                    this.allInput.AppendLine();
                }
                this.allInput.Append(line);
                AsyncTaskReadLineEventArgs e = new AsyncTaskReadLineEventArgs(this, null, false, this.AsyncState, line);
                this.OnNewOutputLine(e);
            }
        }
        protected virtual void OnNewOutputLine(AsyncTaskReadLineEventArgs e) {
            // Copying the delegate to a local first means a handler removed at the same moment
            // cannot leave a null delegate to be invoked.
            AsyncTaskReadLineEventHandler handler = this.newOutputLine;
            if (handler != null) {
                handler(this, e);
            }
        }

        public event AsyncTaskReadLineEventHandler NewOutputLine {
            add {
                this.newOutputLine += value;
                // Becomes true once any handler is attached; removing handlers does not reset it.
                this.handledOutput = this.newOutputLine != null;
            }
            remove {
                this.newOutputLine -= value;
            }
        }
        public string Output {
            get {
                return this.allInput.ToString();
            }
        }
        public bool HandledOutput {
            get {
                return this.handledOutput;
            }
        }
    }


    // ----------------------------------------------------------------------
    // AsyncResult
    // ----------------------------------------------------------------------
    public class AsyncResult : IAsyncResult, IDisposable {
        internal ManualResetEvent CompletionEvent;
        internal bool CompletedFlag;
        internal object LockObject = new object();
        protected object userState;

        public AsyncResult() {
        }

        /// <summary>
        /// The finalizer passes false, so it closes nothing; the event is closed only by an
        /// explicit Dispose.
        /// </summary>
        ~AsyncResult() {
            this.Dispose(false);
        }
        public void Dispose() {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                // Reading the field into a local and clearing it means a repeated Dispose finds
                // null and skips Close.
                ManualResetEvent tmp = this.CompletionEvent;
                if (tmp != null) {
                    this.CompletionEvent = null;
                    tmp.Close();
                }
            }
        }

        // IAsyncResult interface
        //
        WaitHandle IAsyncResult.AsyncWaitHandle {
            get { return this.AsyncWaitHandle; }
        }
        public EventWaitHandle AsyncWaitHandle {
            get {
                // Double-checked creation under LockObject makes concurrent callers share one
                // event.
                if (null == this.CompletionEvent) {
                    lock (this.LockObject) {
                        if (null == this.CompletionEvent) {
                            this.CompletionEvent = new ManualResetEvent(false);
                            // If the work finished before anyone asked for the handle, the new
                            // event starts signalled, so waiters return at once.
                            if (this.CompletedFlag) {
                                this.CompletionEvent.Set();
                            }
                        }
                    }
                }
                return this.CompletionEvent;
            }
        }
        public bool CompletedSynchronously {
            get {
                // True only when the work has finished and is also flagged as synchronous.
                return this.CompletedFlag && this.synchronous;
            }
        }

        private readonly bool synchronous;
        public bool Synchronous {
            get {
                return this.synchronous;
            }
        }


        public bool IsCompleted {
            get {
                return this.CompletedFlag;
            }
        }

        public object AsyncState {
            get {
                return this.userState;
            }
        }
        public object UserState {
            get {
                return this.userState;
            }
        }
        /// <summary>
        /// Hands out the same lock that guards the lazy creation of the wait handle.
        /// </summary>
        public object SyncRoot {
            get {
                return this.LockObject;
            }
        }
    }
}
