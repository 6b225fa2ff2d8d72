using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// A phone's state as adb reports it ("device", "offline", "unauthorized", "recovery", "bootloader"), or
    /// NoDevice when adb does not list it. Online is the "device" state under the name the callers test.
    /// </summary>
    public enum AndroidDeviceStatus
    {
        NoDevice,
        Device,
        Offline,
        Unauthorized,
        Bootloader,
        Recovery,
        Online = Device
    }

    /// <summary>
    /// The outcome of starting or stopping an app through adb; zero is success.
    /// </summary>
    public enum StartUpResult
    {
        Success = 0,
        Failure,
        ActivityNotFound,
        cancelled
    }

    /// <summary>
    /// One run of the adb program (BaseConfig's Drivers.ADBPath): its output is what the program wrote on
    /// both of its streams. A command that adb itself reports as failed ("error: ..." on exit code 0, as old
    /// versions do, or a "Failure" from the package manager) fails the task.
    /// </summary>
    internal class AdbCommandTask : AsyncProcessTask
    {
        public AdbCommandTask(string program, string arguments, SyncCompletedHandler completed, object userState)
            : base(AdbHelper.CreateStartInfo(program, arguments), ExecuteWait.UntilTerminated, completed, userState)
        {
        }

        public string Output
        {
            get { return (Result as string) + this.outputString; }
        }

        protected override bool OnWork(object workUserState)
        {
            bool success = base.OnWork(workUserState);
            string output = Output;
            if (success && (output.StartsWith("error:", StringComparison.Ordinal) || output.Contains("Failure")))
            {
                ErrorText = output.Trim();
                success = IsSuccess = false;
            }
            return success;
        }
    }

    /// <summary>
    /// The phone's side of adb: each member runs the adb program with "-s serial" before the command (no
    /// serial for commands to the adb server itself, such as "connect" or "devices").
    /// </summary>
    public static class AdbHelper
    {
        internal static ProcessStartInfo CreateStartInfo(string program, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
            startInfo.CreateNoWindow = true;
            return startInfo;
        }

        private static string Arguments(string command, string serial)
        {
            return string.IsNullOrEmpty(serial) ? command : string.Format("-s {0} {1}", serial, command);
        }

        internal static AdbCommandTask CreateTask(string command, string serial, SyncCompletedHandler completed, object userState)
        {
            return new AdbCommandTask(BaseConfig.Instance.Drivers.ADBPath, Arguments(command, serial), completed, userState);
        }

        /// <summary>
        /// Runs the task in the caller's task when there is one, else on this thread; a timeout above zero
        /// cancels a run that takes longer.
        /// </summary>
        internal static bool Run(IAsyncTaskExecution task, AsyncTask command, int timeout)
        {
            if (timeout > 0)
            {
                command.Start();
                if (!command.WaitDone(timeout))
                {
                    command.Cancel();
                    return false;
                }
                return command.IsSuccess;
            }
            return task != null ? task.ExecuteTask(command) : command.Run();
        }

        public static AsyncTask GetExecuteTask(string command, string serial)
        {
            return GetExecuteTask(command, serial, null, null);
        }

        public static AsyncTask GetExecuteTask(string command, string serial, SyncCompletedHandler completed, object userState)
        {
            return CreateTask(command, serial, completed, userState);
        }

        public static bool Execute(IAsyncTaskExecution task, string command, string serial, out string output)
        {
            return Execute(task, command, serial, -1, out output);
        }

        private static bool Execute(IAsyncTaskExecution task, string command, string serial, int timeout, out string output)
        {
            AdbCommandTask adb = CreateTask(command, serial, null, null);
            bool success = Run(task, adb, timeout);
            output = adb.Output;
            return success;
        }

        /// <summary>
        /// The serials of the phones adb lists, in any state.
        /// </summary>
        public static string[] GetDevices(IAsyncTaskExecution task)
        {
            string output;
            Execute(task, "devices", string.Empty, out output);
            var serials = new System.Collections.Generic.List<string>();
            foreach (string line in output.Split('\n'))
            {
                string[] fields = line.Trim().Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 2 && !line.StartsWith("List of devices", StringComparison.Ordinal) && !line.StartsWith("*", StringComparison.Ordinal))
                {
                    serials.Add(fields[0]);
                }
            }
            return serials.ToArray();
        }

        public static AndroidDeviceStatus GetDeviceState(IAsyncTaskExecution task, string serial)
        {
            string output;
            return Execute(task, "get-state", serial, out output) ? GetDeviceState(output) : AndroidDeviceStatus.NoDevice;
        }

        /// <summary>
        /// Reads a state text as adb writes it ("device", "offline" ...); any other text is NoDevice.
        /// </summary>
        public static AndroidDeviceStatus GetDeviceState(string stateText)
        {
            switch ((stateText ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "device":
                    return AndroidDeviceStatus.Device;
                case "offline":
                    return AndroidDeviceStatus.Offline;
                case "unauthorized":
                    return AndroidDeviceStatus.Unauthorized;
                case "recovery":
                    return AndroidDeviceStatus.Recovery;
                case "bootloader":
                    return AndroidDeviceStatus.Bootloader;
                default:
                    return AndroidDeviceStatus.NoDevice;
            }
        }

        public static bool GetDeviceSerialNo(IAsyncTaskExecution task, string serial, int timeout, ref string output)
        {
            string text;
            bool success = Execute(task, "get-serialno", serial, timeout, out text);
            output = text.Trim();
            return success;
        }

        /// <summary>
        /// Reads one system property ("shell getprop name"); an empty answer is a success with an empty value.
        /// </summary>
        public static bool GetDeviceProp(IAsyncTaskExecution task, string serial, string name, int timeout, out string value)
        {
            string output;
            bool success = Execute(task, "shell getprop " + name, serial, timeout, out output);
            value = success ? output.Trim() : null;
            return success;
        }

        public static bool GetDeviceModel(IAsyncTaskExecution task, string serial, out string model)
        {
            return GetDeviceProp(task, serial, "ro.product.model", -1, out model) && !string.IsNullOrEmpty(model);
        }

        public static bool GetDeviceBuildVersion(IAsyncTaskExecution task, string serial, int timeout, out string version)
        {
            return GetDeviceProp(task, serial, "ro.build.version.release", timeout, out version) && !string.IsNullOrEmpty(version);
        }

        public static bool GetDeviceBuildSdk(IAsyncTaskExecution task, string serial, int timeout, out string version)
        {
            return GetDeviceProp(task, serial, "ro.build.version.sdk", timeout, out version) && !string.IsNullOrEmpty(version);
        }

        /// <summary>
        /// Forwards a local TCP port to the phone's; a local port of 0 lets adb pick one, and the port it
        /// printed is handed back.
        /// </summary>
        public static bool Forward(IAsyncTaskExecution task, ref int localPort, int remotePort, string serial)
        {
            string output;
            bool success = Execute(task, string.Format(NumberFormatInfo.InvariantInfo, "forward tcp:{0} tcp:{1}", localPort, remotePort), serial, out output);
            int chosen;
            if (success && localPort == 0 && int.TryParse(output.Trim(), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out chosen))
            {
                localPort = chosen;
            }
            return success;
        }

        /// <summary>
        /// Forwards a port that the phone moved to: the same number on both sides.
        /// </summary>
        public static bool Forward(IAsyncTaskExecution task, int port, string serial)
        {
            return Forward(task, ref port, port, serial);
        }

        public static bool UnForward(IAsyncTaskExecution task, int localPort, string serial)
        {
            string output;
            return Execute(task, string.Format(NumberFormatInfo.InvariantInfo, "forward --remove tcp:{0}", localPort), serial, out output);
        }

        public static void KillADBServer(IAsyncTaskExecution task)
        {
            string output;
            Execute(task, "kill-server", string.Empty, out output);
        }

        /// <summary>
        /// Asks adb to drop and re-open the phone's connection, which shows the phone's authorization prompt
        /// again.
        /// </summary>
        public static AsyncTask GetRetryAuthTask(string serial)
        {
            return GetRetryAuthTask(serial, null, null);
        }

        public static AsyncTask GetRetryAuthTask(string serial, SyncCompletedHandler completed, object userState)
        {
            return CreateTask("reconnect", serial, completed, userState);
        }

        /// <summary>
        /// A task that runs until it is closed, writing a line each time the phone's state changes.
        /// </summary>
        public static AsyncTask GetStatusWindowTask(IAsyncTaskExecution task, string serial, SyncCompletedHandler completed, object userState)
        {
            return CreateTask("status-window", serial, completed, userState);
        }

        /// <summary>
        /// The installed package's version ("shell dumpsys package"): false when the package is not there.
        /// </summary>
        public static bool GetPackageVersion(IAsyncTaskExecution task, string serial, string packageName, out string versionName, out int versionCode)
        {
            versionName = null;
            versionCode = 0;
            string output;
            if (!Execute(task, "shell dumpsys package " + packageName, serial, out output))
            {
                return false;
            }
            bool found = false;
            foreach (string field in output.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (field.StartsWith("versionName=", StringComparison.Ordinal))
                {
                    versionName = field.Substring("versionName=".Length);
                }
                else if (field.StartsWith("versionCode=", StringComparison.Ordinal))
                {
                    found = int.TryParse(field.Substring("versionCode=".Length), NumberStyles.Integer, NumberFormatInfo.InvariantInfo, out versionCode);
                }
            }
            return found;
        }

        /// <summary>
        /// Starts an activity ("shell am start" with the given arguments).
        /// </summary>
        public static StartUpResult StartUp(string arguments, string serial, IAsyncTaskExecution task)
        {
            return Activity("shell am start " + arguments, serial, task);
        }

        /// <summary>
        /// Stops an app ("shell am force-stop"); a phone that does not know the command throws
        /// UnknownCommandException.
        /// </summary>
        public static StartUpResult Stop(string executableName, string serial, IAsyncTaskExecution task)
        {
            return Activity("shell am force-stop " + executableName, serial, task);
        }

        private static StartUpResult Activity(string command, string serial, IAsyncTaskExecution task)
        {
            AdbCommandTask adb = CreateTask(command, serial, null, null);
            bool success = Run(task, adb, -1);
            string output = adb.Output;
            if (adb.IsCancelled)
            {
                return StartUpResult.cancelled;
            }
            if (output.IndexOf("Unknown command", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                throw new UnknownCommandException(command);
            }
            if (output.Contains("does not exist"))
            {
                return StartUpResult.ActivityNotFound;
            }
            return success && !output.StartsWith("Error", StringComparison.Ordinal) ? StartUpResult.Success : StartUpResult.Failure;
        }
    }

    /// <summary>
    /// fastboot, the phone's boot loader protocol, reached through the same program as adb (BaseConfig's
    /// Drivers.FastbootPath).
    /// </summary>
    public static class FastbootHelper
    {
        /// <summary>
        /// Runs a fastboot command; the answer is what the program wrote, empty when it wrote nothing.
        /// </summary>
        public static string Execute(IAsyncTaskExecution task, string command, string serial)
        {
            AdbCommandTask fastboot = new AdbCommandTask(BaseConfig.Instance.Drivers.FastbootPath, string.Format("-s {0} {1}", serial, command), null, null);
            AdbHelper.Run(task, fastboot, -1);
            return fastboot.Output.Trim();
        }

        public static IAsyncReadLineTask GetStatusWindowTask(IAsyncTaskExecution task, string serial, SyncCompletedHandler completed, object userState)
        {
            return new AdbCommandTask(BaseConfig.Instance.Drivers.FastbootPath, string.Format("-s {0} status-window", serial), completed, userState);
        }
    }

    /// <summary>
    /// Files to and from the phone through "adb push" and "adb pull"; a stream that is not a local file goes
    /// through a temporary file.
    /// </summary>
    public static class ADBFileHelper
    {
        public static AsyncTask PushFile(string serial, IStreamSource source, string remotePath, bool overwrite, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask("PushFile", delegate(AsyncTask task, object arg)
            {
                string temporary = null;
                try
                {
                    string localPath = LocalFile(source, out temporary);
                    string text;
                    return AdbHelper.Execute(task, string.Format("push \"{0}\" \"{1}\"", localPath, remotePath), serial, out text);
                }
                finally
                {
                    if (temporary != null)
                    {
                        File.Delete(temporary);
                    }
                }
            }, null, completed, userState);
        }

        /// <summary>
        /// The source's own file when it is a file on this computer; else a temporary copy of it, whose
        /// path is also given in temporary for the caller to delete (even when the copy fails).
        /// </summary>
        internal static string LocalFile(IStreamSource source, out string temporary)
        {
            IFileSystemInfo file = source as IFileSystemInfo;
            temporary = null;
            if (file != null && File.Exists(file.FullName))
            {
                return file.FullName;
            }
            temporary = Path.GetTempFileName();
            using (Stream input = source.OpenRead(FileOptions.SequentialScan))
            using (Stream output = File.Create(temporary))
            {
                input.CopyTo(output);
            }
            return temporary;
        }

        public static AsyncTask PullFile(string serial, string remotePath, IStreamStorage storage, bool overwrite, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask("PullFile", delegate(AsyncTask task, object arg)
            {
                string temporary = Path.GetTempFileName();
                try
                {
                    string text;
                    if (!AdbHelper.Execute(task, string.Format("pull \"{0}\" \"{1}\"", remotePath, temporary), serial, out text))
                    {
                        return false;
                    }
                    using (Stream input = File.OpenRead(temporary))
                    using (Stream output = storage.Create(FileOptions.SequentialScan))
                    {
                        input.CopyTo(output);
                    }
                    return true;
                }
                finally
                {
                    File.Delete(temporary);
                }
            }, null, completed, userState);
        }
    }

    /// <summary>
    /// Installs and moves apps through "adb install" (-r to replace, -d to allow a downgrade, -s for the SD
    /// card, -f for the phone's memory).
    /// </summary>
    public static class AndroidAppHelper
    {
        public static AsyncTask InstallApp(string serial, IStreamSource source, AppInstallMedia media, AppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            string flags = "-r";
            if ((options & AppInstallOptions.AllowDowngrade) == AppInstallOptions.AllowDowngrade)
            {
                flags += " -d";
            }
            if (media == AppInstallMedia.SD)
            {
                flags += " -s";
            }
            else if (media == AppInstallMedia.Memory)
            {
                flags += " -f";
            }
            return new AsyncTask("InstallApp", delegate(AsyncTask task, object arg)
            {
                string temporary = null;
                try
                {
                    string localPath = ADBFileHelper.LocalFile(source, out temporary);
                    task.OnStepChanging("Upload", TaskStep.Upload);
                    string text;
                    return AdbHelper.Execute(task, string.Format("install {0} \"{1}\"", flags, localPath), serial, out text);
                }
                finally
                {
                    if (temporary != null)
                    {
                        File.Delete(temporary);
                    }
                }
            }, null, completed, userState);
        }

        /// <summary>
        /// Moves an installed app by installing its package file again on the other medium.
        /// </summary>
        public static AsyncTask MoveAppPlace(string serial, string packagePath, AppInstallMedia media, AndroidAppInstallOptions options, SyncCompletedHandler completed, object userState)
        {
            string flags = media == AppInstallMedia.SD ? "-s" : "-f";
            if ((options & AndroidAppInstallOptions.Replace) == AndroidAppInstallOptions.Replace)
            {
                flags = "-r " + flags;
            }
            return CreateShellTask(string.Format("shell pm install {0} \"{1}\"", flags, packagePath), serial, completed, userState);
        }

        private static AsyncTask CreateShellTask(string command, string serial, SyncCompletedHandler completed, object userState)
        {
            return AdbHelper.CreateTask(command, serial, completed, userState);
        }
    }

    [Flags]
    public enum AndroidAppInstallOptions
    {
        None = 0,
        Replace = 1
    }

    /// <summary>
    /// Removes a package ("adb uninstall", -k to keep its data).
    /// </summary>
    internal class AppUninstallTask : AdbCommandTask
    {
        public AppUninstallTask(string serial, string packageName, AppUninstallOptions options, SyncCompletedHandler completed, object userState)
            : base(BaseConfig.Instance.Drivers.ADBPath,
                  string.Format("-s {0} uninstall {1}{2}", serial, (options & AppUninstallOptions.KeepData) == AppUninstallOptions.KeepData ? "-k " : string.Empty, packageName),
                  completed, userState)
        {
        }
    }

    /// <summary>
    /// The phone's screen through "adb exec-out screencap -p" (a PNG on standard output).
    /// </summary>
    internal class ScreenshotCapture
    {
        private string serial;

        public ScreenshotCapture(string serial)
        {
            this.serial = serial;
        }

        public Bitmap Execute()
        {
            ProcessStartInfo startInfo = AdbHelper.CreateStartInfo(BaseConfig.Instance.Drivers.ADBPath, string.Format("-s {0} exec-out screencap -p", this.serial));
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            using (Process process = Process.Start(startInfo))
            {
                MemoryStream image = new MemoryStream();
                process.StandardOutput.BaseStream.CopyTo(image);
                process.WaitForExit();
                if (process.ExitCode != 0 || image.Length == 0)
                {
                    return null;
                }
                image.Position = 0;
                return new Bitmap(image);
            }
        }
    }

    /// <summary>
    /// adb or the phone refused a command it does not know.
    /// </summary>
    public class UnknownCommandException : Exception
    {
        public UnknownCommandException(string command)
            : base("Unknown command: " + command)
        {
        }
    }
}
