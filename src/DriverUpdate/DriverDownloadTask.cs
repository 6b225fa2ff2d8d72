/*
 * Checks a server for drivers it already has for one hardware ID and OS value, exports the local
 * driver into a per-device work folder with an external tool, zips it, and uploads it when its
 * hash is new. OnWork chains CheckDriver, ExportDriver and UploadDriver with short-circuit
 * evaluation, so each step runs only if the one before it succeeded. CheckDriver fills
 * knownHashes, deviceClass and deviceVendor, ExportDriver sets zipFilePath and driverHash, and
 * UploadDriver reads all of them, so the order matters. Failures are reported through ErrorText
 * and the related base members.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;
using ZALRELIN.Net;

namespace DriverUpdate
{
    internal class DriverDownloadTask : AsyncTask
    {
        /// <summary>
        /// Hash of the exported driver, set by ExportDriver; it stays null until an export
        /// succeeds.
        /// </summary>
        private string driverHash;

        /// <summary>
        /// Path of the zip built by ExportDriver and sent by UploadDriver.
        /// </summary>
        private string zipFilePath;

        private string hardwareId = string.Empty;

        /// <summary>
        /// A value of -1 marks a missing OS value, and CheckDriver refuses to run with it.
        /// </summary>
        private int osInfo = -1;

        /// <summary>
        /// Filled from the check response; the last list item that carries the token wins, and the
        /// field stays empty if no item does.
        /// </summary>
        private string deviceClass = string.Empty;

        private string deviceVendor = string.Empty;

        private string driverSourcePath = string.Empty;

        private string clientParameter = string.Empty;

        private string extraParameter = string.Empty;

        /// <summary>
        /// Used as a set of hashes the server already lists; the values are always null.
        /// </summary>
        private Dictionary<string, object> knownHashes = new Dictionary<string, object>();

        public DriverDownloadTask(string hardwareId, int osInfo, string driverSourcePath, string clientParameter, string extraParameter)
        {
            // Normalized at construction, so every request and the work folder use the
            // '#'-separated form.
            this.hardwareId = this.NormalizeHardwareId(hardwareId);
            this.osInfo = osInfo;
            this.driverSourcePath = driverSourcePath;
            this.clientParameter = clientParameter;
            this.extraParameter = extraParameter;
        }

        public static readonly string CheckUrl = StringTable.GetString(1034);

        public static readonly string DownloadUrl = StringTable.GetString(1186);

        /// <summary>
        /// Each read builds a folder under the app data path named after the hardware ID with
        /// backslashes turned into dashes, and creates it if missing; for example
        /// USB\VID_1234&amp;PID_5678 is stored as USB\VID_1234#PID_5678 and maps to the folder
        /// USB-VID_1234#PID_5678.
        /// </summary>
        private string WorkDirectory
        {
            get
            {
                string directory = Path.Combine(BaseConfig.MyAppDataPath, StringTable.GetString(416));
                directory = Path.Combine(directory, this.hardwareId.Replace('\\', '-'));
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                return directory;
            }
        }

        protected override bool OnWork(object workUserState)
        {
            // An empty hash, or one the server already lists, ends the task with false and no
            // upload.
            return this.CheckDriver() && this.ExportDriver(this.driverSourcePath, this.WorkDirectory) && !string.IsNullOrEmpty(this.driverHash) && !this.knownHashes.ContainsKey(this.driverHash) && this.UploadDriver();
        }

        /// <summary>
        /// Replaces every '&amp;' with '#'; null or empty input is returned unchanged.
        /// </summary>
        private string NormalizeHardwareId(string hardwareId)
        {
            if (!string.IsNullOrEmpty(hardwareId))
            {
                return hardwareId.Replace('&', '#');
            }
            return hardwareId;
        }

        /// <summary>
        /// Sends one request to DownloadUrl with the hardware ID, device class and vendor, the USB
        /// IDs parsed from the normalized hardware ID, the OS value, both caller parameters, the
        /// hash, the zip file name and the zip file itself.
        /// </summary>
        private bool UploadDriver()
        {
            List<RequestParameter> parameters = new List<RequestParameter>();
            parameters.Add(new RequestParameter(StringTable.GetString(136), this.hardwareId));
            parameters.Add(new RequestParameter(StringTable.GetString(443), this.deviceClass));
            parameters.Add(new RequestParameter(StringTable.GetString(450), this.deviceVendor));
            parameters.Add(new RequestParameter(StringTable.GetString(149), UsbIdentifierHelper.GetVendorId(this.hardwareId)));
            parameters.Add(new RequestParameter(StringTable.GetString(156), UsbIdentifierHelper.GetProductId(this.hardwareId)));
            parameters.Add(new RequestParameter(StringTable.GetString(163), UsbIdentifierHelper.GetRevision(this.hardwareId)));
            parameters.Add(new RequestParameter(StringTable.GetString(168), this.osInfo.ToString()));
            parameters.Add(new RequestParameter(StringTable.GetString(457), this.clientParameter));
            parameters.Add(new RequestParameter(StringTable.GetString(472), this.driverHash));
            parameters.Add(new RequestParameter(StringTable.GetString(493), this.extraParameter));
            string fileName = Path.GetFileName(this.zipFilePath);
            parameters.Add(new RequestParameter(StringTable.GetString(512), fileName));
            parameters.Add(new RequestFileParameter(StringTable.GetString(529), this.zipFilePath));
            WasTimestampRequestTask uploadRequest = new WasTimestampRequestTask(DriverDownloadTask.DownloadUrl, true, true, parameters.ToArray());
            bool uploaded = base.ExecuteTask(uploadRequest);
            // On failure the server's response, if there is one, becomes ErrorText; otherwise
            // ErrorText is not set here.
            if (!uploaded && uploadRequest.ResultObject != null)
            {
                base.ErrorText = uploadRequest.ResultObject.ToString();
            }
            // Returns the request result, so a failed upload counts as failure for OnWork.
            return uploaded;
        }

        /// <summary>
        /// Validates the inputs, then asks CheckUrl what the server has for this hardware ID and
        /// OS. It returns false on invalid input, a failed request, a missing response, or a status
        /// token equal to one string-table value, and true otherwise, even when the list token is
        /// absent.
        /// </summary>
        private bool CheckDriver()
        {
            if (string.IsNullOrEmpty(this.hardwareId))
            {
                base.ErrorText = StringTable.GetString(550);
                return false;
            }
            if (this.osInfo == -1)
            {
                base.ErrorText = string.Format(StringTable.GetString(587), this.osInfo);
                return false;
            }
            WasTimestampRequestTask checkRequest = new WasTimestampRequestTask(DriverDownloadTask.CheckUrl, true, true, new RequestParameter[]
            {
                new RequestParameter(StringTable.GetString(136), this.hardwareId),
                new RequestParameter(StringTable.GetString(168), this.osInfo.ToString())
            });
            bool result = base.ExecuteTask(checkRequest);
            JObject resultObject = checkRequest.ResultObject;
            if (!result || resultObject == null)
            {
                return false;
            }
            object value = resultObject.SelectToken(StringTable.GetString(620));
            // A status equal to this string-table value stops the task with a fixed error text.
            if (value.ToString() == StringTable.GetString(643))
            {
                base.ErrorText = StringTable.GetString(646);
                return false;
            }
            JToken listToken = resultObject.SelectToken(StringTable.GetString(689));
            JArray items;
            // A missing or non-array list leaves knownHashes empty, so any exported hash counts as
            // new.
            if ((items = (listToken as JArray)) != null)
            {
                using (IEnumerator<JToken> enumerator = items.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        JToken item = enumerator.Current;
                        object classValue = item.SelectToken(StringTable.GetString(443));
                        if (classValue != null)
                        {
                            this.deviceClass = classValue.ToString();
                        }
                        object vendorValue = item.SelectToken(StringTable.GetString(450));
                        if (vendorValue != null)
                        {
                            this.deviceVendor = vendorValue.ToString();
                        }
                        object hashValue = item.SelectToken(StringTable.GetString(698));
                        if (hashValue != null)
                        {
                            string hash = hashValue.ToString();
                            // Empty hashes are ignored, and duplicates are added only once.
                            if (!string.IsNullOrEmpty(hash) && !this.knownHashes.ContainsKey(hash))
                            {
                                this.knownHashes.Add(hash, null);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs an external tool from the app folder with a hidden window and redirected output,
        /// passing a driver source path and the output folder. It maps the exit code: 1 means
        /// success, 0 and 2 give fixed error texts, and any other code copies the process task's
        /// error state.
        /// </summary>
        private bool ExportDriver(string sourcePath, string outputDirectory)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(BaseConfig.AppPath, StringTable.GetString(727)));
            startInfo.ErrorDialogParentHandle = IntPtr.Zero;
            startInfo.CreateNoWindow = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.Arguments = string.Format(StringTable.GetString(758), this.driverSourcePath, outputDirectory);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            bool result = false;
            AsyncProcessTask exportProcess = new AsyncProcessTask(startInfo, null, null);
            // The return value of ExecuteTask is ignored; only ExitCode decides the outcome.
            base.ExecuteTask(exportProcess);
            int exitCode = exportProcess.ExitCode;
            if (exitCode != 0)
            {
                if (exitCode != 1)
                {
                    if (exitCode != 2)
                    {
                        base.Error = exportProcess.Error;
                        base.ErrorCode = exportProcess.ErrorCode;
                        base.ErrorText = exportProcess.ErrorText;
                        result = false;
                    }
                    else
                    {
                        base.ErrorText = StringTable.GetString(946);
                        result = false;
                    }
                }
                else
                {
                    // The zip path is the output folder path with a string-table suffix appended
                    // as text, not combined as a child path.
                    this.zipFilePath = outputDirectory + StringTable.GetString(854);
                    ZipHelper.ZipDirectory(outputDirectory, this.zipFilePath);
                    // The hash comes from the exported folder rather than the zip, so the
                    // known-hash check compares export contents.
                    this.driverHash = this.ComputeDriverHash(outputDirectory);
                    if (string.IsNullOrEmpty(this.driverHash))
                    {
                        base.ErrorText = StringTable.GetString(863);
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            else
            {
                base.ErrorText = StringTable.GetString(783);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Hashes the first file that matches a string-table pattern in the folder's top level.
        /// GetFiles does not guarantee any order, so with several matches the file used is
        /// whichever is listed first. It returns an empty string when nothing matches, and
        /// ExportDriver treats that as failure.
        /// </summary>
        private string ComputeDriverHash(string directory)
        {
            string[] files = Directory.GetFiles(directory, StringTable.GetString(1023));
            if (files != null && files.Length > 0)
            {
                return HashHelper.ComputeFileMD5(files[0], true);
            }
            return string.Empty;
        }
    }
}
