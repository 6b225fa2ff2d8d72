/*
 * Runs a list of paged IQ read tasks over one device session one after another, and reports
 * combined progress and a single completion. Callers add tasks first, then call Start, which sums
 * the tasks' page sizes into a total and starts the first task with InnerCallback as its response
 * handler. When a task's last page arrives, its page size is added to the completed count and the
 * next task starts. After the final task, completion is raised. Cancel stops the running task and
 * every queued task after it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    class PagedSyncTask : BaseAsyncTask, IAsyncTask, IAsyncTaskEvents, ISyncTaskEvents, IDisposable
    {
        private DeviceSession m_connection;
        private List<PageReadTask> taskList;
        private IAsyncTask runningTask;
        /// <summary>
        /// Index of the task now running; CurrentTask and the progress handler both read it.
        /// </summary>
        private int taskIndex;
        /// <summary>
        /// Sum of the page sizes of tasks already finished, used as the base for overall progress.
        /// </summary>
        private int prevCompletedCount;
        /// <summary>
        /// Sum of the page sizes of all tasks, computed only when task 0 starts.
        /// </summary>
        private int totalCount;
        /// <summary>
        /// Optional second completion handler, raised after the one passed to the base class.
        /// </summary>
        private SyncCompletedHandler evtCompleted;

        /// <summary>
        /// IQ Task 를 하나만 돌리고자 할때 사용됩니다.  
        /// </summary>
        public PagedSyncTask(DeviceSession connection, SyncCompletedHandler taskCompleted, object userState) : 
            this(connection, taskCompleted, null, userState)
        {
        }

        /// <summary>
        /// Last response state seen; InnerCallback replaces it with cancelled when the task set was
        /// cancelled.
        /// </summary>
        private IQResponseType responseType = IQResponseType.response;

        /// <summary>
        /// IQ Task 를 여러개 차례로 돌리고자 할때 사용됩니다.  
        /// </summary>
        public PagedSyncTask(DeviceSession connection, 
            SyncCompletedHandler taskCompleted, 
            SyncCompletedHandler reallyTaskCompleted,
            object userState) : base(taskCompleted, userState) 
        {
            m_connection = connection;
            taskList = new List<PageReadTask>();
            this.evtCompleted = reallyTaskCompleted;
        }

        /// <summary>
        /// 하나의 PageReadTask 만 필요한 시나리오
        /// </summary>
        public void AddQuery(IQPacketType pkt, IQQuery query, IQResponseEventHandler callback, object userState)
        {
            this.AddPacket(new IQPacket(pkt, query), callback, userState);
        }

        /// <summary>
        /// 하나의 PageReadTask 만 필요한 시나리오
        /// </summary>
        public void AddPacket(IQPacket packet, IQResponseEventHandler callback, object userState)
        {
            PageReadTask task = new PageReadTask(packet, callback, userState);
            taskList.Add(task);
        }

        /// <summary>
        /// 여러개의 PageReadTask 들을 순차적으로 돌려야 하는 시나리오
        /// </summary>
        public void AddPacketWithCount(IQPacket packet, IQResponseEventHandler callback, object userState, int maxPage)
        {
            this.AddPacketWithReadHandler(packet, callback, null, userState, maxPage);
        }

        /// <summary>
        /// 여러개의 PageReadTask 들을 순차적으로 돌려야 하는 시나리오
        /// </summary>
        public void AddPacketWithReadHandler(IQPacket packet, IQResponseEventHandler callback, SyncPageReadHandler pageRead, object userState, int maxPage)
        {
            PageReadTask task = new PageReadTask(packet, callback, pageRead, null, userState, maxPage);
            taskList.Add(task);
        }

        /// <summary>
        /// 여러개의 PageReadTask 들을 순차적으로 돌려야 하는 시나리오
        /// </summary>
        public void AddPageTask(PageReadTask task)
        {
            if (task != null)
            {
                taskList.Add(task);
            }
        }

        /// <summary>
        /// Receives every page response of the current task and forwards it to that task; the queue
        /// only moves on when the response is the last page.
        /// </summary>
        private void InnerCallback(object sender, IQResponseEventArgs e)
        {
            PageReadTask t = this.CurrentTask;
            t.OnPacketResponse(sender, e);
            if (e.IsLastPage)
            {
                int nextIdx = this.taskIndex + 1;
                // With page sizes 10 and 30 the total is 40, so finishing the first task reports
                // 10*100/40 = 25.
                this.prevCompletedCount += t.PageSize;
                this.OnProgress(this.prevCompletedCount * 100 / this.totalCount);

                responseType = e.State;
                // Cancellation is checked here, between tasks, so a cancel ends the chain with a
                // cancelled result instead of starting the next task.
                if (this.IsCancelled)
                {
                    responseType = IQResponseType.cancelled;
                    this.OnCompleted(this, new IQResponseEventArgs(responseType, this.UserState));
                }
                else if (nextIdx < taskList.Count)
                {
                    DoTask(nextIdx);
                }
                else
                {
                    // The last task's own response becomes the final result of the whole set.
                    this.OnCompleted(sender, e);
                }
            }
        }

        /// <summary>
        /// Converts the response for the base completion, then raises the second handler, then
        /// calls Complete, always in that order.
        /// </summary>
        private void OnCompleted(object sender, IQResponseEventArgs e)
        {
            SyncCompletedEventArgs ea;
            ea = e.ToSyncCompletedEventArgs(this.UserState);
            base.OnCompleted(ea);
            if (this.evtCompleted != null)
            {
                this.evtCompleted(this, ea);
            }
            this.Complete();
        }

        /// <summary>
        /// IQ 쿼리들을 실행합니다.  
        /// </summary>
        public void Start()
        {
            DoTask(0);
        }

        private void DoTask(int taskIndex)
        {
            if (taskIndex < taskList.Count)
            {
                // Totals are recomputed only when task 0 starts, so tasks added after Start are
                // not counted in progress.
                if (taskIndex == 0)
                {
                    // prepare task set
                    this.totalCount = 0;
                    foreach (PageReadTask t in taskList)
                    {
                        this.totalCount += t.PageSize;
                    }
                }

                this.taskIndex = taskIndex;

                PageReadTask t1 = this.taskList[taskIndex];
                // Hooking the returned task's ProgressChanged lets its own percentage be mapped
                // into the overall percentage.
                this.runningTask = t1.Start(m_connection, this.InnerCallback);
                ((ISyncTaskEvents)this.runningTask).ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(runningTask_ProgressChanged);

                if (taskIndex == 0)
                {
                    this.OnProgress(0);
                }
            }
            else
            {
                // With an empty list, 100% progress and a plain response completion are raised on
                // a thread-pool thread, so the handlers run after Start has returned.
                ThreadPool.QueueUserWorkItem(delegate
                    {
                        this.OnProgress(100);
                        this.OnCompleted(null, new IQResponseEventArgs(IQResponseType.response, this.UserState));
                    });
            }
        }

        /// <summary>
        /// With 10 pages done, a 30-page current task at 50% and a total of 40, this reports (10 +
        /// 15)*100/40 = 62.
        /// </summary>
        void runningTask_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            PageReadTask t = this.taskList[this.taskIndex];
            this.OnProgress(
                (this.prevCompletedCount + e.ProgressPercentage * t.PageSize / 100)
                * 100 / this.totalCount);
        }

        /// <summary>
        /// Marks this task as cancelled, stops the running task, then cancels each queued task
        /// after the current index; InnerCallback reports the cancelled result at the running
        /// task's last page.
        /// </summary>
        public override void Cancel()
        {
            base.Cancel();
            if (this.runningTask != null)
            {
                this.runningTask.Cancel();
            }
            // Cancel pending task list
            for(int i = this.taskIndex+1; i<taskList.Count;++i)
            {
                PageReadTask t = this.taskList[i];
                t.Cancel();
            }
        }


        /// <summary>
        /// Task at taskIndex; only meaningful once DoTask has set the index.
        /// </summary>
        private PageReadTask CurrentTask
        {
            get
            {
                return this.taskList[this.taskIndex];
            }
        }
    }
}
