/*
 * Waits on a group of tasks together and reduces their outcomes by one of three rules. All waits
 * for every task and fails if any did not complete successfully. OneSuccess and OneFailure finish
 * on the first task to complete. With a designated task, OneSuccess succeeds only if that first
 * task is the designated one and succeeded. OneFailure succeeds only if the first task is any
 * other one that succeeded. Disposing cancels every task and drops the list.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Works in parallel for a group of task arrays at the same time
	/// </summary>
	public class ParallelAsyncTask : AsyncTask, IMultiAsyncTask
	{
		public enum ParallelResult : int
		{
			All,
			
			OneSuccess,
			
			OneFailure,
		}
		
		#region Members
		
		List<IAsyncTask> m_listTask;
		
		ParallelResult m_enParResult;
		IAsyncTask m_oneTask;
		
		IAsyncTask m_completedTask;
		object _result;
		#endregion

		#region Initialization

		public ParallelAsyncTask( IAsyncTask[] tasks, ParallelResult parallelResult, IAsyncTask oneTask, SyncCompletedHandler completed, object userState )
			: base( completed, userState )
		{
			// A null array gives an empty list.
			if ( tasks != null )
			{
				m_listTask = new List<IAsyncTask>( tasks );
			}
			else
			{
				m_listTask = new List<IAsyncTask>();
			}
			
			m_enParResult = parallelResult;
			m_oneTask = oneTask;
		}

		#endregion

		protected override void Dispose( bool disposing )
		{
			foreach ( var task in m_listTask )
			{
				task.Cancel();
			}
			
			// The list is null from here on, so no other member should be called after disposal.
			m_listTask = null;
			
			base.Dispose( disposing );
		}
		
		public void Add( IAsyncTask task )
		{
			m_listTask.Add( task );
		}
		
		protected override bool OnWork( object workUserState )
		{
			return WaitDone();
		}

		public override bool WaitDone( int millisecondsTimeout )
		{
			if ( m_enParResult == ParallelResult.All )
			{
				bool bSuccess = WaitAll( m_listTask.ToArray(), millisecondsTimeout );
				// When the wait times out, nothing is completed and the current status is
				// returned.
				if ( bSuccess )
				{
					foreach ( var task in m_listTask )
					{
						if ( !task.IsSuccessCompleted )
						{
							IsSuccess = false;
						}
					}
				
					DoComplete();
				}
			}
			else
			{
				var task = WaitAny( m_listTask.ToArray(), millisecondsTimeout );
				if ( task != null )
				{
					m_completedTask = task;
					
					bool bSuccess = task.IsSuccessCompleted;
					
					if ( m_oneTask != null )
					{
						if ( m_enParResult == ParallelResult.OneSuccess )
						{
							// With a designated task X, a successful first task Y gives false
							// under OneSuccess and true under OneFailure.
							bSuccess &= ( task == m_oneTask );
						}
						else
						{
							bSuccess &= ( task != m_oneTask );
						}
					}
					
					if ( task != null )
					{
						// On failure the first task's error details are copied; on a success that
						// is not cancelled, its result is kept for Result.
						var arg = task.WaitResult( -1 );
						if ( !bSuccess )
						{
							if ( arg != null )
							{
								_strErrorText = arg.ErrorText;
								_nErrorCode = arg.ErrorCode;
								Error = arg.Error;
							}
						}
						else if ( !arg.Cancelled )
						{
							_result = arg.Result;
						}
					}
					
					DoComplete( bSuccess );
				}
				else if ( millisecondsTimeout == -1 )
				{
					// Only an unbounded wait that yields no task completes as a failure. With a
					// finite timeout nothing completes, so the caller may wait again.
					DoComplete( false );
				}
			}
			
			return IsSuccessCompleted;
		}

		public override object Result
		{
			get
			{
				// Once a first task has been picked, its result is returned, which is null if it
				// failed.
				if ( m_completedTask != null )
				{
					return _result;
				}
				return base.Result;
			}
		}

		public System.Collections.Generic.IList<IAsyncTask> Tasks
		{
			// This returns the live list, while the interface version returns a copy.
			get { return m_listTask; }
		}
		
		IAsyncTask[] IMultiAsyncTask.Tasks
		{
			get { return m_listTask.ToArray(); }
		}
	}
}
