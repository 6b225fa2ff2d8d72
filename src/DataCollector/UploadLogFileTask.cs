/*
 * Background task that flushes every trace listener, deletes the top-level log files, zips all
 * files still under the app data folder into one timestamped archive and submits it. It reports
 * true only when a non-empty archive was built and submitted.
 */
using System;
using System.IO;
using System.Diagnostics;
using ZALRELIN.Device;
using ZALRELIN.Configuration;
using ZALRELIN.Common;
using ZALRELIN.UI.DataCollectUtil;

namespace DataCollector
{
    public class UploadLogFileTask: AsyncTask
    {
        public UploadLogFileTask()
        {
        }

        /// <summary>
        /// Any exception from listing, deleting, zipping or submitting is swallowed by the empty
        /// catch, and the method then returns false, as it also does when there is nothing to zip.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            // Flushing first lets buffered trace output reach its files before the folder is read.
            foreach (TraceListener tl in Trace.Listeners)
                tl.Flush();

            string myLogFileDir = BaseConfig.MyAppDataPath;

            try
            {
                string[] logFiles = Directory.GetFiles(myLogFileDir, "*." + BaseConfig.LogFileExtensionName, SearchOption.TopDirectoryOnly);
                foreach (string file in logFiles)
                {
                    File.Delete(file);
                }

                // Name example: local time stamp, an underscore, Environment.TickCount in
                // lowercase hex (255 gives ff, a negative count such as -1 gives ffffffff), then
                // the zip extension. The tick part tells apart two runs in the same second.
                string zipLogFileName = String.Format("{0}_{1:x}.{2}", DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss"), Environment.TickCount, BaseConfig.ZipFileExtensionName);
                string zipLogFilePath = Path.Combine(myLogFileDir, zipLogFileName);

                // The list is taken before the archive exists, so the new zip is not packed into
                // itself, and files in subdirectories are included.
                string[] needToZipFiles = Directory.GetFiles(myLogFileDir, "*.*", SearchOption.AllDirectories);
                if (needToZipFiles.Length > 0)
                {
                    ZipHelper.ZipFileList(needToZipFiles, zipLogFilePath);
                    if (File.Exists(zipLogFilePath))
                    {
                        FileInfo fileInfo = new FileInfo(zipLogFilePath);
                        if (fileInfo.Length > 0)
                        {
                            DataCollectorHelper.SubmitLogFile(zipLogFilePath);
                            return true;
                        }
                    }
                } 
            }
            catch { }

            return false;
        }
    }
}
