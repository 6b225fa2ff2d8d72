using System.Threading;

namespace ZALRELIN.Device
{
	/// <summary>
	/// Task Schedule that works only one task at a time
	/// </summary>
	public class SingleAsyncTaskScheduler : IAsyncTaskScheduler
	{
		#region Members

		System.Collections.Generic.Queue<ISchedulableAsyncTask> _queTask;
		
		private object _scheduleLocked = new object();
		
		/// <summary>
		/// Task being scheduled
		/// </summary>
		ISchedulableAsyncTask _schedulingTask;
		
		volatile int _suspeningCount;
		
		volatile bool _belowStarted;
		
		volatile bool _threadStarting;

		#endregion
		
		public SingleAsyncTaskScheduler()
		{			
		}
		
		public void Clear()
		{
			System.Threading.Monitor.Enter ( _scheduleLocked );
			
			try
			{
				if ( _queTask != null && _queTask.Count > 0 )
				{
					_queTask.Clear();
				}
				
				if ( _schedulingTask != null )
				{
					_schedulingTask.Cancel();
				}
			}
			finally
			{
				System.Threading.Monitor.Exit ( _scheduleLocked );
			}
		}

		/// <summary>
		/// Suspend the scheduling
		/// </summary>
		public void Suspend()
		{
			// Suspend calls nest; scheduling restarts only when each one is matched by Resume and
			// the count reaches zero.
			_suspeningCount++;
		}
		
		/// <summary>
		/// Start schedule if no schedule is currently active
		/// </summary>
		public bool Resume()
		{
			_suspeningCount--;
			if ( _suspeningCount == 0 )
			{
				return StartSchedule( false );
			}
			return false;
		}
		
		public void CancelWorking()
		{
			System.Threading.Monitor.Enter ( _scheduleLocked );
			
			try
			{				
				if ( _schedulingTask != null )
				{
					_schedulingTask.Cancel();
				}
			}
			finally
			{
				System.Threading.Monitor.Exit ( _scheduleLocked );
			}
		}

		public bool Add( ISchedulableAsyncTask task )
		{
			bool bRet = false;
			
			if ( !task.IsCancelled )
			{
				System.Threading.Monitor.Enter ( _scheduleLocked );
				
				try
				{
					// The task may refuse the scheduler; then it is not queued and false is
					// returned.
					if ( task.AddToSchedule( this ) )
					{
						if ( _queTask == null )
						{
							_queTask = new System.Collections.Generic.Queue<ISchedulableAsyncTask> ();
						}
						
						_queTask.Enqueue ( task );
						
						bRet = true;
					}
				}
				finally
				{
					System.Threading.Monitor.Exit ( _scheduleLocked );
				}
			}
			
			return bRet;
		}
		
		public bool Remove( ISchedulableAsyncTask task )
		{
			bool bRet = false;
			
			System.Threading.Monitor.Enter ( _scheduleLocked );
				
			try
			{
				if ( _queTask != null && _queTask.Count > 0 )
				{					
					if ( _queTask.Count > 0 )
					{
						// Queue has no remove, so it is rebuilt without the task; every
						// reference-equal copy is dropped.
						var tasks = _queTask.ToArray();
						_queTask.Clear();
						
						foreach ( var t in tasks )
						{
							if ( ( object )t != ( object )task )
							{
								_queTask.Enqueue( t );
							}
						}
						
						// True only if at least one entry was taken out.
						bRet = tasks.Length > _queTask.Count;
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit ( _scheduleLocked );
			}
			
			return bRet;
		}
		
		public T Find<T>( System.Predicate<T> pred ) where T:class, ISchedulableAsyncTask
		{
			System.Threading.Monitor.Enter ( _scheduleLocked );
				
			try
			{
				// The running task is checked before the queued ones, so it wins when both match.
				var pst = _schedulingTask as T;
				
				if ( pst != null )
				{
					if ( pred( pst ) )
					{
						return pst;
					}
				}
				
				if ( _queTask != null )
				{
					foreach ( var t in _queTask )
					{
						var tt = t as T;
						// Queued tasks not of type T are skipped, as the running one is.
						if ( tt != null && pred( tt ) )
						{
							return tt;
						}
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit ( _scheduleLocked );
			}
			
			return null;
		}

		public bool Start( ISchedulableAsyncTask task )
		{			
			bool bSuccess = Add( task );
			
			if ( bSuccess && _suspeningCount == 0 )
			{
				StartSchedule( false );
			}
			
			return bSuccess;
		}
		
		private void _QueueUserWorkItem( bool runSynchronously )
		{
            // Guards against queueing a second thread-pool callback while one is pending.
            if (!_belowStarted)
            {
                _belowStarted = true;
                
                ThreadPool.QueueUserWorkItem(new WaitCallback(_TaskSchedule), runSynchronously);
            }
		}
		
		private void _TaskSchedule( object state )
		{
			_belowStarted = false;
			// Only one loop drains the queue at a time; a second caller returns at once and leaves
			// the work to the running loop. The flag is tested and taken under the lock.
			System.Threading.Monitor.Enter ( _scheduleLocked );

			try
			{
				if ( _threadStarting || _suspeningCount != 0 )
				{
					return;
				}

				_threadStarting = true;
			}
			finally
			{
				System.Threading.Monitor.Exit ( _scheduleLocked );
			}

			try
			{			
				while(true)
				{
					ISchedulableAsyncTask task = null;
				
					System.Threading.Monitor.Enter ( _scheduleLocked );
				
					try
					{
						if ( _queTask != null && _queTask.Count > 0 )
						{
							// The lock is held only while dequeuing, so the task runs without it
							// and others can add or remove meanwhile.
							task = _queTask.Dequeue ();
						}
						else
						{
							break;
						}
					}
					finally
					{
						System.Threading.Monitor.Exit ( _scheduleLocked );
					}

					if ( task != null )
					{
						// Tasks cancelled while queued are dropped without being started.
						if ( !task.IsCancelled  )
						{
							// Recorded so Clear and CancelWorking can cancel the task that is
							// running now.
							_schedulingTask = task;
							
							task.StartByScheduler( this, true );
							
							_schedulingTask = null;
						}
					}
				}
			}
			finally
			{
				_threadStarting = false;
			}
			// A task added after the queue was found empty, whose own call returned while the flag
			// was still set, is picked up here.
			StartSchedule( false );
		}
		
		/// <summary>
		/// Start schedule if there are some tasks not being scheduled
		/// </summary>
		/// <returns>
		/// A <see cref="System.Boolean"/> which indicates whether the schedule has indeed started
		/// </returns>
		public bool StartSchedule( bool synchronous )
		{
			// Does nothing and returns false when the queue is empty.
			bool bSuccess = _queTask != null && _queTask.Count > 0;
            
			if ( bSuccess )
			{
				if ( synchronous )
				{
					_TaskSchedule( null );
				}
				else
				{
					_QueueUserWorkItem( synchronous );
				}
			}
			
			return bSuccess;
		}
		
		public void OnTaskCompleted(ISchedulableAsyncTask task)
		{			
			// Completion of one task starts draining again, unless a loop is already running.
			_TaskSchedule( null );
		}
	}
}
