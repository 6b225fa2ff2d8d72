using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using App.Media;
using Xunit;
using ZALRELIN.Device;
using ZALRELIN.Tasks.Download;

namespace MobileTrans.Tests
{
    public class AsyncTaskTests
    {
        static AsyncTask Child(List<string> log, string name, bool ok)
        {
            return new AsyncTask(delegate(AsyncTask t, object state)
            {
                t.OnProgress(50);
                log.Add(name);
                return ok;
            }, null);
        }

        [Fact]
        public void ATaskRunsItsChildrenStepByStepAndCompletes()
        {
            var log = new List<string>();
            var steps = new List<TaskStep>();
            var progress = new List<int>();
            SyncCompletedEventArgs done = null;
            var task = new AsyncTask(delegate(AsyncTask t, object state)
            {
                t.StepCount = 2;
                bool ok = t.ExecuteTask(Child(log, "first", true), "copy", TaskStep.Prepare, 1d);
                t.IncStep();
                ok &= t.ExecuteTask(Child(log, "second", true), "scan", TaskStep.Upload, 1d);
                t.IncStep();
                return ok;
            }, null, (sender, e) => done = e, "state");
            task.StepChanged += (sender, e) => steps.Add(e.Value);
            task.AsyncProgressChanged += (sender, e) => progress.Add(e.ProgressPercentage);

            Assert.True(task.Start());
            Assert.True(task.WaitDone(5000));

            Assert.Equal(new[] { "first", "second" }, log);
            Assert.Equal(new[] { TaskStep.Prepare, TaskStep.Upload }, steps.ToArray());
            Assert.Equal(new[] { 25, 50, 75, 100 }, progress);
            Assert.Equal(TaskCompletedStatus.Success, done.Status);
            Assert.Equal("state", done.UserState);
            Assert.True(task.IsCompleted);
        }

        [Fact]
        public void CancellingATaskCancelsItsRunningChildAndEndsCancelled()
        {
            var childRunning = new ManualResetEvent(false);
            var completed = new ManualResetEvent(false);
            var child = new AsyncTask(delegate(AsyncTask t, object state)
            {
                childRunning.Set();
                while (t.CanContinue)
                    t.Sleep(10);
                return true;
            }, null);
            SyncCompletedEventArgs done = null;
            var task = new AsyncTask(delegate(AsyncTask t, object state)
            {
                return t.ExecuteTask(child);
            }, null, (sender, e) => { done = e; completed.Set(); }, null);

            task.Start();
            Assert.True(childRunning.WaitOne(5000));
            task.Cancel();

            Assert.True(completed.WaitOne(5000));
            Assert.Equal(TaskCompletedStatus.Cancelled, done.Status);
            Assert.True(child.IsCancelled);
            Assert.False(task.IsSuccessCompleted);
        }

        [Fact]
        public void ASchedulerRunsQueuedTasksInOrderAndDropsOnesCancelledWhileQueued()
        {
            var log = new List<string>();
            var scheduler = new SingleAsyncTaskScheduler();
            var first = Child(log, "first", true);
            var dropped = Child(log, "dropped", true);
            var last = Child(log, "last", true);

            scheduler.Suspend();
            Assert.True(scheduler.Start(first));
            Assert.True(scheduler.Start(dropped));
            Assert.True(scheduler.Add(last));
            Assert.True(last.Start());
            dropped.Cancel();
            Assert.Empty(log);
            scheduler.Resume();

            Assert.True(last.WaitDone(5000));
            Assert.Equal(new[] { "first", "last" }, log);
            Assert.True(first.IsSuccessCompleted);
            Assert.False(dropped.IsStarted);
        }

        [Fact]
        public void FindingATaskOfOneTypeSkipsTheQueuedTasksOfAnother()
        {
            foreach (IAsyncTaskScheduler scheduler in new IAsyncTaskScheduler[] { new SingleAsyncTaskScheduler(), new AsyncTaskParallelScheduler(2) })
            {
                var wanted = new DummyAsyncTask(true);

                scheduler.Suspend();
                Assert.True(scheduler.Add(Child(new List<string>(), "other", true)));
                Assert.True(scheduler.Add(wanted));

                Assert.Same(wanted, scheduler.Find<DummyAsyncTask>(t => !t.IsStarted));
            }
        }

        [Fact]
        public void AFailingPartFailsTheSequenceAndTheRestDoNotRun()
        {
            var log = new List<string>();
            var failing = new AsyncTask(delegate(AsyncTask t, object state)
            {
                t.ErrorText = "disk full";
                return false;
            }, null);
            var multi = new MultiAsyncTask(null, null);
            multi.Add(Child(log, "first", true));
            multi.Add(failing);
            var skipped = Child(log, "skipped", true);
            multi.Add(skipped);

            Assert.False(multi.Run());

            Assert.Equal(new[] { "first" }, log);
            Assert.Equal(TaskCompletedStatus.Failure, multi.CompletedStatus);
            Assert.Equal("disk full", multi.ErrorText);
            Assert.True(skipped.IsCompleted);
            Assert.False(skipped.IsSuccess);
        }

        [Fact]
        public void AParallelTaskWaitingForOneSuccessHandsOnTheFinishedTasksResult()
        {
            var found = new AsyncTask(delegate(AsyncTask t, object state)
            {
                t.Result = "found";
                return true;
            }, null);
            Assert.True(found.Run());
            var parallel = new ParallelAsyncTask(new IAsyncTask[] { found }, ParallelAsyncTask.ParallelResult.OneSuccess, null, null, null);

            Assert.True(parallel.Run());

            Assert.Equal("found", parallel.Result);
        }

        [Fact]
        public void ADownloadIsSavedUnderTheNameTheServerGives()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/get/";
            probe.Stop();
            string folder = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var server = new Thread(() =>
            {
                HttpListenerContext context = listener.GetContext();
                context.Response.ContentType = "application/octet-stream";
                // No space after the semicolon and an unquoted name.
                context.Response.AddHeader("Content-Disposition", "attachment;filename=report.txt");
                context.Response.OutputStream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                context.Response.Close();
            });
            server.Start();
            try
            {
                var task = new DownloadFileTask(Path.Combine(folder, "update.bin"), url, null, DownloadFileExistBehavior.ReplaceFile, null);

                Assert.True(task.Run());
                Assert.Equal(3, File.ReadAllBytes(Path.Combine(folder, "report.txt")).Length);
            }
            finally
            {
                server.Join(10000);
                listener.Close();
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SavingATrackWhoseUploadIsPendingQueuesTheUploadOnce()
        {
            var gate = new ApartmentGate(ApartmentState.MTA, true, null);
            var track = new AudioFileItem("song.mp3", MediaCategoryType.Music) { Context = new AudioItemList(new MobileMusicSyncProvider(null, gate, gate)) };
            var queued = new List<IRefreshable>();
            var marker = new SingleSyncTask(null);
            var reached = new ManualResetEvent(false);
            // Queued operations are listed and not run, so the upload stays pending.
            gate.Syncing += (sender, e) => { e.Cancel = true; if (e.Operation == marker) reached.Set(); else queued.Add(e.Operation); };

            IAsyncTask upload = track.Put(new StreamSource(new MemoryStream(new byte[3])), null, null);
            Assert.Same(upload, track.Save(null, null));
            gate.Enqueue(marker);

            Assert.True(reached.WaitOne(5000));
            Assert.Equal(new object[] { upload }, queued);
        }
    }
}
