using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Net;
using ZALRELIN.Common;

namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// The connection state machine. BeginConnect runs DoConnect on a task: the prepare step
    /// (ConnectPrepareCheck, then DoPrepare), the wait-ready step (DoWaitReady) and the final
    /// connection (the FinalConnection handlers), after which the connection is Connected or has
    /// fallen back. CancelConnect cancels that task; the other verbs run their Do* method on a
    /// task of their own.
    /// </summary>
    public abstract class DeviceConnection : IDeviceConnection, IDeviceConnectionEvents, IDeviceConnectionEventsPreventing, IDeviceConnectionRebootPreventing
    {
        private readonly DeviceBaseInfo deviceInfo;
        private readonly DeviceConnectionMode mode;
        private readonly ServiceContainer services = new ServiceContainer();
        private readonly List<PreventingEvents> preventing = new List<PreventingEvents>();
        private readonly object syncRoot = new object();
        private volatile DeviceConnectionStatus status;
        private AsyncTask connectTask;

        protected DeviceConnection(DeviceBaseInfo deviceInfo, DeviceConnectionMode mode)
        {
            this.deviceInfo = deviceInfo;
            this.mode = mode;
        }

        public DeviceBaseInfo DeviceInfo
        {
            get { return deviceInfo; }
        }

        IDeviceBaseInfo IDeviceConnection.DeviceInfo
        {
            get { return deviceInfo; }
        }

        public DeviceConnectionMode Mode
        {
            get { return mode; }
        }

        public DeviceConnectionStatus Status
        {
            get { return status; }
            protected internal set { status = value; }
        }

        public DeviceConnectionTipStatus TipStatus { get; set; }

        public bool IsOnline
        {
            get { return status == DeviceConnectionStatus.Connected; }
        }

        #region Events

        public event EventHandler<DeviceShutdowningEventArgs> Shutdowning;
        public event DeviceConnectionEventHandler BeginConnected;
        public event DeviceConnectionEventHandler Connected;
        public event DeviceConnectionEventHandler EndConnected;
        public event DeviceConnectionEventHandler FinalConnection;
        public event EventHandler DisConnected;
        public event EventHandler Plugged;
        public event EventHandler TcpListenChanged;

        protected virtual void OnBeginConnected(DeviceConnectionEventArgs e)
        {
            Raise(BeginConnected, e);
        }

        protected virtual void OnConnected(EventArgs e)
        {
            if (!IsPrevented(PreventingEvents.Connected))
            {
                Raise(Connected, e as DeviceConnectionEventArgs ?? new DeviceConnectionEventArgs(null, Status));
            }
        }

        protected virtual void OnEndConnected(DeviceConnectionEventArgs e)
        {
            Raise(EndConnected, e);
        }

        /// <summary>
        /// Lets the FinalConnection handlers finish the connection; e.Status is what they reached.
        /// </summary>
        protected virtual void OnFinalConnection(DeviceConnectionEventArgs e)
        {
            Raise(FinalConnection, e);
        }

        protected virtual void OnDisConnected(EventArgs e)
        {
            EventHandler handler = DisConnected;
            if (handler != null && !IsPrevented(PreventingEvents.DeviceDisconnect))
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The device was plugged in (again).
        /// </summary>
        protected virtual void OnPlugged()
        {
            EventHandler handler = Plugged;
            if (handler != null && !IsPrevented(PreventingEvents.DeviceConnect))
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The device can no longer be reached: the connection goes offline.
        /// </summary>
        protected virtual void OnLosted()
        {
            Status = DeviceConnectionStatus.Disconnected;
            OnDisConnected(EventArgs.Empty);
        }

        protected virtual void OnTcpListenChanged(EventArgs e)
        {
            EventHandler handler = TcpListenChanged;
            if (handler != null && !IsPrevented(PreventingEvents.TcpListenChanged))
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Asks the Shutdowning handlers; false when one of them cancels.
        /// </summary>
        protected internal virtual bool OnShutdowning(DeviceShutdownKind kind)
        {
            DeviceShutdowningEventArgs e = new DeviceShutdowningEventArgs(kind);
            EventHandler<DeviceShutdowningEventArgs> handler = Shutdowning;
            if (handler != null && !IsPrevented(PreventingEvents.Shutdowning))
            {
                handler(this, e);
            }
            if (e.Cancel && TipStatus == DeviceConnectionTipStatus.Rebooting)
            {
                TipStatus = DeviceConnectionTipStatus.None;
            }
            return !e.Cancel;
        }

        private void Raise(DeviceConnectionEventHandler handler, DeviceConnectionEventArgs e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion

        #region Preventing

        public void BeginPreventEvents(PreventingEvents events)
        {
            lock (preventing)
            {
                preventing.Add(events);
            }
        }

        public bool EndPreventEvents(bool all)
        {
            lock (preventing)
            {
                if (all)
                {
                    preventing.Clear();
                }
                else if (preventing.Count > 0)
                {
                    preventing.RemoveAt(preventing.Count - 1);
                }
                return preventing.Count == 0;
            }
        }

        protected bool IsPrevented(PreventingEvents events)
        {
            lock (preventing)
            {
                foreach (PreventingEvents held in preventing)
                {
                    if ((held & events) != 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool CheckAndRecordRebootNotPreventing(DeviceShutdownKind kind)
        {
            if (IsPrevented(PreventingEvents.Shutdowning))
            {
                return false;
            }
            // While the device restarts it drops off and comes back; the tip tells waiting tasks so.
            if (kind != DeviceShutdownKind.PowerOff)
            {
                TipStatus = DeviceConnectionTipStatus.Rebooting;
            }
            return true;
        }

        #endregion

        #region Connect

        /// <summary>
        /// Connection-specific checks of this computer (drivers, services, files), made before a connect.
        /// </summary>
        public virtual DeviceConnectPrepareStatus ConnectPrepareCheck()
        {
            return DeviceConnectPrepareStatus.Ready;
        }

        public IAsyncTask BeginConnect(DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task;
            lock (syncRoot)
            {
                if (connectTask != null && !connectTask.IsCompleted)
                {
                    return null;
                }
                TipStatus = DeviceConnectionTipStatus.None;
                task = new AsyncTask("Connect", (t, arg) => DoConnect(t, toStatus, wndOwner, options), null, completed, userState);
                connectTask = task;
            }
            task.Start();
            return task;
        }

        public void CancelConnect()
        {
            AsyncTask task = connectTask;
            if (task != null && !task.IsCompleted)
            {
                TipStatus = DeviceConnectionTipStatus.Cancelled;
                task.Cancel();
            }
        }

        /// <summary>
        /// Prepare, wait ready, connect. Connections that reach a file or an archive instead of a
        /// device replace it.
        /// </summary>
        protected virtual bool DoConnect(IAsyncTaskExecution task, DeviceConnectionToStatus toStatus, IntPtr wndOwner, ConnectionOptions options)
        {
            bool connected = false;
            Status = DeviceConnectionStatus.Connecting;
            OnBeginConnected(new DeviceConnectingEventArgs(task, Status, task.IsCancelled));
            try
            {
                if (!task.OnStepChanging(null, TaskStep.Prepare))
                {
                    return false;
                }
                DeviceConnectPrepareStatus prepareStatus = ConnectPrepareCheck();
                if (!DoPrepare(task, prepareStatus))
                {
                    ConnectionDataCollector.LogInfo(this, "prepare failed: " + prepareStatus);
                }
                if (task.IsCancelled || !task.OnStepChanging(null, TaskStep.WaitReady))
                {
                    return false;
                }
                WaitReadyState expectState = toStatus == DeviceConnectionToStatus.Attached ? WaitReadyState.Connect : WaitReadyState.Pair;
                if (!DoWaitReady(task, expectState, options) || task.IsCancelled)
                {
                    return false;
                }
                task.OnStepChanging(null, TaskStep.ConnectDevice);
                DeviceConnectionEventArgs e = new DeviceConnectionEventArgs(task, FinalConnection == null ? DeviceConnectionStatus.Connected : Status);
                OnFinalConnection(e);
                connected = !task.IsCancelled && (e.Status == DeviceConnectionStatus.Connected || e.Status == DeviceConnectionStatus.Ready);
                Status = connected ? DeviceConnectionStatus.Connected : e.Status;
                return connected;
            }
            finally
            {
                // A connect that did not get through leaves no Connecting or Ready behind.
                if (!connected && (Status == DeviceConnectionStatus.Connecting || Status == DeviceConnectionStatus.Ready))
                {
                    Status = DeviceConnectionStatus.Disconnected;
                }
                DeviceConnectingEventArgs end = new DeviceConnectingEventArgs(task, Status, task.IsCancelled);
                if (connected)
                {
                    OnConnected(end);
                }
                OnEndConnected(end);
            }
        }

        /// <summary>
        /// Readies this computer's side (drivers, services) for the connect.
        /// </summary>
        protected virtual bool DoPrepare(IAsyncTaskExecution task, DeviceConnectPrepareStatus prepareStatus)
        {
            return true;
        }

        /// <summary>
        /// Waits until the device has reached expectState; false when it does not or the task is cancelled.
        /// </summary>
        protected virtual bool DoWaitReady(IAsyncTaskExecution task, WaitReadyState expectState, ConnectionOptions options)
        {
            return !task.IsCancelled;
        }

        #endregion

        #region Other operations

        public IAsyncTask DisConnect(SyncCompletedHandler completed, object userState)
        {
            CancelConnect();
            return StartTask("DisConnect", t => DoDisConnect(t, userState), completed, userState);
        }

        protected virtual bool DoDisConnect(IAsyncTaskExecution task, object userState)
        {
            bool wasOnline = IsOnline;
            Status = DeviceConnectionStatus.Disconnected;
            if (wasOnline)
            {
                OnDisConnected(EventArgs.Empty);
            }
            return true;
        }

        public IAsyncTask Shutdown(DeviceShutdownKind kind, SyncCompletedHandler completed, object userState)
        {
            return StartTask("Shutdown", t => DoShutdown(t, kind), completed, userState);
        }

        /// <summary>
        /// Powers off or restarts the device; a connection that can't gives false.
        /// </summary>
        protected virtual bool DoShutdown(IAsyncTaskExecution task, DeviceShutdownKind kind)
        {
            return false;
        }

        public IAsyncTask Eject(EjectDeviceOptions options, SyncCompletedHandler completed, object userState)
        {
            return StartTask("Eject", t => DoEject(t, options), completed, userState);
        }

        protected virtual bool DoEject(IAsyncTaskExecution task, EjectDeviceOptions options)
        {
            return false;
        }

        /// <summary>
        /// A task, not started, that asks the device again to trust this computer.
        /// </summary>
        public IAsyncTask GetRetryAuthTask(SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask("RetryAuth", (t, arg) => DoRetryAuth(t, userState), null, completed, userState);
        }

        protected virtual bool DoRetryAuth(IAsyncTaskExecution task, object userState)
        {
            return false;
        }

        /// <summary>
        /// Lets the device be reached over the network at host (any address and a default port when null).
        /// </summary>
        public IAsyncTask StartTcpListen(IPEndPoint host, SyncCompletedHandler completed, object userState)
        {
            return StartTask("StartTcpListen", t => DoStartTcpListen(t, host), completed, userState);
        }

        protected virtual bool DoStartTcpListen(IAsyncTaskExecution task, IPEndPoint host)
        {
            return false;
        }

        public IAsyncTask StopTcpListen(SyncCompletedHandler completed, object userState)
        {
            return StartTask("StopTcpListen", DoStopTcpListen, completed, userState);
        }

        protected virtual bool DoStopTcpListen(IAsyncTaskExecution task)
        {
            return false;
        }

        private IAsyncTask StartTask(string name, Func<IAsyncTaskExecution, bool> work, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(name, (t, arg) => work(t), null, completed, userState);
            task.Start();
            return task;
        }

        #endregion

        #region Services

        public void AddService(Type serviceType, object serviceInstance)
        {
            services.AddService(serviceType, serviceInstance);
        }

        public void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            services.AddService(serviceType, serviceInstance, promote);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback)
        {
            services.AddService(serviceType, callback);
        }

        public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            services.AddService(serviceType, callback, promote);
        }

        public void RemoveService(Type serviceType)
        {
            services.RemoveService(serviceType);
        }

        public void RemoveService(Type serviceType, bool promote)
        {
            services.RemoveService(serviceType, promote);
        }

        public object GetService(Type serviceType)
        {
            return services.GetService(serviceType);
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                CancelConnect();
                services.Dispose();
            }
        }
    }
}
