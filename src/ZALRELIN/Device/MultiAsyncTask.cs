/*
 * Runs a queue of child tasks one after another within OnWork and reports combined progress and
 * outcome. Tasks are added before the run; OnWork dequeues them, so Tasks is empty afterwards.
 * AsyncTask children are started with Run and have their completion forwarded to the item handler.
 * Other tasks are waited on with WaitTaskDone. While IsSuccess is false, each later AsyncTask
 * child is given RunWithStatus with the current failure state instead of Run.
 */
using System.Collections.Generic;
using System.Diagnostics;


namespace ZALRELIN.Device
{
	/// <summary>
	/// Uses to complete work which is broken down into a list of the other asyn tasks.
	/// </summary>
	public class MultiAsyncTask : AsyncTask, IMultiAsyncTask
	{
		#region Memebrs

		/// <summary>
		/// Counts the tasks queued when the run starts and serves as the denominator for progress.
		/// </summary>
		int m_nTasksCount;
		int m_nCompletedNumber;
		
		Queue<IAsyncTask> m_queTask;
		IAsyncTaskCompletedEventHandler m_itemCompletedHandler;
		SyncItemCompletedHandler m_syncItemCompletedHandler;
		
		SyncCompletedHandler m_syncAllCompletedHandler;
		
		#endregion

		#region Initialization

		public MultiAsyncTask( SyncCompletedHandler allComplete, object userState )
			: base( allComplete, userState )
		{
			m_queTask = new Queue<IAsyncTask>();
		}
		
		public MultiAsyncTask( SyncCompletedHandler allComplete, IAsyncTaskCompletedEventHandler itemCompleted, object userState )
			: base( allComplete, userState )
		{
			m_itemCompletedHandler = itemCompleted;
			m_queTask = new Queue<IAsyncTask>();
		}

		public MultiAsyncTask( SyncCompletedHandler allComplete1, SyncCompletedHandler allComplete2, SyncItemCompletedHandler itemCompleted, object userState )
			: base( allComplete2, userState )
		{
			m_syncAllCompletedHandler = allComplete1;
			m_syncItemCompletedHandler = itemCompleted;
			m_queTask = new Queue<IAsyncTask>();
		}

		#endregion

		/// <summary>
		/// Null tasks are ignored.
		/// </summary>
		public void Add( IAsyncTask task )
		{
			if ( task != null )
			{
				m_queTask.Enqueue( task );
			}
		}
		
		protected override bool OnWork( object workUserState )
		{
			m_nTasksCount = m_queTask.Count;
			m_nCompletedNumber = 0;
			
			while ( m_queTask.Count > 0 )
			{
				try
				{
					var task = m_queTask.Dequeue();
					task.AsyncProgressChanged += OnTaskProgress;
					
					var sub = task as AsyncTask;
					if ( sub != null )
					{
						sub.AsyncCompleted += OnItemCompleted;
						if ( !IsSuccess )
						{
							sub.RunWithStatus( IsSuccess, IsCancelled, ErrorCode, ErrorText, Error );
						}
						else
						{
							sub.Run( null );
						}
						
						// Each failing child overwrites the error fields, so after the loop they
						// hold the last failure's details.
						if ( !sub.IsSuccess )
						{
							IsSuccess = false;
							Error = sub.Error;
							_nErrorCode = sub.ErrorCode;
							ErrorText = sub.ErrorText;
						}
					}
					else
					{
						// Only the success flag is taken from such tasks; their error details are
						// not copied and their completion is not forwarded.
						if ( !WaitTaskDone( task ) )
						{
							IsSuccess = false;
						}
					}
				}
				catch ( System.Exception ex )
				{
					// An exception from one task is traced and marks the work as failed; the loop
					// goes on and the task still counts as completed.
					Trace.WriteLine( "TaskManager: Schedule work have exception>>" + ex.ToString() );
					IsSuccess = false;
				}
				
				m_nCompletedNumber++;
				// Tasks enqueued during the run can push the completed count past the snapshot.
				// For example, with 2 counted and a third added, completing it gives 3 > 2, so the
				// count becomes 3.
				if ( m_nCompletedNumber > m_nTasksCount )
				{
					m_nTasksCount = m_nCompletedNumber;
				}
			}
			
			return IsSuccess;
		}

		void OnTaskProgress( object sender, IProgressChangedEventArgs e )
		{
			int pct = System.Math.Min( 100, e.ProgressPercentage );
			// Capped child percent plus 100 per finished task, over the task count. With 4 tasks,
			// 1 done and the current child at 50, this gives (100 + 50) / 4 = 37.
			int cur = ( m_nCompletedNumber * 100 + pct ) / m_nTasksCount;
			
			OnProgress( cur );
		}
		
		protected virtual void OnItemCompleted( object sender, IAsyncTaskCompletedEventArgs e )
		{
			var handler = m_itemCompletedHandler;
			if ( handler != null )
			{
				 handler( sender, e );
			}
		}
		
		protected virtual void OnItemCompleted( object sender, SyncItemCompletedEventArgs e )
		{
			var handler = m_syncItemCompletedHandler;
			if ( handler != null )
			{
				 handler( sender, e );
			}
		}
		
		protected override void OnCompleted( SyncCompletedEventArgs e )
		{
			// The first all-complete handler runs before the base class handles completion.
			var handler = m_syncAllCompletedHandler;
			if ( handler != null )
			{
				handler( this, e );
			}
			
			base.OnCompleted( e );
		}
		
		public IAsyncTask[] Tasks
		{
			get { return m_queTask.ToArray(); }
		}
	}
}
