/*
 * Builds ProcessStartInfo objects that launch a helper executable kept in the application's own
 * directory, and one method that launches an arbitrary program. Each public launcher puts together
 * a command line and passes it to StartTask, which hands it to CreateProcessTask. That method
 * turns on shell execution, requests elevation when needed and wraps the process in an
 * AsyncProcessTask. The service methods read a ServiceController's status. An administrator acts
 * on the service directly, while a non-administrator on Vista or later goes through the elevated
 * helper. InstallDriver chooses between the helper and an in-process AsyncTask whose work delegate
 * is cached in a static field.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using Syromex.Forms;

namespace DeviceSupport
{
    internal static class DriverInstaller 
    {
        /// <summary>
        /// 驱动安装程序名称
        /// </summary>
        private const string DriverInstallerName = "DriverInstall.exe";

        /// <summary>
        /// Created on the first in-process InstallDriver call and reused by every later call.
        /// </summary>
        private static AsyncTaskWorkCallback openDeviceCallback;

        /// <summary>
        /// 驱动安装程序路径
        /// </summary>
        private static readonly string DriverInstallerPath = PathUtils.Combine(Path.GetDirectoryName(SimpleApplication.ExecutablePath), EncodedStrings.ReadPackedString(3531));

        public static void Initialize()
        {
        }

        /// <summary>
        /// 开始进程或进程异步任务
        /// </summary>
        /// <param name="startInfo"></param>
        /// <returns></returns>
        private static IAsyncTask StartTask(ProcessStartInfo startInfo)
        {
            // Every launcher in this class goes through here, so the elevation and shell settings
            // below apply to all of them.
            return CreateProcessTask(startInfo);
        }

        /// <summary>
        /// 开始进程或进程异步任务
        /// </summary>
        /// <param name="startInfo"></param>
        /// <returns></returns>
        private static IAsyncTask CreateProcessTask(ProcessStartInfo startInfo)
        {
            // Elevation is requested only on Vista or later when the current user is not an
            // administrator; earlier systems and administrators launch without a verb.
            bool needElevate = OSUtils.IsVistaOrUp && !OSUtils.IsAdminUser;
            if (needElevate)
            {
                startInfo.Verb = EncodedStrings.ReadPackedString(3062);
            }
            // Verb takes effect only when shell execution is on. This is set for every task and
            // overwrites whatever the caller set.
            startInfo.UseShellExecute = true;
            return new AsyncProcessTask(startInfo);
        }

        /// <summary>
        /// 对设备执行驱动操作
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="action"></param>
        /// <returns></returns>
        public static IAsyncTask RunDriverInstallerAction(string deviceId, DeviceAction action)
        {
            var startInfo = new ProcessStartInfo(DriverInstallerPath);
            // action.ToString() gives the enum member name, e.g. DeviceAction.Disable yields
            // "Disable", so renaming a member changes the helper's command line.
            startInfo.Arguments = string.Format(EncodedStrings.ReadPackedString(3073), action.ToString(), deviceId);
            return StartTask(startInfo);
        }

        /// <summary>
        /// 通过驱动实例ID异步调用.
        /// </summary>
        /// <param name="hwnd">窗体句柄。</param>
        /// <param name="instanceId">驱动设备的实例ID。</param>
        /// <param name="arguments">附加参数。</param>
        /// <param name="extraOption">是否添加附加选项。</param>
        public static IAsyncTask RunInstallerWithArgs(IntPtr hwnd, string instanceId, string[] arguments, bool extraOption)
        {
            var startInfo = new ProcessStartInfo(DriverInstallerPath);
            startInfo.ErrorDialogParentHandle = hwnd;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // The caller's arguments are joined with a fixed separator; a null array makes
            // string.Join throw here, before any process starts.
            string joinedArguments = string.Join(EncodedStrings.ReadPackedString(3112), arguments);
            string prefix = EncodedStrings.ReadPackedString(3115);
            if (extraOption)
            {
                // extraOption only lengthens the prefix; the rest of the command line has the same
                // layout either way.
                prefix += EncodedStrings.ReadPackedString(3124);
            }
            // Order is prefix, the window handle as decimal text, instanceId, then the joined
            // arguments, each part after the first preceded by a fixed separator.
            startInfo.Arguments = prefix + hwnd.ToString() + EncodedStrings.ReadPackedString(3139) + instanceId + EncodedStrings.ReadPackedString(3144) + joinedArguments;
            return StartTask(startInfo);
        }

        /// <summary>
        /// 通过驱动实例ID异步调用.
        /// </summary>
        /// <param name="hwnd">窗体句柄。</param>
        /// <param name="instanceId">驱动设备的实例ID。</param>
        /// <param name="classGuid">设备类GUID。</param>
        public static IAsyncTask StartDeviceInstall(IntPtr hwnd, string instanceId, Guid classGuid)
        {
            var startInfo = new ProcessStartInfo(DriverInstallerPath);
            startInfo.ErrorDialogParentHandle = hwnd;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            // An empty class GUID selects the shorter format, which has only the handle and the
            // instance id.
            if (classGuid != Guid.Empty)
            {
                // Invariant formatting keeps the numeric handle independent of the user's culture;
                // the GUID is rendered with its own format specifier.
                startInfo.Arguments = string.Format(NumberFormatInfo.InvariantInfo, EncodedStrings.ReadPackedString(3149), hwnd, instanceId, classGuid.ToString(EncodedStrings.ReadPackedString(3198)));
            }
            else
            {
                startInfo.Arguments = string.Format(NumberFormatInfo.InvariantInfo, EncodedStrings.ReadPackedString(3201), hwnd, instanceId);
            }
            return StartTask(startInfo);
        }

        /// <summary>
        /// 通过路径启动驱动安装程序异步调用.
        /// </summary>
        /// <param name="hwnd">窗体句柄。</param>
        /// <param name="path">文件路径。</param>
        /// <param name="argument">附加参数。</param>
        public static IAsyncTask LaunchDriverSetup(IntPtr hwnd, string path, string argument)
        {
            var startInfo = new ProcessStartInfo(DriverInstallerPath);
            startInfo.ErrorDialogParentHandle = hwnd;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            // For a path such as C:\drivers\setup.exe this gives C:\drivers, which is passed as
            // the fourth format argument after path, argument and hwnd.
            string setupFolder = Path.GetDirectoryName(path);
            startInfo.Arguments = string.Format(NumberFormatInfo.InvariantInfo, EncodedStrings.ReadPackedString(3242), path, argument, hwnd, setupFolder);
            return StartTask(startInfo);
        }

        /// <summary>
        /// 在程序所在目录启动进程。
        /// </summary>
        /// <param name="hwnd">窗体句柄。</param>
        /// <param name="fileName">程序路径。</param>
        /// <param name="arguments">参数。</param>
        public static IAsyncTask StartProcessInDirectory(IntPtr hwnd, string fileName, string arguments)
        {
            // The given program runs directly instead of the helper, with its own folder as
            // working directory, e.g. C:\tools\x.exe runs in C:\tools.
            var startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.ErrorDialogParentHandle = hwnd;
            startInfo.WorkingDirectory = Path.GetDirectoryName(fileName);
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            return StartTask(startInfo);
        }

        /// <summary>
        /// 添加驱动异步调用.
        /// </summary>
        /// <param name="hwnd">窗体句柄。</param>
        /// <param name="infPath">inf 路径。</param>
        public static IAsyncTask OpenFileWithShell(IntPtr hwnd, string infPath)
        {
            var startInfo = new ProcessStartInfo(DriverInstallerPath);
            startInfo.ErrorDialogParentHandle = hwnd;
            startInfo.UseShellExecute = true;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // The inf path is the only value placed into the helper's argument format.
            startInfo.Arguments = string.Format(EncodedStrings.ReadPackedString(3293), infPath);
            return StartTask(startInfo);
        }

        /// <summary>
        /// 删除INF文件，同时删除所有驱动文件
        /// </summary>
        /// <param name="infFilename"></param>
        /// <returns></returns>
        public static IAsyncTask StartWithArgument(string infFilename)
        {
            var startInfo = new ProcessStartInfo(DriverInstallerPath);
            startInfo.Arguments = string.Format(EncodedStrings.ReadPackedString(3318), infFilename);
            return StartTask(startInfo);
        }

        /// <summary>
        /// 让服务开始运行
        /// </summary>
        /// <param name="serviceName">服务名字符串</param>
        public static IAsyncTask EnsureServiceRunning(string serviceName, out bool stateChanged)
        {
            // stateChanged becomes true only when the service was Stopped or Paused and a start or
            // continue was issued.
            stateChanged = false;
            try
            {
                bool isVistaOrUp = OSUtils.IsVistaOrUp;
                if (isVistaOrUp)
                {
                    isVistaOrUp = !OSUtils.IsAdminUser;
                }
                bool needElevate = isVistaOrUp;
                // Constructing the controller does not check the name; an unknown service throws
                // when Status is read, and the catch below turns that into a null result.
                using (var serviceController = new System.ServiceProcess.ServiceController(serviceName))
                {
                    // Running and the stop-related states fall through with no action, so the
                    // result simply reflects the current status.
                    switch (serviceController.Status)
                    {
                        case System.ServiceProcess.ServiceControllerStatus.Stopped:
                            stateChanged = true;
                            if (needElevate)
                            {
                                // The elevated path returns the helper process task at once; it
                                // does not wait for the service to reach Running.
                                return ControlServiceElevated(serviceController, ServiceCommand.Start);
                            }
                            serviceController.Start();
                            // After a direct start, control joins the pending case so the wait
                            // below applies.
                            goto case System.ServiceProcess.ServiceControllerStatus.StartPending;
                        case System.ServiceProcess.ServiceControllerStatus.Paused:
                            stateChanged = true;
                            if (needElevate)
                            {
                                return ControlServiceElevated(serviceController, ServiceCommand.Contune);
                            }
                            serviceController.Continue();
                            goto case System.ServiceProcess.ServiceControllerStatus.StartPending;
                        case System.ServiceProcess.ServiceControllerStatus.StartPending:
                        case System.ServiceProcess.ServiceControllerStatus.ContinuePending:
                            // WaitForStatus throws if 30 seconds pass without Running; that lands
                            // in the catch and the method returns null.
                            serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(30.0));
                            break;
                    }
                    // The completed task carries true only when the service ended up Running.
                    return new DummyAsyncTask(serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running);
                }
            }
            catch (Exception ex)
            {
                // Callers must handle a null task, and stateChanged may already be true if the
                // failure came after the start request.
                Loger.WriteLine(EncodedStrings.ReadPackedString(3339), ex);
            }
            return null;
        }

        /// <summary>
        /// 让服务开始停止
        /// </summary>
        /// <param name="serviceName">服务名字符串</param>
        public static IAsyncTask EnsureServiceStopped(string serviceName, out bool stateChanged)
        {
            // stateChanged becomes true for every state except Stopped and StopPending.
            stateChanged = false;
            try
            {
                bool isVistaOrUp = OSUtils.IsVistaOrUp;
                if (isVistaOrUp)
                {
                    isVistaOrUp = !OSUtils.IsAdminUser;
                }
                bool needElevate = isVistaOrUp;
                using (var serviceController = new System.ServiceProcess.ServiceController(serviceName))
                {
                    // Paused and the pending states are stopped directly as well; Stopped needs no
                    // action and yields a true result.
                    switch (serviceController.Status)
                    {
                        case System.ServiceProcess.ServiceControllerStatus.StartPending:
                        case System.ServiceProcess.ServiceControllerStatus.Running:
                        case System.ServiceProcess.ServiceControllerStatus.ContinuePending:
                        case System.ServiceProcess.ServiceControllerStatus.PausePending:
                        case System.ServiceProcess.ServiceControllerStatus.Paused:
                            stateChanged = true;
                            if (needElevate)
                            {
                                return ControlServiceElevated(serviceController, ServiceCommand.Stop);
                            }
                            serviceController.Stop();
                            goto case System.ServiceProcess.ServiceControllerStatus.StopPending;
                        case System.ServiceProcess.ServiceControllerStatus.StopPending:
                            // A 30-second timeout throws and is logged below, giving null instead
                            // of a task.
                            serviceController.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30.0));
                            break;
                    }
                    return new DummyAsyncTask(serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Stopped);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(EncodedStrings.ReadPackedString(3339), ex);
            }
            return null;
        }

        /// <summary>
        /// 提权执行操作服务方法。
        /// </summary>
        /// <param name="ctrl">服务控制对象。</param>
        /// <param name="action">动作。</param>
        private static IAsyncTask ControlServiceElevated(System.ServiceProcess.ServiceController ctrl, ServiceCommand action)
        {
            var startInfo = new ProcessStartInfo(DriverInstallerPath);
            // The ServiceCommand is formatted by its member name, so the helper receives the names
            // exactly as spelled in the enum.
            startInfo.Arguments = string.Format(EncodedStrings.ReadPackedString(3380), ctrl.ServiceName, action);
            return StartTask(startInfo);
        }

        /// <summary>
        /// 关闭自动更新驱动
        /// </summary>
        public static IAsyncTask StartDefaultInstaller()
        {
            // Before Vista the helper is not launched and an already-finished task with false is
            // returned.
            if (OSUtils.IsVistaOrUp)
            {
                var startInfo = new ProcessStartInfo(DriverInstallerPath);
                startInfo.Arguments = EncodedStrings.ReadPackedString(3423);
                return StartTask(startInfo);
            }
            return new DummyAsyncTask(false);
        }

        public static IAsyncTask StartInstallerArgs(string deviceId)
        {
            var startInfo = new ProcessStartInfo(DriverInstallerPath);
            // A null or empty device id switches to a fixed argument string with no device id.
            if (!string.IsNullOrEmpty(deviceId))
            {
                startInfo.Arguments = string.Format(EncodedStrings.ReadPackedString(3438), deviceId);
            }
            else
            {
                startInfo.Arguments = EncodedStrings.ReadPackedString(3463);
            }
            return StartTask(startInfo);
        }

        /// <summary>
        /// 重启设备
        /// </summary>
        /// <param name="wpdPath">设备路径</param>
        public static IAsyncTask InstallDriver(string wpdPath)
        {
            // A non-administrator on Vista or later is routed to the elevated helper. Every other
            // case checks the device in-process through the cached delegate.
            bool isVistaOrUp = OSUtils.IsVistaOrUp;
            if (isVistaOrUp)
            {
                isVistaOrUp = !OSUtils.IsAdminUser;
                if (isVistaOrUp)
                {
                    return StartInstallerArgs(wpdPath);
                }
            }
            if (openDeviceCallback == null)
            {
                openDeviceCallback = new AsyncTaskWorkCallback(OpenDeviceWork);
            }
            // wpdPath becomes the task state that OpenDeviceWork receives.
            AsyncTask task = new AsyncTask(openDeviceCallback, wpdPath);
            task.Start(true);
            return task;
        }

        private static bool OpenDeviceWork(AsyncTask task, object state)
        {
            // The as cast turns any non-string state into null before the device check.
            string devicePath = state as string;
            return DeviceRegistry.IsDeviceOpenable(devicePath);
        }

        public static void KillProcess(int processId)
        {
            // GetProcessById throws if no process has that id, and Kill can throw too; neither is
            // caught here, so callers see the exception.
            Process process = Process.GetProcessById(processId);
            process.Kill();
        }

        /// <summary>
        /// 强制进程以前执行完。
        /// </summary>
        /// <param name="process">进程对象</param>
        /// <param name="procName">进程名</param>
        public static void KillProcess(Process process, string procName)
        {
            // The caller's value is cleared, so the logged name comes only from
            // process.ProcessName in the administrator branch and is empty otherwise.
            procName = string.Empty;
            try
            {
                if (OSUtils.IsAdminUser)
                {
                    // An already-exited process is left alone; otherwise it is killed and its
                    // handle disposed.
                    if (!process.HasExited)
                    {
                        if (string.IsNullOrEmpty(procName))
                        {
                            procName = process.ProcessName;
                        }
                        process.Kill();
                        process.Dispose();
                    }
                }
                else
                {
                    // Non-administrators reach the process again through its id; exceptions thrown
                    // there are caught and logged below.
                    KillProcess(process.Id);
                }
            }
            catch (Exception ex)
            {
                Loger.WriteLine(string.Format(EncodedStrings.ReadPackedString(3476), procName), ex);
            }
        }

        /// <summary>
        /// Members start at 1, so default(DeviceAction), which is 0, is not a defined member.
        /// </summary>
        public enum DeviceAction
        {
            Enable = 1,
            Disable,
            PropChange,
            Start,
            Stop
        }

        /// <summary>
        /// Numbered from 1; ControlServiceElevated sends these names, not their numbers, to the
        /// helper.
        /// </summary>
        public enum ServiceCommand
        {
            Start = 1,
            Stop,
            Pause,
            Contune,
            Disable
        }
    }
}
