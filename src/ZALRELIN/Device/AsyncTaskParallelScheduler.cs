/*
 * Queues schedulable async tasks and runs no more than a configured number of them at once. Add
 * and Start put a task in the queue only after the task accepts this scheduler through
 * AddToSchedule. StartSchedule then moves tasks from the queue into the working list until the
 * limit is reached. When a task reports completion through OnTaskCompleted, it leaves the working
 * list and StartSchedule runs again to fill the freed slot. Suspend and Resume keep a nesting
 * counter, and scheduling happens only while that counter is zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace ZALRELIN.Device {
    public class AsyncTaskParallelScheduler : IParallelAsyncTaskScheduler, IAsyncTaskScheduler {

        /// <summary>
        /// With a limit of zero or less, StartSchedule starts nothing, because its loop runs only
        /// while the working count is below the limit.
        /// </summary>
        public AsyncTaskParallelScheduler( int maxParallelTaskCount ) {
            this._maxParallelTaskCount = maxParallelTaskCount;
        }

        // IParallelAsyncTaskScheduler members:

        public void Clear() {
            // Queued tasks are dropped without being cancelled, while working tasks are only asked
            // to cancel and stay in the working list.
            lock( this._atomicLock ) {
                if( this._queuedTasks != null ) {
                    if( this._queuedTasks.Count > 0 ) {
                        this._queuedTasks.Clear();
                    }
                }
                if( this._workingTasks != null ) {
                    foreach( ISchedulableAsyncTask subtask in this._workingTasks ) {
                        subtask.Cancel();
                    }
                }
            }
        }
        public void Suspend() {
            // Calls nest, and each Suspend needs a matching Resume before scheduling starts again.
            this._suspendRequestCount++;
        }
        public bool Resume() {
            this._suspendRequestCount--;

            // For example, two Suspend calls and then one Resume leave the count at 1, so nothing
            // starts; the second Resume brings it to 0 and schedules. This passes false, so the
            // result is always false.
            if( this._suspendRequestCount == 0 ) {
                return this.StartSchedule( false );
            }
            return false;
        }
        public void CancelWorking() {
            lock( this._atomicLock ) {
                if( this._workingTasks == null ) {
                    return;
                }
                foreach( ISchedulableAsyncTask task in this._workingTasks ) {
                    task.Cancel();
                }
            }
        }
        /// <summary>
        /// Add only enqueues and does not schedule, so queued tasks wait for a later Start, Resume
        /// or completion. Unlike Start, it does not check for duplicates.
        /// </summary>
        public bool Add( ISchedulableAsyncTask task ) {
            bool result = false;

            if( !task.IsCancelled ) {
                lock( this._atomicLock ) {
                    if( task.AddToSchedule( this ) ) {
                        if( this._queuedTasks == null ) {
                            this._queuedTasks = new Queue<ISchedulableAsyncTask>();
                        }
                        this._queuedTasks.Enqueue( task );
                        result = true;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Remove touches only the queue, never working tasks, and rebuilds it without the target
        /// while keeping the order of the rest.
        /// </summary>
        public bool Remove( ISchedulableAsyncTask task ) {
            bool result = false;

            lock( this._atomicLock ) {
                if( this._queuedTasks != null ) {
                    if( this._queuedTasks.Count > 0 ) {
                        ISchedulableAsyncTask[] tasks = this._queuedTasks.ToArray();

                        this._queuedTasks.Clear();
                        foreach( ISchedulableAsyncTask subtask in tasks ) {
                            if( subtask != task ) {
                                this._queuedTasks.Enqueue( subtask );
                            }
                        }
                        // For example, three queued tasks with the target among them become two,
                        // so the result is true.
                        result = tasks.Length > this._queuedTasks.Count;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Working tasks are searched before queued ones, and the first match wins.
        /// </summary>
        public T Find<T>( Predicate<T> pred ) where T : class, ISchedulableAsyncTask {
            lock( this._atomicLock ) {
                if( this._workingTasks != null ) {
                    foreach( ISchedulableAsyncTask subtask in this._workingTasks ) {
                        var target = subtask as T;

                        // Tasks that are not a T are skipped; the predicate sees only T's.
                        if( target != null && pred( target ) ) {
                            return target;
                        }
                    }
                }
                if( this._queuedTasks != null ) {
                    foreach( ISchedulableAsyncTask subtask in this._queuedTasks ) {
                        var target = subtask as T;

                        if( target != null && pred( target ) ) {
                            return target;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Scheduling is attempted even when AddToSchedule refuses the task, so this also starts
        /// anything already waiting in the queue.
        /// </summary>
        public  bool Start( ISchedulableAsyncTask task ) {
            bool result = false;

            if( !task.IsCancelled ) {
                lock( this._atomicLock ) {
                    if( task.AddToSchedule( this ) ) {
                        if( this._queuedTasks == null ) {
                            this._queuedTasks = new Queue<ISchedulableAsyncTask>();
                        }
                        if( task != null ) {
                            if( !this._queuedTasks.Contains( task ) ) {
                                this._queuedTasks.Enqueue( task );
                            }
                        }
                    }
                    // Start returns true only when a synchronous start succeeds, and StartSchedule
                    // is called here with false.
                    if( this._suspendRequestCount == 0 ) {
                        result = this.StartSchedule( false );
                    }
                }
            }
            return result;
        }
        public bool StartSchedule( bool synchronous ) {
            bool result = false;

            // This guard stops reentry: a task that completes during StartByScheduler calls
            // OnTaskCompleted on the same thread, and the lock is reentrant. That nested
            // StartSchedule returns at once, and the outer loop fills the slot instead.
            if( this._procedure || this._suspendRequestCount != 0 ) {
                return false;
            }

            lock( this._atomicLock ) {
                this._procedure = true;
                try {
                    if( this._workingTasks == null ) {
                        this._workingTasks = new List<ISchedulableAsyncTask>();
                    }

                    // A synchronous start is honoured only with a limit of 1; with a limit of 2,
                    // for example, the flag becomes false.
                    synchronous &= this._maxParallelTaskCount == 1;
                    while( this._workingTaskCount < this._maxParallelTaskCount ) {
                        ISchedulableAsyncTask task = null;
                        if( this._queuedTasks != null ) {
                            if( this._queuedTasks.Count > 0 ) {
                                task = this._queuedTasks.Dequeue();
                            }
                        }
                        if( task == null ) {
                            break;
                        }

                        // Cancelled tasks leave the queue without using a slot.
                        if( task.IsCancelled ) {
                            continue;
                        }

                        // The task is counted before it starts, so a completion that arrives
                        // during the start finds it in the list and decrements a count that was
                        // already raised.
                        this._workingTasks.Add( task );
                        Interlocked.Increment( ref this._workingTaskCount );

                        if( task.StartByScheduler( this, synchronous ) ) {
                            if( synchronous ) {
                                result = true;
                            }
                        }
                    }
                }
                finally {
                    this._procedure = false;
                }
            }
            return result;
        }


        // IAsyncTaskScheduler members:

        void IAsyncTaskScheduler.OnTaskCompleted( ISchedulableAsyncTask subtask ) {
            lock( this._atomicLock ) {
                if( this._workingTasks != null ) {
                    this._workingTasks.Remove( subtask );
                }
                Interlocked.Decrement( ref this._workingTaskCount );
            }

            // This runs outside the lock to refill the slot this task freed.
            this.StartSchedule( false );
        }


        // IParallelAsyncTaskScheduler members:

        public int MaxParallelTaskCount {
            get {
                return this._maxParallelTaskCount;
            }
            set {
                // Only 1 through 99 are accepted.
                if( value <= 0 || 100 <= value ) {
                    throw new ArgumentOutOfRangeException(@"_Invalid parallel count.");
                }
                if( value != this._maxParallelTaskCount ) {
                    Interlocked.Exchange( ref this._maxParallelTaskCount, value );

                    // Raising the limit starts queued tasks right away, while lowering it does not
                    // stop tasks that are already working.
                    this.StartSchedule( false );
                }
            }
        }
        public int WorkingTaskCount {
            get {
                return this._workingTaskCount;
            }
        }


        // Variables:

        private int _maxParallelTaskCount;
        private Queue<ISchedulableAsyncTask> _queuedTasks;

        private List<ISchedulableAsyncTask> _workingTasks;
        /// <summary>
        /// This count is kept apart from the list and read without the lock by WorkingTaskCount.
        /// </summary>
        private int _workingTaskCount;
        private int _suspendRequestCount;
        /// <summary>
        /// This is true only while StartSchedule is filling slots.
        /// </summary>
        private bool _procedure;
        private object _atomicLock = new object();

    } // class AsyncTaskParallelScheduler
} // namespace ZALRELIN.Device
