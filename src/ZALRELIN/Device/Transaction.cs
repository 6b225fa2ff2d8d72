/*
 * Collects AsyncTask objects in a queue, tags each with the current nesting depth, and runs them
 * together as one batch. Begin raises the depth and Commit lowers it. While the depth stays above
 * zero, callers get a deferred task that runs only after the next batch is committed, or at once
 * when a commit finds nothing pending. When the depth reaches zero, the pending entries move into
 * a CommitBatch on _PreCommitTasks, and a task is started whose work, _Commit, raises Commiting,
 * runs each entry through RunWithStatus, raises Commited and then runs the deferred task. Rollback
 * cancels scheduled work and drops entries at the current depth or deeper. _SyncCommit guards the
 * depth and commit-task fields, _Tasks.SyncRoot guards the queue, and _SyncCommitTasks guards the
 * snapshot of the running batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Common;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 트랜잭션을 관리하는 개체를 정의합니다.
    /// AsyncTask에서 쌓인 작업들을 WaitCommit등으로 일괄 처리하도록 합니다.
    /// </summary>
    public class Transaction
    {
        /// <summary>
        /// Nesting depth of open transactions; AddTask records it as each entry's level, and commit
        /// happens only when it is back to zero.
        /// </summary>
        int _Transactions = 0;
        /// <summary>
        /// Pending TaskEntry items. It is always locked through its own SyncRoot, and RemoveTask
        /// rebuilds it in place, so the same instance is always guarded.
        /// </summary>
        Queue _Tasks;
        /// <summary>
        /// Batches waiting for _Commit, in first-in first-out order; created on first use in
        /// OnWaitCommitTaskStart.
        /// </summary>
        Queue _PreCommitTasks = null;
        object _SyncCommitTasks = new object();
        object _SyncCommit = new object();
        /// <summary>
        /// Entries of the batch that _Commit is running; non-null only between the Commiting and
        /// Commited events.
        /// </summary>
        object[] _CommitingTasks = null;
        /// <summary>
        /// Task whose work is _Commit; reused by later commits until it starts, and reset to null
        /// by _Commit when it finishes.
        /// </summary>
        AsyncTask _WaitCommitTask = null;
        Timer _WaitCommitTaskStartTimer = null;
        /// <summary>
        /// Deferred task handed out while a transaction is open; AutoStart is off, so it runs only
        /// through Run, either after a batch or on a commit with nothing pending.
        /// </summary>
        AsyncTask _CommitTask = null;
        /// <summary>
        /// True while an AddTaskDelayCommit commit is scheduled; AsyncStartExecute clears it, so
        /// only one scheduled commit fires.
        /// </summary>
        bool _IsAddedCommitTaskDelay = false;
        DelayExecutionHelper _CommitDelay = null;

        public Transaction()
        {
            _Tasks = new Queue();            
        }

        /// <summary>
        /// Returns the new depth, for example 1 for the first Begin and 2 for a nested one.
        /// </summary>
        public int Begin()
        {
            lock (_SyncCommit)
            {
                return ++_Transactions;
            }
        }

        /// <summary>
        /// Cancels any scheduled commit and deferred task first, then drops the entries of the
        /// current level. For example, at depth 2 with entries at levels 1 and 2, only the level-1
        /// entry remains and the depth becomes 1.
        /// </summary>
        public void Rollback()
        {
            AsyncTask task = _WaitCommitTask;
            if (task != null)
            {
                task.Cancel();
            }
            task = _CommitTask;
            if (task != null)
            {
                task.Cancel();
            }

            lock (_SyncCommit)
            {
                ClearTask(_Transactions);
                --_Transactions;
            }
        }

        /// <summary>
        /// Passing -1 closes the innermost level without discarding any entries.
        /// </summary>
        public IAsyncTask Commit(SyncCompletedHandler callback, object userState)
        {
            return Commit(-1, callback, userState);
        }

        /// <summary>
        /// With a negative level, the current depth is closed. With level 2 at depth 3, entries at
        /// levels 2 and 3 are dropped, the depth is set to 2 and then decremented to 1, so the
        /// deferred task is returned. A level equal to or above the depth throws.
        /// </summary>
        IAsyncTask Commit(int level, SyncCompletedHandler completed, object userState)
        {
            lock (_SyncCommit)
            {
                if (level < 0)
                {
                    // 강제로 Commit을 실행합니다.
                    level = _Transactions;
                }
                else
                {
                    // 등록된 모든 Transaction을 롤백합니다.
                    // 레벨 일치 하였을 경우만 예외
                    ClearTask(level);
                    if (_Transactions > level)
                    {
                        _Transactions = level;
                    }
                    else
                    {
                        throw new ArgumentOutOfRangeException(SR.Exception_InvalidCommitDepth);
                    }

                }

                --_Transactions;
                // Called after the decrement, so only the commit that brings the depth to 0
                // actually runs the batch; nested commits get the deferred task.
                return WaitCommit(completed, userState, 0);                
            }
        }

        /// <summary>
        /// 있는 정보로 처리 시도 합니다.
        /// </summary>
        IAsyncTask Commit(SyncCompletedHandler completed, object userState, int dueTime)
        {
            // Monitor locks are reentrant, so this lock is fine when reached from inside the other
            // Commit overload, which already holds _SyncCommit.
            lock (_SyncCommit)
            {
                if (_Tasks.Count > 0)
                {
                    // A commit task that has not started yet is shared by later calls, which all
                    // get the same task back; a new one is made only after the previous one has
                    // started.
                    if (_WaitCommitTask == null || _WaitCommitTask.IsStarted)
                    {
                        _WaitCommitTask = new AsyncTask(SR.Operation_Transaction, _Commit, null, completed, userState);
                    }

                    if (_WaitCommitTaskStartTimer != null)
                    {
                        _WaitCommitTaskStartTimer.Dispose();
                        _WaitCommitTaskStartTimer = null;
                    }
                    // A period of -1 makes the timer fire once; a new call replaces any pending
                    // timer, which restarts the delay. The shown callers always pass 0.
                    if (dueTime > 0)
                    {
                        _WaitCommitTaskStartTimer = new Timer(OnWaitCommitTaskStart, _WaitCommitTask, dueTime, -1);
                    }
                    else
                    {
                        OnWaitCommitTaskStart(_WaitCommitTask);
                    }

                    return _WaitCommitTask;
                }
                else
                {
                    // Nothing is pending, so a deferred task from nested levels is run and
                    // released here, or its waiters would never finish.
                    if (_CommitTask != null)
                    {
                        _CommitTask.Run(null);
                        _CommitTask.Dispose();
                        _CommitTask = null;
                    }
                    // Callers always receive a started IAsyncTask, even when there was nothing to
                    // commit.
                    DummyAsyncTask task = new DummyAsyncTask(true, string.Empty, completed, userState);
                    task.Start();

                    return task;
                }
            }
        }

        /// <summary>
        /// Runs either directly or from the one-shot timer, where state is the task captured when
        /// the timer was made.
        /// </summary>
        void OnWaitCommitTaskStart(object state)
        {
            lock (_SyncCommit)
            {
                System.Threading.Timer timer = _WaitCommitTaskStartTimer;
                if (timer != null)
                {
                    _WaitCommitTaskStartTimer.Dispose();
                }
                _WaitCommitTaskStartTimer = null;


                if (_PreCommitTasks == null)
                {
                    _PreCommitTasks = new Queue();
                }

                Queue tasks = null;
                // The pending entries are copied and the queue is cleared in one locked step, so a
                // task added afterwards goes into the next batch.
                lock (_Tasks.SyncRoot)
                {
                    if (_Tasks.Count > 0)
                    {
                        tasks = new Queue(_Tasks);
                        _Tasks.Clear();
                    }
                }

                // The deferred task is paired with this batch and cleared, so _Commit runs it
                // after exactly this batch. The task is started after the lock is released, even
                // when no batch was queued.
                if (tasks != null)
                {
                    lock (_PreCommitTasks.SyncRoot)
                    {
                        _PreCommitTasks.Enqueue(new CommitBatch(tasks, _CommitTask));
                        _CommitTask = null;
                    }
                }
            }

            ((AsyncTask)state).Start();
        }

        /// <summary>
        /// At depth 0 this commits immediately; inside a transaction it returns the deferred task.
        /// </summary>
        public IAsyncTask WaitCommit(SyncCompletedHandler callback, object userState)
        {
            return WaitCommit(callback, userState, 0);
        }
        IAsyncTask WaitCommit(SyncCompletedHandler completed, object userState, int dueTime)
        {
            if (_Transactions == 0)
            {
                return Commit(completed, userState, dueTime);
            }
            else
            {
                // One deferred task is shared by every caller until it completes.
                if (_CommitTask == null || _CommitTask.IsCompleted)
                {
                    _CommitTask = new AsyncTask(completed, userState);
                    _CommitTask.AutoStart = false;
                }

                return _CommitTask;
            }
        }

        /// <summary>
        /// Does not wait: it returns the scheduled commit task for the caller to wait on, or null
        /// once _Commit has reset the field.
        /// </summary>
        public IAsyncTask WaitCommitTaskDone(SyncCompletedHandler callback, object userState)
        {
            lock (_SyncCommit)
            {
                if (_WaitCommitTask != null)
                {
                    return _WaitCommitTask;
                }
            }
            return null;
        }

        /// <summary>
        /// The work of the commit task takes one batch from the head of _PreCommitTasks. The result
        /// is false if Commiting returned false or any entry returned false; for example, entries
        /// returning true, false, true give false.
        /// </summary>
        bool _Commit(AsyncTask task, object userState)
        {
            bool ret = true;
            CommitBatch preInfo = null;
            // The shown code starts this task only from OnWaitCommitTaskStart, which creates
            // _PreCommitTasks first.
            lock (_PreCommitTasks.SyncRoot)
            {
                if (_PreCommitTasks.Count > 0)
                {
                    preInfo = (CommitBatch)_PreCommitTasks.Dequeue();
                }
            }

            if (preInfo != null)
            {
                Queue tasks = preInfo.tasks;
                bool cancelled = false;
                lock (_SyncCommitTasks)
                {
                    _CommitingTasks = tasks.ToArray();
                    // The Commiting result, held in cancelled, is passed on to every entry and
                    // also starts the overall result.
                    cancelled = _OnCommiting(task, userState);
                    ret = cancelled;
                }


                try
                {                    
                    while (tasks.Count > 0)
                    {
                        TaskEntry tinfo = (TaskEntry)tasks.Dequeue();

                        // Each entry gets the Commiting result together with the commit task's
                        // cancel flag and error details; &= does not stop early, so every entry
                        // still runs after one fails.
                        ret &= tinfo.task.RunWithStatus(cancelled, task.IsCancelled, task.ErrorCode, task.ErrorText, task.Error);
                    }
                }
                finally
                {
                    // Commited and the deferred task run even when an entry throws. The Commited
                    // result is ignored.
                    _OnCommited(task, userState);
                    lock (_SyncCommitTasks)
                    {
                        _CommitingTasks = null;
                    }
                    if (preInfo.waitTask != null)
                    {
                        preInfo.waitTask.Run(task);
                        preInfo.waitTask.Dispose();
                        preInfo.waitTask = null;
                    }
                }
            }

            // Clearing this lets the next Commit create a fresh commit task.
            lock (_SyncCommit)
            {
                _WaitCommitTask = null;
            }

            return ret;
        }

        /// <summary>
        /// With no subscribers the result is true; with several, a multicast delegate returns the
        /// last subscriber's value.
        /// </summary>
        bool _OnCommiting(AsyncTask task, object userState)
        {
            bool ret = true;
            AsyncTaskWorkCallback handler = Commiting;
            if (handler != null)
            {
                ret = handler(task, userState);
            }

            return ret;
        }

        bool _OnCommited(AsyncTask task, object userState)
        {
            bool ret = true;
            AsyncTaskWorkCallback handler = Commited;
            if (handler != null)
            {
                ret = handler(task, userState);
            }

            return ret;
        }

        /// <summary>
        /// Null is ignored. The entry is tagged with the current depth, which Rollback and
        /// ClearTask(level) use to decide what to drop; the Canceling hook removes the task again
        /// if it is cancelled before commit.
        /// </summary>
        public void AddTask(AsyncTask task)
        {
            if (task != null)
            {
                lock (_Tasks.SyncRoot)
                {
                    task.StartWaiting();
                    task.Canceling += new EventHandler(_Task_Canceling);
                    _Tasks.Enqueue(new TaskEntry(_Transactions, task));
                }
            }
        }

        /// <summary>
        /// 태스크 눈에 보이게 추가를 하고, 커밋을 Idle로 연기 합니다.
        /// </summary>
        /// <param name="task"></param>
        public void AddTaskDelayCommit(AsyncTask task)
        {
            AddTask(task);

            if (task != null)
            {                
                // With a SynchronizationContext, the commit is posted to it, or runs earlier if
                // the task raises Waiting while the flag is still set. Without one, a
                // DelayExecutionHelper with 500 is used, and later calls call ContinueDelay on it
                // instead of making another.
                SynchronizationContext sync = SynchronizationContext.Current;
                if (sync != null)
                {
                    if (_IsAddedCommitTaskDelay == false)
                    {
                        // Removing before adding keeps a single task_Waiting subscription on the
                        // task.
                        task.Waiting -= new EventHandler(task_Waiting);
                        task.Waiting += new EventHandler(task_Waiting);
                        _IsAddedCommitTaskDelay = true;
                        sync.Post(AsyncStartExecute, null);
                    }
                }
                else
                {
                    if (_CommitDelay != null)
                    {
                        _CommitDelay.ContinueDelay();
                    }
                    else
                    {
                        _IsAddedCommitTaskDelay = true;
                        _CommitDelay = new DelayExecutionHelper(500, AsyncStartExecute, null);
                    }
                }
            }
        }

        /// <summary>
        /// The flag makes the posted callback and this handler commit only once between them.
        /// </summary>
        void task_Waiting(object sender, EventArgs e)
        {
            if (_IsAddedCommitTaskDelay)
            {
                AsyncStartExecute(null);
            }
        }

        /// <summary>
        /// The task is queued before WaitCommit, so at depth 0 it is part of the batch that starts
        /// here.
        /// </summary>
        public IAsyncTask AddAndWaitCommit(AsyncTask task, SyncCompletedHandler completed, object userState)
        {
            AddTask(task);
            return WaitCommit(completed, userState, 0);
        }

        /// <summary>
        /// Inside an open transaction nothing is committed; the entries stay queued for the outer
        /// Commit.
        /// </summary>
        void AsyncStartExecute(object state)
        {
            _CommitDelay = null;
            _IsAddedCommitTaskDelay = false;
            if (_Transactions == 0)
            {
                Commit(null, null, 0);
            }
        }

        /// <summary>
        /// Once a commit task has started, its entries are already in a batch, so a cancelled task
        /// stays there and is not removed from the queue.
        /// </summary>
        void _Task_Canceling(object sender, EventArgs e)
        {
            // task의 것만 제거한다.
            if (_WaitCommitTask == null || _WaitCommitTask.IsStarted == false)
            {
                AsyncTask task = sender as AsyncTask;
                if (task != null)
                {
                    RemoveTask(task);
                }
            }
        }

        /// <summary>
        /// task를 제거합니다.
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        public bool RemoveTask(AsyncTask task)
        {
            // Rebuilds the queue in place, keeping order and removing every entry for the task;
            // returns true if at least one was removed.
            bool ret = false;
            lock (_Tasks.SyncRoot)
            {
                Queue tasks = new Queue();
                while (_Tasks.Count > 0)
                {
                    object o = _Tasks.Dequeue();
                    TaskEntry info = o as TaskEntry;
                    if (info == null || info.task != task)
                    {
                        tasks.Enqueue(o);
                    }
                    else
                    {
                        ret = true;
                    }
                }

                while (tasks.Count > 0)
                {
                    _Tasks.Enqueue(tasks.Dequeue());
                }
            }
            return ret;
        }

        /// <summary>
        /// 대기 중인 모든 작업을 제거합니다.
        /// </summary>
        public void ClearTask()
        {
            // Tasks are not cancelled, and their Canceling handlers stay attached.
            lock (_Tasks.SyncRoot)
            {
                _Tasks.Clear();
            }
        }

        /// <summary>
        /// 특정 레벨 이상을 삭제 한다.
        /// </summary>
        /// <param name="level"></param>
        public void ClearTask(int level)
        {
            // For entries at levels 1, 2 and 3 with level 2, only the level-1 entry remains.
            lock (_Tasks.SyncRoot)
            {
                Array tasks = _Tasks.ToArray();
                _Tasks.Clear();
                // Every entry with a depth at or above level is dropped; entries from outer levels
                // stay in their order.
                foreach (TaskEntry info in tasks)
                {
                    if (info.level < level)
                    {
                        _Tasks.Enqueue(info);
                    }
                    else
                    {
                        // 같거나 큰 레벨은 제거합니다.
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Counts only entries still queued, not those in a batch being committed.
        /// </summary>
        public int TaskCount
        {
            get
            {
                lock(_Tasks.SyncRoot)
                {
                    return _Tasks.Count;
                }
            }
        }

        public bool InTransaction
        {
            get
            {
                return _Transactions > 0;
            }
        }


        /// <summary>
        /// Stays 0 outside the window in which _Commit runs a batch.
        /// </summary>
        public int CommitingTaskCount
        {
            get
            {
                lock (_SyncCommitTasks)
                {
                    object[] items = _CommitingTasks;
                    if (items != null)
                    {
                        return items.Length;
                    }
                }

                return 0;
            }
        }

        public AsyncTask[] CommitingTasks
        {
            get
            {
                List<AsyncTask> tasks = new List<AsyncTask>();

                // The field is read once, so a concurrent reset to null does not affect the loop;
                // the array includes entries that have already run.
                object[] items = _CommitingTasks;
                if (items != null)
                {
                    foreach(TaskEntry info in items)
                    {
                        tasks.Add(info.task);
                    }
                }

                return tasks.ToArray();
            }
        }

        /// <summary>
        /// 특정 형식의 태스크를 가져옵니다.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T[] GetCommitingTasks<T>()
            where T : class, IAsyncTask
        {
            // Unlike CommitingTasks, this also searches the tasks nested inside any
            // IMultiAsyncTask.
            List<T> tasks = new List<T>();

            object[] items = _CommitingTasks;
            if (items != null)
            {
                foreach (TaskEntry info in items)
                {
                    _Add(info.task, tasks);
                }
            }

            return tasks.ToArray();
        }

        // 재귀 검색
        void _Add<T>(IAsyncTask target, List<T> tasks)
            where T : class
        {

            // Depth-first: a matching parent is added before its children, and a match is searched
            // further even after it is added.
            T t = target as T;
            if (t != null)
            {
                tasks.Add(t);
            }

            IMultiAsyncTask multiTask = target as IMultiAsyncTask;
            if (multiTask != null)
            {
                foreach(IAsyncTask task in multiTask.Tasks)
                {
                    _Add<T>(task, tasks);
                }
            }
        }


        /// <summary>
        /// The return value is passed to every entry in the batch and becomes the starting result
        /// of the commit.
        /// </summary>
        public event AsyncTaskWorkCallback Commiting;
        public event AsyncTaskWorkCallback Commited;


        /// <summary>
        /// A queued task together with the transaction depth at which it was added.
        /// </summary>
        class TaskEntry
        {
            public TaskEntry(int transaction, AsyncTask task)
            {
                level = transaction;
                this.task = task;
            }

            public int level;
            public AsyncTask task;
        }

        /// <summary>
        /// A snapshot of the entries plus the deferred task, which _Commit runs after they finish.
        /// </summary>
        class CommitBatch
        {
            public CommitBatch(Queue tasks, AsyncTask commitTask)
            {
                this.tasks = tasks;
                waitTask = commitTask;
            }

            public Queue tasks;
            public AsyncTask waitTask;
        }        
    }
}
