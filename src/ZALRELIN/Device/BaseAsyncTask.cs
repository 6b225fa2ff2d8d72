using System;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using ZALRELIN.Common;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Base Asynchrounous Sync Task
	/// </summary>
	[ComSourceInterfaces(typeof(IAsyncTaskHandlers))]
	public abstract class BaseAsyncTask : AsyncResult, IAsyncTask
	{
		#region Fields

		private string info;
		internal TaskCompletedStatus completionStatus = TaskCompletedStatus.Success;
		internal int errorNumber;
		internal string errorMessage;
		internal Exception lastError;
		private bool flagCancelled;
		internal int percentValue;
		internal IAsyncTaskCompletedEventHandler asyncCompletedHandlers;

		private object syncObject;
		private object result;

		private ProgressChangedEventHandler onProgress;
		private IProgressChangedEventHandler asyncProgress;
		private IAsyncTaskStepEventHandler onStepChange;
		private SyncCompletedHandler onComplete;
		private AsyncTaskState m_State;
		private IAsyncTaskStepEventArgs lastStepArgs;
		private EventHandler m_Waiting;
		private Dictionary<SyncCompletedHandler, object> completeHandlers = new Dictionary<SyncCompletedHandler, object>();

		#endregion Fields

		#region Constructor

		/// <summary>
		/// create a task
		/// </summary>
		public BaseAsyncTask()
		{
		}

		/// <summary>
		/// create a task with a sync completed handler
		/// </summary>
		/// <param name="completed"></param>
		public BaseAsyncTask(SyncCompletedHandler completed, object userState)
			: this(string.Empty, completed, userState)
		{
		}

		/// <summary>
		/// create a task with name and a sync completed handler
		/// </summary>
		/// <param name="name"></param>
		/// <param name="completed"></param>
		public BaseAsyncTask(string name, SyncCompletedHandler completed, object userState)
		{
			this.info = name;
			this.onComplete = completed;
			this.userState = userState;
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Dispose fo Base asynchronous sync task
		/// </summary>
		/// <param name="disposing">true to rlease; otherwise, false</param>
		protected override void Dispose(bool disposing)
		{
			lastStepArgs = null;
			// Disposing an unfinished task cancels it, so waiters are released and completion
			// handlers are notified.
			if (disposing && !this.CompletedFlag)
			{
				Cancel();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region protected region

		/// <summary>
		/// Reset the sync task
		/// </summary>
		protected virtual void Reset()
		{
			lock (LockObject)
			{
				lastStepArgs = null;
				CompletedFlag = false;
				flagCancelled = false;
				completionStatus = TaskCompletedStatus.Success;
				percentValue = 0;
				errorNumber = 0;
				errorMessage = null;
				lastError = null;
				// CompletionEvent may be null, for example when no wait handle has been created
				// yet. Reset then only clears the state.
				if (CompletionEvent != null)
				{
					CompletionEvent.Reset();
				}
			}
		}
		#endregion


		/// <summary>
		/// Cancel task
		/// </summary>
		public virtual void Cancel()
		{
			if (!this.IsCompleted && !flagCancelled)
			{
				this.flagCancelled = true;
				this.completionStatus = TaskCompletedStatus.Cancelled;
				this.OnCanceling(EventArgs.Empty);
				// The handle is set before any completion event, so waiters are released right
				// away. Complete later finds CompletedFlag still false and raises the events with
				// the Cancelled status.
				SetAsCompleted();
				// Cancel signals the wait handle but raises no completion when the task has not
				// started or is only waiting, since no worker will call DoComplete. The pool
				// thread raises it instead, so Cancel never runs the completion handlers on the
				// caller's thread.
				if (m_State == AsyncTaskState.None || m_State == AsyncTaskState.Waiting)
				{
					ThreadPool.QueueUserWorkItem((state) => DoComplete());
				}
			}
		}
		/// <summary>
		/// Block current thread for a while(milliseconds)
		/// </summary>
		/// <remarks>
		/// If current thread isn't completed,  blocking will be canceled when current completed.
		/// </remarks>
		/// <param name="millisecondsTimeout">Blocking time(milliseconds)</param>
		public void Sleep(int millisecondsTimeout)
		{
			if (millisecondsTimeout <= 500)
			{
				WaitOne(millisecondsTimeout);
			}
			else
			{
				int tickBefore = Environment.TickCount;
				// Above 500 ms the wait is cut into 200 ms slices, so a cancel or completion that
				// does not signal the handle still ends the loop within about 200 ms. Subtracting
				// two TickCount values stays right across the wrap of the counter, since the
				// difference is taken in int arithmetic.
				while (!IsCancelled && !this.IsCompleted && Environment.TickCount - tickBefore < millisecondsTimeout)
				{
					WaitOne(200);
				}
			}
		}

		/// <summary>
		/// Wait for task to complete & return whether the task is successed within time limit
		/// </summary>
		/// <returns>true, if complete as Success; otherwise, false.</returns>
		public bool WaitDone()
		{
			return this.WaitDone(-1);
		}

		/// <summary>
		/// Wait for task to complete in the specified time & Return whether the task is Succeed
		/// </summary>
		/// <param name="millisecondsTimeout">Time span to wait</param>
		/// <returns>true, if complete as Success; otherwise, false.</returns>
		public virtual bool WaitDone(int millisecondsTimeout)
		{
			OnWaiting(EventArgs.Empty);
			return WaitOne(millisecondsTimeout);
		}

		public IAsyncTaskCompletedEventArgs WaitResult(int millisecondsTimeout)
		{
			WaitDone(millisecondsTimeout);
			if (this.IsCompleted)
			{
				return GetCompletedEventArgs();
			}
			// On timeout the args report Timeout, but the task's own status stays as it is.
			return new AsyncTaskCompletedEventArgs(this, this.UserState
				, this.Result, TaskCompletedStatus.Timeout, this.ErrorCode
				, this.ErrorText, this.Error);
		}

		/// <summary>
		/// Wait async task finish
		/// </summary>
		/// <remarks>if find an async task firing completed, raise wait event and then wait finish</remarks>
		private bool WaitOne(int milliseconds)
		{
			WaitHandle wait = null;
			lock (LockObject)
			{
				// A task that is already completed or cancelled is never waited on. The result
				// then depends only on IsSuccessCompleted, which a cancelled task that has not
				// finished reports as false.
				if (!IsCompleted && !IsCancelled)
				{
					wait = AsyncWaitHandle;
				}
			}
			if (wait != null)
			{
				wait.WaitOne(milliseconds, false);
			}
			return this.IsSuccessCompleted;
		}

		/// <summary>
		/// Fire Cancel event
		/// </summary>
		/// <param name="e">Event args</param>
		protected virtual void OnCanceling(EventArgs e)
		{
			var v = Canceling;
			if (v != null)
			{
				v(this, e);
			}
		}

		/// <summary>
		/// Occurs when the State property changes.
		/// </summary>
		/// <param name="e">An System.EventArgs that contains the event data.</param>
		protected virtual void OnStateChanged(EventArgs e)
		{
			var v = StateChanged;
			if (v != null)
			{
				v(this, e);
			}
		}


		/// <summary>
		/// Fire progress event
		/// </summary>
		/// <param name="progressPercentage"></param>
		public void ReportProgress(ProgressChangedEventArgs e)
		{
			this.OnProgress(e);
		}

		/// <summary>
		/// Fire progress event
		/// </summary>
		/// <param name="percent">Percent complete</param>
		public void OnProgress(int percent)
		{
			this.OnProgress(percent, userState);
		}

		/// <summary>
		/// Fire progress event
		/// </summary>
		/// <param name="percent">Percent complete</param>
		/// <param name="userState">An System.Object representing user's message during async task</param>
		public void OnProgress(int percent, object userState)
		{
			// Values are capped at 100, so 150 is reported as 100. Negative values are passed on
			// as they are.
			percent = Math.Min(percent, 100);
			CancelableProgressChangedEventArgs e = new CancelableProgressChangedEventArgs(
				percent, userState);

			OnProgress(e);

			// A progress handler can cancel the task by setting Cancel on the args it receives.
			if (e.Cancel)
			{
				this.Cancel();
			}
		}

		protected virtual void OnAsyncProgress(IProgressChangedEventArgs e)
		{
			this.percentValue = e.ProgressPercentage;
			var v = this.asyncProgress;
			if (v != null)
			{
				v(this, e);
			}
		}
		protected virtual void OnProgress(ProgressChangedEventArgs e)
		{
			// Subscribers to AsyncProgressChanged always get IProgressChangedEventArgs. Plain args
			// are wrapped first, and percentValue is updated before either event is raised.
			var a = e as IProgressChangedEventArgs;
			if (a == null)
				a = new CancelableProgressChangedEventArgs(e.ProgressPercentage, e.UserState);
			OnAsyncProgress(a);
			var v = this.onProgress;
			if (v != null)
			{
				v(this, e);
			}
		}

		protected virtual void OnAsyncCompleted(IAsyncTaskCompletedEventArgs e)
		{
			try
			{
				var v = this.asyncCompletedHandlers;
				if (v != null)
					v(this, e);
				FireCompletedCallbacks();
			}
			catch (Exception ex)
			{
				Loger.Write("Exception on firing AsyncCompleted ."
					, ex);
			}

		}

		/// <summary>
		/// Fire Async completed event 
		/// <remarks>this is the one permitted to override</remarks>
		/// </summary>
		/// <param name="e">SyncCompletedEventArgs</param>
		protected virtual void OnCompleted(SyncCompletedEventArgs e)
		{
			OnAsyncCompleted(e);
			var v = this.onComplete;
			if (v != null)
			{
				v(this, e);
			}
		}

		/// <summary>
		/// Fire wait event
		/// </summary>
		/// <param name="e">Event args</param>
		protected virtual void OnWaiting(EventArgs e)
		{
			var v = this.m_Waiting;
			if (v != null)
			{
				v(this, e);
			}
		}

		/// <summary>
		/// Fire step changed event
		/// </summary>
		/// <param name="e">Event args</param>
		protected virtual void OnStepChanged(IAsyncTaskStepEventArgs e)
		{
			var v = this.onStepChange;
			if (v != null)
			{
				// The same args instance is not raised twice in a row. FireLastStepEvent clears
				// lastStepArgs first, so it can raise the stored step on purpose.
				if (!object.ReferenceEquals(e, this.lastStepArgs))
				{
					v(this, e);
					lastStepArgs = e;
				}
			}
			if (e.Cancel)
			{
				this.Cancel();
			}
		}
		/// <summary>
		/// When a event handler added,it's unnecessary to hold a reference for this,
		/// the async will store it.
		/// </summary>
		/// <param name="ev"></param>
		protected virtual void OnHandleCompletedEvent(Delegate ev)
		{
		}

		/// <summary>
		/// Called when add a ProgressChanged event handler
		/// </summary>
		/// <param name="value"></param>
		private void OnPersentChanged(ProgressChangedEventHandler value)
		{
			if (!IsCompleted)
			{
				if (value != null && this.State == AsyncTaskState.Working)
				{
					value(this, new CancelableProgressChangedEventArgs(this.LastPercent, null));
				}
			}
		}
		/// <summary>
		/// Fire Last step
		/// </summary>
		public void FireLastStepEvent()
		{
			var e = this.lastStepArgs;
			if (!IsCompleted)
			{
				if (e != null)
				{
					////only if still working
					if (this.State == AsyncTaskState.Working)
					{
						// Cleared so the ReferenceEquals check lets the same args pass, and
						// restored afterwards in case no handler was attached and the field was
						// left null.
						lastStepArgs = null;
						this.OnStepChanged(e);
						this.lastStepArgs = e;
					}
				}
			}
		}

		/// <summary>
		/// Fire Last step
		/// </summary>
		public void FireLastStepEvent(IAsyncTaskStepEventHandler newHandler)
		{
			var e = this.lastStepArgs;
			if (!IsCompleted)
			{
				if (newHandler != null && e != null)
				{
					////only if still working
					if (this.State == AsyncTaskState.Working)
					{
						newHandler(this, e);
					}
				}
			}
		}

		#region middle Complete

		public void FireCompleted()
		{
			this.FireCompleted(IsSuccess);
		}
		public void FireCompleted(bool isSuccess)
		{
			DoComplete(isSuccess);
		}
		public void FireCompleted(Exception exception)
		{
			DoComplete(false, exception);
		}

		public void FireCompleted(IAsyncTaskCompletedEventArgs e)
		{
			// Ignored once the task has completed, so a second completion cannot overwrite the
			// reported status or error.
			if (!this.CompletedFlag)
			{
				this.CompletedStatus = e.Status;
				this.lastError = e.Error;
				this.errorNumber = e.ErrorCode;
				this.errorMessage = e.ErrorText;
				DoComplete();
			}
		}
		protected void DoComplete(bool isSucceed)
		{
			this.IsSuccess = isSucceed;

			DoComplete();
		}
		protected void DoComplete(bool isSucceed, Exception exception)
		{
			this.IsSuccess = isSucceed;
			if (exception != null)
			{
				this.ErrorText = exception.Message;
				this.lastError = exception;
			}
			DoComplete();
		}
		protected virtual void Complete(SyncCompletedEventArgs e)
		{
			bool previousState;
			lock (LockObject)
			{
				// Read and set together under the lock, so only the first caller of Complete
				// raises OnCompleted. Later calls only signal the handle again.
				previousState = this.IsCompleted;
				this.CompletedFlag = true;
			}
			try
			{
				if (!previousState)
				{
					OnCompleted(e);
				}
			}
			finally
			{
				// The handle is set after the handlers have run, so a waiter sees the results written
				// by the handlers.
				SetAsCompleted();
			}
		}
		private void SetAsCompleted()
		{
			lock (LockObject)
			{
				if (CompletionEvent != null)
				{
					CompletionEvent.Set();
				}
			}
		}
		protected void Complete()
		{
			DoComplete();

		}

		/// <summary>
		/// Complete the Sync Task without parameters
		/// </summary>
		protected void DoComplete()
		{
			SyncCompletedEventArgs e = this.GetCompletedEventArgs(completionStatus);
			Complete(e);
		}

		public SyncCompletedEventArgs GetCompletedEventArgs()
		{
			return this.GetCompletedEventArgs(this.CompletedStatus);
		}

		public SyncCompletedEventArgs GetCompletedEventArgs(bool isSucceed)
		{
			// Cancellation overrides the caller's flag. A false flag keeps a stored non-success
			// status instead of forcing Failure. For example, Timeout stays Timeout.
			TaskCompletedStatus status = flagCancelled ? TaskCompletedStatus.Cancelled
				: (isSucceed ? TaskCompletedStatus.Success
					: (this.CompletedStatus == TaskCompletedStatus.Success ? TaskCompletedStatus.Failure : this.CompletedStatus));
			return this.GetCompletedEventArgs(status);
		}
		public SyncCompletedEventArgs GetCompletedEventArgs(TaskCompletedStatus status)
		{
			object v = null;
			try
			{
				v = this.Result;
			}
			catch (Exception ex)
			{
				Loger.Write("Fire exception in Task when Get Reuslt. ", ex);
				this.errorMessage = ex.Message;
				this.lastError = ex;
			}
			return new SyncCompletedEventArgs(this, this.UserState
				, this.syncObject, v, status, this.ErrorCode
				, this.ErrorText, this.Error);
		}


		public void AddCompleteEvent(SyncCompletedHandler completed, object userState)
		{
			if (completed != null)
			{
				lock (LockObject)
				{
					if (!completeHandlers.ContainsKey(completed))
					{
						completeHandlers.Add(completed, userState);
					}
				}
				// A handler added after completion is invoked once, asynchronously, with the final
				// status, so late subscribers still get the notice. If it registers in the gap
				// between CompletedFlag being set and the callbacks firing, it can be called
				// twice.
				if (CompletedFlag)
				{
					IAsyncResult r = completed.BeginInvoke(this, new SyncCompletedEventArgs(this, userState
						, this.SyncObject, this.Result, this.CompletedStatus, this.errorNumber, this.errorMessage
						, this.lastError), null, null);
				}
				OnHandleCompletedEvent(completed);
			}
		}

		public void RemoveCompleteEvent(SyncCompletedHandler value)
		{
			if (value != null)
			{
				lock (LockObject)
				{
					this.Completed -= value;
					completeHandlers.Remove(value);
				}
			}
		}

		public void FireCompletedCallbacks()
		{
			Dictionary<SyncCompletedHandler, object> baks;
			lock (LockObject)
			{
				// Handlers run on a snapshot taken under the lock and are called outside it. A
				// handler may therefore add or remove handlers without deadlock and without
				// breaking the enumeration.
				baks = new Dictionary<SyncCompletedHandler, object>(this.completeHandlers);
			}
			foreach (var item in baks)
			{
				if (item.Key != null)
				{
					item.Key(this, new SyncCompletedEventArgs(this, item.Value, this.SyncObject
						, this.Result, this.CompletedStatus, this.errorNumber, this.errorMessage
						, this.lastError));
				}
			}
		}
		#endregion

		#region Properties

		public TaskCompletedStatus CompletedStatus
		{
			get { return this.completionStatus; }
			private set
			{
				completionStatus = value;
				// Every path that sets Cancelled through this property also raises the cancel
				// flag, so IsCancelled and CompletedStatus agree.
				if (value == TaskCompletedStatus.Cancelled)
				{
					flagCancelled = true;
				}
			}
		}

		/// <summary>
		/// Result of current sync task.
		/// </summary>
		public SyncResult SyncResult
		{
			get
			{
				return SyncCompletedEventArgs.ToSyncResult(completionStatus);
			}
			set
			{
				completionStatus = SyncCompletedEventArgs.ToTaskStatus(value);
			}
		}

		/// <summary>
		/// Succeed flag of current sync task.
		/// </summary>
		public bool IsSuccess
		{
			get { return this.completionStatus == TaskCompletedStatus.Success; }
			protected set
			{
				// Setting false only turns Success or NotStart into Failure. Cancelled, Timeout
				// and similar states are kept.
				if (value)
				{
					this.completionStatus = TaskCompletedStatus.Success;
				}
				else if (this.completionStatus == TaskCompletedStatus.Success || 
					this.completionStatus == TaskCompletedStatus.NotStart)
				{
					this.completionStatus = TaskCompletedStatus.Failure;
				}
			}
		}

		/// <summary>
		/// Whether task is completed successfully?
		/// </summary>
		public bool IsSuccessCompleted
		{
			get
			{
				return this.CompletedFlag && this.completionStatus == TaskCompletedStatus.Success;
			}
		}

		/// <summary>
		/// Last ProgressPercent event.
		/// </summary>
		public int LastPercent
		{
			get { return this.percentValue; }
		}

		/// <summary>
		/// Can current sync task(be running)?
		/// </summary>
		public bool CanContinue
		{
			get { return !IsCancelled && !IsCompleted; }
		}

		/// <summary>
		/// Whether task is cancelled to run?
		/// </summary>
		public bool IsCancelled
		{
			get { return this.flagCancelled; }
			protected set { this.flagCancelled = value; }
		}

		/// <summary>
		/// Object of thread is associated.
		/// </summary>
		public object SyncObject
		{
			get { return this.syncObject; }
			protected set { this.syncObject = value; }
		}

		/// <summary>
		/// Return task result with property as "Result",
		/// which can be inherited but CAN NOT be write.
		/// </summary>
		public object UserResult
		{
			get { return this.result; }
		}

		public virtual object Result
		{
			get { return this.result; }
			set { this.result = value; }
		}

		public virtual string ErrorText
		{
			get { return errorMessage == null ? string.Empty : this.errorMessage; }
			set { this.errorMessage = value; }
		}

		public int ErrorCode
		{
			get { return this.errorNumber; }
			set { this.errorNumber = value; }
		}

		public Exception Error
		{
			get { return this.lastError; }
			protected set
			{
				this.lastError = value;
				if (value != null)
				{
					if (string.IsNullOrEmpty(this.errorMessage))
						this.errorMessage = value.Message;
				}
			}
		}

		/// <summary>
		/// Name of current sync task.
		/// </summary>
		public string Name
		{
			get { return this.info; }
			protected set { this.info = value; }
		}

		public AsyncTaskState State
		{
			get { return m_State; }
			protected set { m_State = value; }
		}

		#endregion

		#region Events




		#region public events


		/// <summary>
		/// Occurs when the increate percent of a sync task changed,
		/// the async arg provided has more info about the event.
		/// </summary>
		public event IProgressChangedEventHandler AsyncProgressChanged
		{
			add
			{
				this.asyncProgress += value;
				// New subscribers to a running task get the last known percent straight away. The
				// state is unchanged by it and the notice has no user state.
				if (!this.IsCompleted && value != null)
				{
					if (this.State == AsyncTaskState.Working)
					{
						value(this, new CancelableProgressChangedEventArgs(this.LastPercent, null));
					}
				}
			}
			remove { this.asyncProgress -= value; }
		}
		/// <summary>
		/// Fire when a sync completed.
		/// </summary>
		public event IAsyncTaskCompletedEventHandler AsyncCompleted
		{
			add
			{
				lock (LockObject)
				{
					if (!this.CompletedFlag)
					{
						this.asyncCompletedHandlers += value;
					}
					else
					{
						// The handler is stored even after completion, so a later FireCompleted
						// with a new run still reaches it. The async BeginInvoke inside the lock
						// keeps the handler off this thread.
						this.asyncCompletedHandlers += value;
						if (value != null)
						{
							IAsyncResult r = value.BeginInvoke(this, this.GetCompletedEventArgs()
								, null, null);
						}
					}
				}
				OnHandleCompletedEvent(value);
			}
			remove { this.asyncCompletedHandlers -= value; }
		}

		/// <summary>
		/// Occurs when the increate percent of a async task changed.
		/// </summary>
		public event ProgressChangedEventHandler ProgressChanged
		{
			add
			{
				onProgress += value;
				OnPersentChanged(value);
			}
			remove { this.onProgress -= value; }
		}

		/// <summary>
		/// Occurs when a async task of a SycnObject completed.
		/// </summary>
		public event SyncCompletedHandler Completed
		{
			add
			{
				onComplete += value;
				OnHandleCompletedEvent(value);
			}
			remove { this.onComplete -= value; }
		}

		/// <summary>
		/// Occurs when cancel flag is set.
		/// </summary>
		public event EventHandler Canceling;

		/// <summary>
		/// Occurs when waiting complete in a block method called.
		/// </summary>
		public event EventHandler Waiting
		{
			add
			{
				// A lock-free add: the combine is retried until no other thread has swapped the
				// delegate in between. The remove accessor below uses the same loop.
				EventHandler oldProgressHandler = m_Waiting;
				EventHandler @nextProgressHandler;
				do
				{
					@nextProgressHandler = oldProgressHandler;
					EventHandler fireHandler = (EventHandler)
									Delegate.Combine(@nextProgressHandler, value);
					oldProgressHandler = Interlocked.CompareExchange(
							ref m_Waiting, fireHandler, @nextProgressHandler);
				}
				while (oldProgressHandler != @nextProgressHandler);
			}
			remove
			{
				EventHandler oldProgressHandler = m_Waiting;
				EventHandler @nextProgressHandler;
				do
				{
					@nextProgressHandler = oldProgressHandler;
					EventHandler fireHandler = (EventHandler)
									Delegate.Remove(@nextProgressHandler, value);
					oldProgressHandler = Interlocked.CompareExchange(
							ref m_Waiting, fireHandler, @nextProgressHandler);
				}
				while (oldProgressHandler != @nextProgressHandler);
			}
		}
		/// <summary>
		/// Occurs when the State property changes.
		/// </summary>
		public event EventHandler StateChanged;

		/// <summary>
		/// Occurs when the state has changed.
		/// </summary>
		public event IAsyncTaskStepEventHandler StepChanged
		{
			add
			{
				onStepChange += value;
				// Late step subscribers receive only the stored last step, and only while the task
				// is working.
				FireLastStepEvent(value);
			}
			remove { this.onStepChange -= value; }
		}
		#endregion

		#endregion
	}

	#region WaitAsyncTask

	/// <summary>
	/// Wait for self
	/// </summary>
	public class WaitAsyncTask : BaseAsyncTask
	{
		public WaitAsyncTask() : base()
		{ }
	}
	#endregion

	#region Events
	/// <summary>
	/// Cancelable EventArg
	/// </summary>
	public class CancelableEventArgs : System.ComponentModel.CancelEventArgs, ICancelEventArgs
	{
		public CancelableEventArgs()
		{
		}
		#region ICancelEventArgs Members

		bool ICancelEventArgs.Cancel
		{
			get
			{
				return this.Cancel;
			}
			set
			{
				this.Cancel = value;
			}
		}
		#endregion
	}

	/// <summary>
	/// A EventArgs provide whether async task can be pause or cancel when Progress fire
	/// </summary>
	[ComVisible(false)]
	public class CancelableProgressChangedEventArgs : System.ComponentModel.ProgressChangedEventArgs
		, IProgressChangedEventArgs
	{
		private bool flagCancel;
		private bool flagPause;
		public CancelableProgressChangedEventArgs(int progressPercentage, object userState)
			: base(progressPercentage, userState)
		{
		}
		/// <summary>
		/// Flag to cancel task
		/// </summary>
		public bool Cancel
		{
			get { return this.flagCancel; }
			set { this.flagCancel = value; }
		}
		/// <summary>
		/// Flag to pause
		/// </summary>
		public bool Pause
		{
			get { return this.flagPause; }
			set { this.flagPause = value; }
		}

		#region IProgressChangedEventArgs Members

		int IProgressChangedEventArgs.ProgressPercentage
		{
			get { return this.ProgressPercentage; }
		}

		object IProgressChangedEventArgs.UserState
		{
			get { return this.UserState; }
		}
		#endregion
	}
	#endregion
}
