/*
 * Runs queued AsyncTasks one at a time on a single background thread per channel. Start enqueues a
 * task, creates the worker thread and its auto-reset event if needed, and signals the event; the
 * worker then drains the queue on each signal. Cancel empties the queue, cancelling each task, and
 * cancels the one running, while Dispose empties the queue, stops and joins the worker, and closes
 * the event.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Threading;

using ZALRELIN.Serialization;
using ZALRELIN.Device.Backup.Archive;
using ZALRELIN.Device.Backup.Serialization;

namespace ZALRELIN.Device.Backup {
	public class AsyncChannel : IDisposable {
		public AsyncChannel() : this( string.Empty ) {
		}

		public AsyncChannel( string channelName ) {
			channelName_ = channelName;
			queue_ = new TransferQueue();
		}

		public void Dispose() {
			DisposeResources( true );
		}

		protected void DisposeResources( bool disposing ) {
			// The queue is emptied first so the worker's inner loop finds nothing more to run;
			// these tasks are dropped without being cancelled, unlike in Cancel.
			queue_.Clear();

			EventWaitHandle waitHandle = waitHandle_;
			if ( thread_ != null ) {
				Thread thread = thread_;
				thread_ = null;
				// stop_ is raised before the worker is woken, so both loops in DoWork exit after
				// any task already running.
				stop_ = true;
				if ( thread.IsAlive ) {
					// 使线程退出 WaitOne
					waitHandle_.Set();
					// 等待线程退出
					thread.Join();
					// 复位，为再次启动线程做准备
					waitHandle_.Reset();
				}
				// stop_ is lowered again after the join so a later Start, which makes a new event,
				// can run a fresh worker.
				stop_ = false;
			}

			waitHandle = waitHandle_;
			if ( waitHandle != null ) {
				waitHandle_ = null;
				waitHandle.Close();
			}
		}

		public void Cancel() {
			// Holding the queue lock keeps Enqueue from adding tasks while the queue is being
			// emptied.
			lock ( queue_.SyncRoot ) {
				while ( queue_.Count > 0 ) {
					AsyncTask task = queue_.Dequeue();
					task.Cancel();
				}
			}

			EventWaitHandle waitHandle = waitHandle_;
			if ( waitHandle != null ) {
				// 使线程退出 WaitOne
				waitHandle.Set();
			}

			// The running task is cancelled last, once the queue can no longer hand the worker
			// another task.
			this.CancelWorking();
		}

		#region member method
		public void Start( AsyncTask item ) {
			queue_.Enqueue( item );
			this.StartThread();
		}
		#endregion

		#region private member method
		//创建线程(如果线程不存在或已结束的情况下)
		void StartThread() {
			// Made here on demand because DisposeResources closes the event and sets it to null.
			if ( waitHandle_ == null )
				waitHandle_ = new AutoResetEvent( false );

			// A worker that has exited is replaced by a new background thread named after the
			// channel.
			if ( thread_ == null || !thread_.IsAlive ) {
				thread_ = new Thread( new ThreadStart( DoWork ) );
				thread_.Name = channelName_;
				thread_.IsBackground = true;
				thread_.TrySetApartmentState( ApartmentState.MTA );
				thread_.Start();
			}

			// 使线程启动 WaitOne
			waitHandle_.Reset();
			waitHandle_.Set();
		}

		//线程回调函数
		private void DoWork() {
			try {
				// Each signal wakes the worker once; the inner loop then runs every queued task
				// before waiting again, checking stop_ between tasks.
				while ( ! stop_ && waitHandle_.WaitOne() ) {
					while ( !stop_ && queue_.Count > 0 ) {
						AsyncTask task = queue_.Dequeue();
						// currentTask_ lets IsWorking and CancelWorking see the running task; the
						// finally clears it even when the task throws, and the exception is only
						// traced so the loop keeps going.
						currentTask_ = task;
						try {
							task.Start( true );
						} catch ( Exception ex ) {
							System.Diagnostics.Trace.WriteLine( string.Format( "AsyncChannel::DoWork : {0}", ex.Message ) );
						} finally {
							currentTask_ = null;
						}
					}
				}
			} catch ( Exception ex ) {
				System.Diagnostics.Trace.WriteLine( string.Format( "AsyncChannel::DoWork : {0}", ex.Message ) );
			}

			// Clearing thread_ on exit tells StartThread a new worker is needed.
			thread_ = null; // 线程退出时设置标志（主线程可用于判断）
		}

		public bool IsWorking( AsyncTask item ) {
			// Reference comparison: true only while this exact task is running on the worker.
			return item == currentTask_;
		}

		public bool CancelWorking() {
			IAsyncTask task = currentTask_;
			if ( task != null ) {
				task.Cancel();
				return true;
			} else
				return false;
		}
		#endregion

		#region private member variable
		private String channelName_;
		private TransferQueue queue_;
		private Thread thread_;
		private AutoResetEvent waitHandle_;
		private IAsyncTask currentTask_;
		private bool stop_;
		#endregion

		#region properties

		public TransferQueue Queue {
			get { return queue_; }
		}
		#endregion

		public class TransferQueue : ICollection {
			public TransferQueue() {
				queue_ = new Queue();
				syncRoot_ = queue_.SyncRoot;
			}

			public void Clear() {
				lock ( syncRoot_ ) {
					Array items = queue_.ToArray();
					queue_.Clear();
				}
			}

			public object Clone() {
				lock ( syncRoot_ ) {
					return queue_.Clone();
				}
			}

			/// <summary>
			/// Rebuilds the queue in order without obj; every matching reference is removed and the
			/// result says whether any was found.
			/// </summary>
			public bool Remove( AsyncTask obj ) {
				bool result = false;
				lock ( syncRoot_ ) {
					Queue newQueue = new Queue();
					while ( queue_.Count > 0 ) {
						object item = queue_.Dequeue();
						if ( item != obj )
							newQueue.Enqueue( item );
						else
							result = true;
					}
					// syncRoot_ still guards the new queue, since every member locks the stored
					// object, not the new queue's own SyncRoot.
					queue_ = newQueue;
				}
				return result;
			}

			public bool Contains( AsyncTask obj ) {
				lock ( syncRoot_ ) {
					return queue_.Contains( obj );
				}
			}

			public AsyncTask Dequeue() {
				lock ( syncRoot_ ) {
					return (AsyncTask)queue_.Dequeue();
				}
			}

			public void Enqueue( AsyncTask obj ) {
				lock ( syncRoot_ ) {
					queue_.Enqueue( obj );
				}
			}

			public AsyncTask Peek() {
				lock ( syncRoot_ ) {
					return (AsyncTask)queue_.Peek();
				}
			}

			public void CopyTo( Array array, int index ) {
				lock ( syncRoot_ ) {
					queue_.CopyTo( array, index );
				}
			}

			public IEnumerator GetEnumerator() {
				lock ( syncRoot_ ) {
					return queue_.GetEnumerator();
				}
			}

			public int Count {
				get {
					lock ( syncRoot_ ) {
						return queue_.Count;
					}
				}
			}

			public bool IsSynchronized {
				// True because every member takes syncRoot_.
				get { return true; }
			}

			public object SyncRoot {
				get { return syncRoot_; }
			}

			private Queue queue_;
			private object syncRoot_;
		}
	}
}
