using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// The <see cref="IDeviceConnection"/> object can be connected with generic device or some parameters configured.
    /// </summary>
    public static class DeviceConnectionHelper
    {
        #region IMobileDevice

        /// <summary>
        /// Connect with default timeout.
        /// </summary>
        /// <remarks>This operation is synchronized.</remarks>
        /// <returns>If operation is successful or not.</returns>
        [Obsolete]
        public static bool Connect(this IMobileDevice This)
        {
            // Forwards to the connection overload. It blocks until the connect task finishes, so
            // do not call it on a UI thread that the callbacks need.
            return Connect(This.Connection);
        }

        /// <summary>
        /// Start asynchronous connect operation.
        /// </summary>
        /// <param name="completed">Completed callback.</param>
        /// <param name="userState">User state.</param>
        /// <returns>Asynchronous task.</returns>
        [Obsolete]
        public static IAsyncTask BeginConnect(this IMobileDevice This, SyncCompletedHandler completed, object userState)
        {
            // Returns at once. The outcome arrives through the completed callback and the returned
            // task.
            return BeginConnect(This.Connection, completed, userState);
        }

        /// <summary>
        /// Cancel connect operation.
        /// </summary>
        [Obsolete]
        public static void CancelConnect(this IMobileDevice This)
        {
            // Cancels through the device's connection, so it only affects a connect started on
            // that same connection.
            This.Connection.CancelConnect();
        }

        /// <summary>
        /// Disconnect from device.
        /// </summary>
        /// <returns>If operation is successful or not.</returns>
        [Obsolete]
        public static bool DisConnect(this IMobileDevice This)
        {
            // Blocks until the disconnect task ends and returns false if no task could be started.
            return DisConnect(This.Connection);
        }

        /// <summary>
        /// Reboot device.
        /// </summary>
        /// <returns>If operation is successful or not.</returns>
        [Obsolete]
        public static bool Reboot(this IMobileDevice This)
        {
            // Forwards to the connection overload, which asks for a restart rather than a
            // power-off.
            return Reboot(This.Connection);
        }

        /// <summary>
        /// Eject specified device from system.
        /// </summary>
        /// <param name="options">Options.</param>
        /// <returns>If operation is success or not.</returns>
        [Obsolete]
        public static bool Eject(this IMobileDevice This, EjectDeviceOptions options)
        {
            // Both the callback and the user state are null, so the only result is the waiting
            // value from WaitDone.
            return This.Connection.Eject(options, null, null).WaitDone();
        }

        /// <summary>
        /// 	Check the device if ready for connect.
        /// </summary>
        /// <remarks>
        /// 	This methos is aimed at detecting the privilege and version of current
        /// 	WMDC installed.
        /// </remarks>
        /// <remarks>
        /// 	Be makesure that the detecting result is Success before
        /// 	calling <see cref="BeginConnect"/>.
        /// </remarks>
        /// <returns>
        /// 	If success, return <see cref="DeviceConnectPrepareStatus.Success"/>.
        /// </returns>
        [Obsolete]
        public static DeviceConnectPrepareStatus ConnectPrepareCheck(this IMobileDevice This)
        {
            // Call this before BeginConnect. Only a Success result means a connect attempt is
            // worth making.
            return This.Connection.ConnectPrepareCheck();
        }

        #endregion // IMobileDevice

        #region IDeviceConnection

        /// <summary>
        /// Connect with default timeout.
        /// </summary>
        /// <remarks>This procedure is synchronized.</remarks>
        /// <returns>If operation is successful or not.</returns>
        [Obsolete]
        public static bool Connect(this IDeviceConnection This)
        {
            // Connects straight to the Ready state with no window handle and no extra options. The
            // callbacks are null because the caller waits on the task.
            var task = This.BeginConnect(DeviceConnectionToStatus.Ready, IntPtr.Zero, ConnectionOptions.None, null, null);
            // A null task means the connect could not start, and it is reported as failure instead
            // of throwing.
            return task != null && task.WaitDone();
        }

        /// <summary>
        /// Start asynchronous connect operation.
        /// </summary>
        /// <param name="completed">Completed callback.</param>
        /// <param name="userState">User state.</param>
        /// <returns>Asynchronous task.</returns>
        public static IAsyncTask BeginConnect(this IDeviceConnection This, SyncCompletedHandler completed, object userState)
        {
            // Uses the same target state and options as the blocking Connect, but hands the
            // callback to the task.
            return This.BeginConnect(DeviceConnectionToStatus.Ready, IntPtr.Zero, ConnectionOptions.None, completed, userState);
        }

        /// <summary>
        /// Disconnect from device.
        /// </summary>
        /// <returns>If operation is successful or not.</returns>
        [Obsolete]
        public static bool DisConnect(this IDeviceConnection This)
        {
            // Passing null callbacks means the result is only observed by waiting here.
            var task = This.DisConnect(null, null);
            return task != null && task.WaitDone();
        }

        /// <summary>
        /// Reboot device.
        /// </summary>
        /// <returns>If operation is successful or not.</returns>
        [Obsolete]
        public static bool Reboot(this IDeviceConnection This)
        {
            // Restart is the shutdown kind used here, so the device is expected to come back
            // rather than stay off.
            var task = This.Shutdown(DeviceShutdownKind.Restart, null, null);
            // A null task is treated as failure, so a device that cannot accept the request
            // returns false.
            return task != null && task.WaitDone();
        }

        #endregion // IDeviceConnection
    }
}
