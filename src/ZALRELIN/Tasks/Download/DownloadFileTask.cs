/*
 * Downloads one URL into a local folder as an async task and supports resuming an interrupted
 * download. Bytes go to a temporary file, the destination name plus the ".wafdl" extension, which
 * is moved onto the final path once the task can continue. OnWork calls DownloadFile, which asks
 * SendRequest for a response; SendRequest sets headers and a Range from the saved progress,
 * follows 302 redirects and reads the name from Content-Disposition. DownloadFile then picks the
 * output path with GetOutputFileName, applies the exist-behavior skip checks and hands the
 * response to DownloadHttpResponse, which streams, reports progress and computes speed. The
 * downloadedLength and totalLength fields persist between runs and decide whether the next request
 * resumes. The request and response fields are kept only so OnCanceling can abort them.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

using ZALRELIN.Common;
using ZALRELIN.Device;

#endregion

namespace ZALRELIN.Tasks.Download
{
    /// <summary>
    /// 文件下载任务类（支持断点续传）。
    /// </summary>
    public class DownloadFileTask : AsyncTask, IDownloadFileTask
    {

        /// <summary>
        /// Header read by GetHttpFileName to find a server-suggested file name.
        /// </summary>
        private const string ContentDispositionName = "Content-Disposition";
        /// <summary>
        /// Prefix of the Content-Disposition parameter whose value becomes the file name; a
        /// "filename*=" parameter does not match it.
        /// </summary>
        private const string ffileNameName = "filename=";
        /// <summary>
        /// Appended to the destination path by the DestFileName setter to name the temporary file
        /// that receives bytes until the move.
        /// </summary>
        private const string fileDownloadTaskExtension = ".wafdl";

        /// <summary>
        /// Output directory; GetFileName and GetOutputFileName combine it with the file name.
        /// </summary>
        string folder;
        string inputFileName;
        string sourceUrl;
        /// <summary>
        /// Sent as the Referer header; when empty, SendRequest uses the request URI up to its path.
        /// </summary>
        string refererUrl;
        string destFileName;
        /// <summary>
        /// Always derived from destFileName by the DestFileName setter, so assign DestFileName
        /// rather than this field.
        /// </summary>
        string tempFileName;
        /// <summary>
        /// Unsanitized name from the input, the URL or Content-Disposition; GetOutputFileName
        /// cleans and shortens it.
        /// </summary>
        string httpFileName;
        /// <summary>
        /// Extension without its leading dot; when set, it overrides the extension found in
        /// httpFileName.
        /// </summary>
        string fileExtension;
        /// <summary>
        /// Zero or less means the server length is unknown; progress then runs against a growing
        /// estimate instead.
        /// </summary>
        long totalLength;
        /// <summary>
        /// Bytes already written to the temporary file; a nonzero value together with a known total
        /// makes SendRequest ask for a byte range.
        /// </summary>
        long downloadedLength;
        DownloadFileExistBehavior existBehavior;
        string userAgent = string.Empty;
        string cookie = string.Empty;
        DateTime startTime;
        /// <summary>
        /// Set when a response arrives and consumed by OnWork and RemainingTime to add the transfer
        /// time to elapsedTime.
        /// </summary>
        DateTime pauseTime;
        TimeSpan elapsedTime;
        /// <summary>
        /// Held only while GetResponse is running, so OnCanceling can abort a request that is
        /// blocked waiting.
        /// </summary>
        WebRequest request;
        /// <summary>
        /// Held while the body is read, so OnCanceling can close it and end a blocked read.
        /// </summary>
        WebResponse response;

        /// <summary>
        /// Bytes per second, measured over the last refresh window.
        /// </summary>
        int speed;
        /// <summary>
        /// Milliseconds between progress and speed updates while reading.
        /// </summary>
        int refreshSpeedInterval = 200;

        /// <summary>
        /// 初始化文件下载任务类。
        /// </summary>
        /// <param name="filePath">文件路径。</param>
        /// <param name="sourceUrl">源URL。</param>
        public DownloadFileTask(string filePath, string sourceUrl, string pageUrl, DownloadFileExistBehavior existBehavior, object userState)
            : this(Path.GetDirectoryName(filePath), Path.GetFileName(filePath), sourceUrl, pageUrl, existBehavior, userState)
        {
        }

        /// <summary>
        /// 初始化文件下载任务类。
        /// </summary>
        /// <param name="folderPath">文件夹路径。</param>
        /// <param name="fileName">文件名。</param>
        /// <param name="sourceUrl">源URL。</param>
        public DownloadFileTask(string folderPath, string fileName,
            string sourceUrl, string pageUrl, DownloadFileExistBehavior existBehavior, object userState)
        {
            // Both constructors share this one, and the other only splits a full path into folder
            // and name.
            this.folder = folderPath;
            this.inputFileName = fileName;
            this.sourceUrl = sourceUrl;
            this.refererUrl = pageUrl;
            this.existBehavior = existBehavior;
            this.userState = userState;
            this.startTime = DateTime.Now;

            // Builds a Uri from sourceUrl, so the URL must be absolute and valid, and presets
            // httpFileName, fileExtension and DestFileName before any request is made.
            GetFileName(new Uri(sourceUrl), fileName);
            this.userAgent = Texts.DefaultBrowserUTE;
            this.elapsedTime = TimeSpan.Zero;
        }

        /// <summary>
        /// 重新开始下载文件。
        /// </summary>
        public void Restart()
        {
            // Reset runs first so the public Start below, which resets only a task in End state,
            // begins from a cleared state.
            Reset();
            Start();
        }

        /// <summary>
        /// 执行工作。
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            // Keeps the first start time when a task is run again after the constructor has set
            // it.
            if (startTime == DateTime.MinValue)
            {
                startTime = DateTime.Now;
            }
            DownloadFile(this.sourceUrl);
            // DownloadFile sets pauseTime when a response arrives; the span from then to now is
            // added here and the marker cleared so the next run does not count it twice.
            if (pauseTime != DateTime.MinValue)
            {
                elapsedTime += DateTime.Now - pauseTime;
                pauseTime = DateTime.MinValue;
            }
            return base.OnWork(workUserState);
        }

        /// <summary>
        /// 取消执行。
        /// </summary>
        /// <param name="e">取消任务的事件。</param>
        protected override void OnCanceling(EventArgs e)
        {
            // Aborting the request and closing the response ends a blocking GetResponse or Read on
            // the worker thread, so cancellation takes effect promptly.
            if (request != null)
            {
                request.Abort();
            }
            if (response != null)
            {
                response.Close();
            }
            base.OnCanceling(e);
        }

        /// <summary>
        /// 开始执行任务，如果任务已结束则先重置。
        /// </summary>
        public new void Start()
        {
            // Hides the base Start, so only callers that use this type directly get the automatic
            // reset of a finished task.
            if (State == AsyncTaskState.End)
            {
                Reset();
            }
            base.Start();
        }

        /// <summary>
        /// 完成此任务，失败。
        /// </summary>
        public void Failed()
        {
            DoComplete(false);
        }

        /// <summary>
        /// 完成此任务，失败。
        /// </summary>
        /// <param name="ex">异常。</param>
        public void Failed(Exception ex)
        {
            DoComplete(false, ex);
        }

        /// <summary>
        /// Hook called when Skip is chosen and the destination already exists; the download itself
        /// still proceeds below.
        /// </summary>
        protected virtual void OnGotFile()
        {
        }

        private void DownloadFile(string sourceUrl)
        {
            // The parameter shadows the field; OnWork passes the field, which SendRequest clears
            // after 403, 404, 410 or 503 so that later runs request nothing.
            bool gotFile = existBehavior == DownloadFileExistBehavior.Skip
                && File.Exists(destFileName);

            if (gotFile)
            {
                OnGotFile();
            }

            if (!string.IsNullOrEmpty(sourceUrl))
            {
                WebRequest webRequest = WebRequest.Create(sourceUrl);

                HttpWebRequest hwp = webRequest as HttpWebRequest;
                if (hwp != null)
                {
                    // A null result means the file was already complete, the reply was HTML, the
                    // status was rejected or an exception occurred; SendRequest has already called
                    // Failed where that applies.
                    HttpWebResponse response = this.SendRequest(hwp);

                    if (response != null)
                    {
                        this.response = response;
                        try
                        {
                            // Transfer time is counted from this moment; OnWork adds it to
                            // elapsedTime once the download returns.
                            pauseTime = DateTime.Now;
                            Uri realUri = this.response.ResponseUri;
                            if (realUri != null)
                            {
                                if (!string.IsNullOrEmpty(realUri.ToString()))
                                {
                                    // After a redirect, the name is derived again from the final
                                    // URL's last segment, because an empty name is passed.
                                    if (string.Compare(realUri.ToString(), sourceUrl, true) != 0)
                                    {
                                        string tempFileName = string.Empty;

                                        // Any Content-Disposition name found earlier by
                                        // SendRequest is replaced by this URL-based name.
                                        GetFileName(realUri, tempFileName);
                                    }
                                }
                            }

                            string path = GetOutputFileName();

                            if (existBehavior == DownloadFileExistBehavior.TimeSizeMatchSkip
                                || existBehavior == DownloadFileExistBehavior.Skip)
                            {
                                if (!string.IsNullOrEmpty(path))
                                {
                                    if (File.Exists(path))
                                    {
                                        FileInfo fi = new FileInfo(path);
                                        DateTime sct = fi.CreationTime;
                                        // The comparison relies on DownloadHttpResponse stamping
                                        // finished files with the server Last-Modified time, so a
                                        // file this task downloaded earlier matches when its size
                                        // is unchanged.
                                        if (sct >= response.LastModified)//文件时间与服务器大于或等于
                                        {
                                            if (response.ContentLength == fi.Length)//文件大小相等
                                            {
                                                // Returning leaves the existing file untouched and
                                                // does not mark the task as failed.
                                                return;
                                            }
                                        }
                                    }
                                }
                            }

                            if (CanCreateDirectory(path))
                            {
                                // A 206 status means the server honoured the Range header, so
                                // bytes are appended at downloadedLength instead of overwriting
                                // the file.
                                bool partial = response.StatusCode == HttpStatusCode.PartialContent;
                                this.DownloadHttpResponse(response, path, partial);
                            }
                        }
                        finally
                        {
                            response.Close();
                            this.response = null;
                        }
                    }
                    else
                    {
                        // With no response, the task fails only if no destination file exists and
                        // the download is incomplete or its length is unknown.
                        if (!(File.Exists(destFileName)))
                        {
                            if (downloadedLength < totalLength || totalLength <= 0)
                            {
                                this.Failed();
                            }
                        }
                    }
                }
                else
                {
                    // Non-HTTP requests go through the overridable GetResponse, without range
                    // headers, and are always written from the start.
                    WebResponse response = this.GetResponse(webRequest);
                    try
                    {
                        string path = GetOutputFileName();
                        if (CanCreateDirectory(path))
                        {
                            this.DownloadHttpResponse(response, path, false);
                        }
                    }
                    finally
                    {
                        this.response = null;
                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the response body into an already positioned stream in 4096-byte chunks, updating
        /// downloadedLength, speed and progress, and pausing or cancelling as progress handlers
        /// request.
        /// </summary>
        private void DownloadHttpResponse(WebResponse response, Stream outputStream, bool isPartial)
        {
            using (Stream stream = response.GetResponseStream())
            {
                long tmpTotalLength = response.ContentLength;
                // Works out the denominator used for the percentage; for a resumed 206 reply
                // ContentLength covers only the rest of the file, so the stored full total is used
                // instead.
                if (!isPartial)
                {
                    if (totalLength > 0)
                    {
                        this.TotalLength = tmpTotalLength;
                    }
                    else
                    {
                        tmpTotalLength = totalLength;
                    }
                }
                else
                {
                    tmpTotalLength = totalLength;
                }
                // With no length known, a fixed estimate stands in so the percentage can be
                // computed without dividing by zero.
                if (tmpTotalLength == 0)
                {
                    tmpTotalLength = 20971520;
                }

                long tmpDownloadedLength = this.downloadedLength;
                long lastDownloadedLength = tmpDownloadedLength;

                int startTickCount = System.Environment.TickCount;
                byte[] buffer = new byte[4096];
                int bytesRead;
                do
                {
                    try
                    {
                        bytesRead = stream.Read(buffer, 0, 4096);
                    }
                    catch (IOException ex)
                    {
                        // A read error ends the loop as if the stream had ended, and the task is
                        // marked failed; it is logged only if it was not caused by cancellation.
                        bytesRead = 0;
                        Failed();
                        if (!IsCancelled)
                        {
                            Loger.Write(Texts.DownloadErrorInfo, ex);
                        }
                    }
                    if (bytesRead > 0)
                    {
                        outputStream.Write(buffer, 0, bytesRead);
                        tmpDownloadedLength += bytesRead;
                        this.downloadedLength = tmpDownloadedLength;

                        int newTickCount = System.Environment.TickCount;
                        // Example: 10,000 bytes of a 40,000-byte total gives 25; when the total is
                        // unknown, reaching 50 doubles the estimate, so 10,000 against 20,000
                        // gives 50 and the estimate grows to 40,000.
                        int percent = (int)((tmpDownloadedLength * 100) / tmpTotalLength);
                        if (this.totalLength <= 0)
                        {
                            if (percent >= 50)
                            {
                                tmpTotalLength *= 2;
                            }
                        }

                        // A 100 percent report is always sent, and other reports at most once per
                        // refresh interval.
                        if (percent == 100 || (newTickCount - startTickCount) >= this.refreshSpeedInterval)
                        {
                            if ((newTickCount - startTickCount) > 0)
                            {
                                // Example: 8,192 bytes read over the 200 ms since the last update
                                // gives 8,192 * 1000 / 200 = 40,960 bytes per second.
                                this.speed = (int)(((tmpDownloadedLength - lastDownloadedLength) * 1000) / (newTickCount - startTickCount));
                                lastDownloadedLength = tmpDownloadedLength;
                            }

                            CancelableProgressChangedEventArgs arg = new CancelableProgressChangedEventArgs(
                                percent, this);
                            // A handler pauses the download by setting Pause; the event is raised
                            // again every 3 ms until Pause is cleared, Cancel is set or the task
                            // is cancelled elsewhere.
                            do
                            {
                                OnProgress(arg);

                                if (arg.Cancel)
                                {
                                    Cancel();
                                    break;
                                }
                                if (IsCancelled)
                                {
                                    break;
                                }
                                if (arg.Pause)
                                {
                                    base.Sleep(3);
                                }
                            } while (arg.Pause);
                            // Starting the speed window only when a report is sent means each
                            // speed value covers the full time since the previous report.
                            startTickCount = newTickCount;
                        }
                    }
                    if (IsCancelled)
                    {
                        break;
                    }
                } while (bytesRead > 0);

                if (IsSuccess)
                {
                    // When the total was never known, the byte count becomes the total after a
                    // successful read, and a final 100 percent report is sent.
                    if (this.totalLength <= 0)
                    {
                        this.TotalLength = this.downloadedLength;
                        this.OnProgress(new CancelableProgressChangedEventArgs(100, this));
                    }
                }
            }
        }

        /// <summary>
        /// Opens the temporary file, positions it for a resume, streams the body into it, stamps it
        /// with the server time and then moves it onto outputFileName.
        /// </summary>
        private void DownloadHttpResponse(WebResponse response, string outputFileName, bool isPartial)
        {
            try
            {
                long tmpTotalLength = response.ContentLength;
                // On a full reply, a positive ContentLength becomes the total; a partial reply
                // keeps the total saved from the first response.
                if (!isPartial)
                {
                    if (tmpTotalLength > 0)
                    {
                        this.TotalLength = tmpTotalLength;
                    }
                }

                //初始化文件大小
                if (this.totalLength > 0)
                {
                    // The disk check runs only when the size is known; a download whose size is
                    // unknown skips it.
                    if (!InitFileSize())
                    {
                        this.Failed();
                        return;
                    }
                }

                FileMode mode;

                if (isPartial)//resumed
                {
                    // OpenOrCreate keeps the bytes already written, while Create truncates any
                    // earlier partial file for a full download.
                    mode = FileMode.OpenOrCreate;
                }
                else
                {
                    mode = FileMode.Create;
                }

                using (FileStream fileStream = new FileStream(tempFileName, mode))
                {
                    if (isPartial)
                    {
                        // If the temporary file is shorter than the recorded progress, writing
                        // resumes at its end and the count is lowered to match; the Range already
                        // sent still starts at the old offset.
                        if (fileStream.Length < downloadedLength)
                        {
                            fileStream.Position = fileStream.Length;
                            this.downloadedLength = fileStream.Position;
                        }
                        fileStream.Position = this.downloadedLength;
                    }
                    DownloadHttpResponse(response, fileStream, isPartial);

                    HttpWebResponse hresp = response as HttpWebResponse;
                    if (hresp != null)
                    {
                        // These timestamps are what the TimeSizeMatchSkip check in DownloadFile
                        // compares on later runs.
                        FileStreamHelper.SetCreationTime(fileStream, hresp.LastModified);
                        FileStreamHelper.SetLastWriteTime(fileStream, hresp.LastModified);
                    }
                }
                // A cancelled or failed task keeps its temporary file for a later resume;
                // otherwise any existing output is deleted and the temporary file is renamed over
                // it.
                if (CanContinue)
                {
                    if (!File.Exists(outputFileName) || FileUtils.SafeDeleteFile(outputFileName))
                    {
                        File.Move(tempFileName, outputFileName);
                    }
                }
            }
            catch (Exception ex)
            {
                if (!IsCancelled)
                {
                    // An exception after every byte arrived, such as during the timestamp update
                    // or the move, does not mark the task failed.
                    if (this.downloadedLength != this.totalLength)
                    {
                        Failed();
                    }
                    if (ex is IOException)
                    {
                        InitFileSize();
                    }
                    Loger.Write(Texts.DownloadErrorInfo, ex);
                }
            }
        }

        private bool DeleteTempFile()
        {
            bool r = FileUtils.SafeDeleteFile(tempFileName);
            r = FileUtils.SafeDeleteFile(destFileName);
            return r;
        }

        /// <summary>
        /// True when the drive of the destination has at least totalLength free bytes, or when the
        /// total is unknown; any error reading the drive counts as false.
        /// </summary>
        private bool InitFileSize()
        {
            try
            {
                // Path.GetPathRoot returns an empty or null root for a relative destination, which
                // makes DriveInfo throw, so this method returns false.
                DriveInfo driveInfo = new DriveInfo(Path.GetPathRoot(this.destFileName));
                if (this.totalLength > 0)
                {
                    if (driveInfo.AvailableFreeSpace < totalLength)
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Makes sure the parent folder of filePath exists, creating it when its root exists; a
        /// missing root, or a folder that is itself a root, fails the task with
        /// DriveNotFoundException.
        /// </summary>
        private bool CanCreateDirectory(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            bool r = fi.Directory.Exists;
            if (!r)
            {
                if (fi.Directory.Root.Exists && !fi.Directory.Equals(fi.Directory.Root))
                {
                    fi.Directory.Create();
                    r = true;
                }
                else
                {
                    Error = new DriveNotFoundException();
                    Failed();
                }
            }
            return r;
        }

        /// <summary>
        /// Builds the final path from httpFileName, fileExtension and folder and stores it through
        /// DestFileName, which also updates the temporary name.
        /// </summary>
        private string GetOutputFileName()
        {
            string fileName = httpFileName;
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            // Only the first 250 characters are kept, and each invalid file name character becomes
            // a space.
            int maxLength = Math.Min(250, fileName.Length);
            StringBuilder sb = new StringBuilder(maxLength);
            for (int i = 0; i < maxLength; i++)
            {
                char c = fileName[i];

                if (c.CharInArray(invalidFileNameChars))
                {
                    sb.Append(' ');
                }
                else
                {
                    sb.Append(c);
                }
            }
            fileName = sb.ToString();//移除非法字符

            // An explicit extension from the URL or header wins; otherwise the extension of the
            // cleaned name is used, so the two cases differ only in where the extension comes
            // from.
            string extension = fileExtension;
            if (!string.IsNullOrEmpty(extension))
            {
                extension = '.' + extension;
            }
            else
            {
                extension = Path.GetExtension(fileName);
            }
            // The extension is removed here and added back below, so it appears exactly once, for
            // example "report.pdf" with extension "pdf" gives "report" plus ".pdf".
            if (fileName.EndsWith(extension, StringComparison.CurrentCultureIgnoreCase))
            {
                fileName = Path.GetFileNameWithoutExtension(fileName);
            }

            string folderPath = this.folder;

            string p = Path.Combine(folderPath, fileName + extension);
            if (p.Length > 255)//长度不能大于255
            {
                // Example: a 200-character folder and ".zip" leave 255 - 4 - 1 - 200 = 50
                // characters for the name.
                int fileNameLength = 255 - extension.Length - 1/* . */ - folderPath.Length;
                fileName = fileName.Substring(0, fileNameLength);
                p = Path.Combine(folderPath, Path.ChangeExtension(fileName, extension));
            }

            if (this.existBehavior == DownloadFileExistBehavior.Rename)
            {
                int reFileIndex = 1;
                // Renaming happens only before any bytes are written, so a resumed download keeps
                // writing to the same destination.
                if (downloadedLength == 0)
                {
                    while (File.Exists(p))
                    {
                        // The index rises from 1 until a free name is found, and each candidate is
                        // built from Texts.DownloadReFileNameFormatter.
                        p = Path.Combine(folderPath, string.Format(Texts.DownloadReFileNameFormatter, fileName, reFileIndex, extension));
                        reFileIndex++;
                    }
                }
            }

            this.DestFileName = p;
            return destFileName;
        }

        /// <summary>
        /// 通过HTTP协议从指定URL下载文件或页面，如果希望改变下载行为，请重写该方法。
        /// </summary>
        /// <param name="url">文件或页面的URL。</param>
        /// <returns>请求的响应。</returns>
        protected HttpWebResponse SendRequest(string url)
        {
            WebRequest webRequest = WebRequest.Create(url);
            return SendRequest((HttpWebRequest)webRequest);
        }

        /// <summary>
        /// 通过HTTP协议从指定URL下载文件或页面，如果希望改变下载行为，请重写该方法。
        /// </summary>
        /// <param name="request">Web请求。</param>
        /// <returns>请求的响应。</returns>
        protected HttpWebResponse SendRequest(HttpWebRequest request)
        {
            HttpWebResponse response = null;

            // A known total that has been fully downloaded needs no request, and null is returned
            // without marking the task failed.
            if (this.downloadedLength == totalLength)
            {
                if (totalLength > 0)
                {
                    return response;
                }
            }

            // A count larger than the total is treated as stale, so the next request starts over
            // from the first byte.
            if (this.downloadedLength > totalLength)
            {
                this.downloadedLength = 0;
            }

            try
            {
                // Timeout is in milliseconds; KeepAlive is off so each attempt opens a new
                // connection.
                request.Timeout = 10000;
                request.Method = Texts.HttpMethodGet;
                request.KeepAlive = false;

                if (!string.IsNullOrEmpty(userAgent))
                {
                    request.UserAgent = userAgent;
                }
                if (!string.IsNullOrEmpty(refererUrl))
                {
                    request.Referer = Uri.EscapeUriString(refererUrl);
                }
                else
                {
                    request.Referer = request.RequestUri.GetLeftPart(UriPartial.Path);
                }

                if (!string.IsNullOrEmpty(cookie))
                {
                    request.Headers.Add(HttpRequestHeader.Cookie, cookie);
                }
                // AddRange here takes int arguments, so totals above int.MaxValue clear the
                // progress and the file is requested in full.
                if (downloadedLength > 0 && totalLength > 0)
                {
                    if (totalLength > int.MaxValue)
                    {
                        this.downloadedLength = 0;
                    }
                    else
                    {
                        request.AddRange((int)downloadedLength, (int)totalLength);
                    }
                }
                this.request = request;
                response = (HttpWebResponse)GetResponse(request);

                // An HTML reply, such as an error or login page, is rejected so that it is not
                // saved as the file.
                if (IsSuccess && response.ContentType != null)
                {
                    if (response.ContentType.Contains(Texts.HttpTextHtml))
                    {
                        Failed();
                        response.Close();
                        response = null;
                        return null;
                    }
                }

                // Runs after the response arrives so a Content-Disposition name can override the
                // name taken from the URL.
                GetHttpFileName(response);
                this.request = null;
                long tmpTotalLength = response.ContentLength;
                if (tmpTotalLength > 0)
                {
                    // The server length is adopted on a fresh download or when no total is stored,
                    // so a partial reply cannot shrink a known total.
                    if (this.downloadedLength == 0 || this.totalLength == 0)
                    {
                        this.TotalLength = tmpTotalLength;
                    }
                }
                HttpStatusCode sc = response.StatusCode;
                switch (sc)
                {
                    case HttpStatusCode.OK:
                        // A 200 reply carries the whole file, so any saved progress is discarded
                        // and DownloadHttpResponse recreates the temporary file.
                        this.downloadedLength = 0;
                        break;
                    case HttpStatusCode.PartialContent:
                        break;
                    case HttpStatusCode.Found:
                        string nu = response.GetResponseHeader("Location");
                        response.Close();
                        // The redirect target from the Location header is requested again with the
                        // same settings, through the string overload.
                        return this.SendRequest(nu);
                    default:
                        ErrorText = response.StatusDescription;
                        Failed();
                        response.Close();
                        response = null;
                        break;
                }
            }
            catch (WebException ex)
            {
                this.request = null;
                // HttpWebRequest raises WebException for error statuses; its Response, when
                // present, carries the status code checked below.
                response = (HttpWebResponse)ex.Response;

                if (response != null)
                {
                    ErrorText = ex.Message;

                    HttpStatusCode sc = response.StatusCode;
                    switch (sc)
                    {
                        case HttpStatusCode.Forbidden:
                        case HttpStatusCode.NotFound:
                        case HttpStatusCode.Gone:
                        case HttpStatusCode.ServiceUnavailable:
                            // For these statuses the progress and the field sourceUrl are cleared,
                            // so a later run of OnWork sends no request at all.
                            this.downloadedLength = 0;
                            sourceUrl = string.Empty;
                            this.Failed(ex);
                            break;
                        default:
                            this.Failed(ex);
                            break;
                    }
                }
                response = null;
            }
            catch (Exception ex)
            {
                this.request = null;
                Loger.Write(Texts.DownloadErrorInfo, ex);
                this.Failed(ex);
            }
            finally
            {
                this.request = null;
            }
            return response;
        }

        /// <summary>
        /// 通过指定的上的请求对象获取响应，如果希望改变下载行为，请重写该方法。
        /// </summary>
        /// <param name="request">上的请求对象。</param>
        /// <returns>请求的响应。</returns>
        protected virtual WebResponse GetResponse(WebRequest request)
        {
            // Subclasses can override this to change how the response is obtained; both HTTP and
            // non-HTTP requests go through it.
            return request.GetResponse();
        }

        /// <summary>
        /// Chooses a name, first from the argument with invalid characters replaced by '_' and
        /// otherwise from the URI's last path segment, unescaped, then updates httpFileName,
        /// fileExtension and DestFileName.
        /// </summary>
        private string GetFileName(Uri uri, string fileName)
        {
            fileName = fileName.ReplaceFileNameInvalidChars('_');
            if (string.IsNullOrEmpty(fileName))
            {
                if (!string.IsNullOrEmpty(uri.ToString()))
                {
                    if (uri.Segments.Length > 0)
                    {
                        fileName = Uri.UnescapeDataString(uri.Segments[uri.Segments.Length - 1]);
                    }
                    else
                    {
                        fileName = uri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
                    }
                }
            }

            this.httpFileName = fileName;

            if (!string.IsNullOrEmpty(this.httpFileName))
            {
                fileExtension = Path.GetExtension(httpFileName).TrimStart('.');
                DestFileName = Path.Combine(folder, httpFileName);
            }
            return fileName;
        }

        /// <summary>
        /// Reads the filename parameter from Content-Disposition, trying several encodings because
        /// header text may carry raw bytes of a non-ASCII name.
        /// </summary>
        private void GetHttpFileName(HttpWebResponse response)
        {
            //Content-Disposition:attachment;filename=FileName.txt
            string contentDisposition = response.GetResponseHeader(ContentDispositionName);
            if (!string.IsNullOrEmpty(contentDisposition))
            {
                Trace.WriteLine(Texts.ContentDispositionName + BitConverter.ToString(Encoding.Unicode.GetBytes(contentDisposition), 0));
                bool hasUnicodeChar = false;
                // Each char below 256 is kept as one byte, so the header text becomes the raw
                // bytes the server sent; a wider char means the text is already decoded.
                byte[] contentDispositionBytes = new byte[contentDisposition.Length];
                int index = 0;
                while (index < contentDisposition.Length)
                {
                    char c = contentDisposition[index];
                    if (c < 256)
                    {
                        contentDispositionBytes[index] = (byte)contentDisposition[index];
                    }
                    else
                    {
                        hasUnicodeChar = true;
                    }
                    index++;
                }

                string disp;
                if (hasUnicodeChar)
                {
                    disp = contentDisposition;
                }
                else
                {
                    Encoding iEncoding = Encoding.UTF8;
                    string iEncodingName = string.Empty;
                    if (string.IsNullOrEmpty(iEncodingName))
                    {
                        if (!string.IsNullOrEmpty(response.CharacterSet))
                        {
                            iEncodingName = response.CharacterSet;
                        }
                    }
                    if (!string.IsNullOrEmpty(iEncodingName))
                    {
                        try
                        {
                            iEncoding = Encoding.GetEncoding(iEncodingName);
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // s1 decodes the bytes with the charset of the response, or UTF-8 when none is
                    // given or it is unknown.
                    string s1 = iEncoding.GetString(contentDispositionBytes);

                    Encoding defEncoding = Encoding.Default;
                    if (iEncoding.Equals(Encoding.Default))
                    {
                        defEncoding = Encoding.UTF8;
                    }
                    // s2 decodes with the system default encoding, or with UTF-8 when that is the
                    // same as the response charset.
                    string s2 = defEncoding.GetString(contentDispositionBytes);
                    // When s2 equals the original text the bytes are plain ASCII in practice; the
                    // encoding named by Texts.defaultEncoding is then tried and kept if it
                    // produced no '?'.
                    if (s2.Equals(contentDisposition))
                    {
                        try
                        {
                            Encoding gbkEncoding = Encoding.GetEncoding(Texts.defaultEncoding);
                            if (!defEncoding.Equals(gbkEncoding))
                            {
                                string s3 = gbkEncoding.GetString(contentDispositionBytes);
                                if (s3.IndexOf('?') < 0)
                                {
                                    s2 = s3;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    Trace.WriteLine(string.Format(Texts.ContentDispositionFormatter, iEncoding.WebName) + s1);
                    Trace.WriteLine(string.Format(Texts.ContentDispositionFormatter, defEncoding.WebName) + s2);

                    // s1 is used unless it contains U+FFFD or '?', which signal a failed decode;
                    // s2 then replaces it, but only if s2 has no '?'.
                    if (s1.IndexOf('\uFFFD') >= 0 || s1.IndexOf('?') >= 0)
                    {
                        if (s2.IndexOf('?') < 0)
                        {
                            disp = s2;
                        }
                        else
                        {
                            disp = s1;
                        }
                    }
                    else
                    {
                        disp = s1;
                    }
                }

                // The first non-empty "filename=" part wins, with surrounding quotes and spaces
                // removed; an extension in it replaces fileExtension.
                string[] arr = disp.Split(';');
                foreach (string s in arr)
                {
                    if (s.Trim().StartsWith(ffileNameName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        string sp = s.Trim().Substring(ffileNameName.Length).Trim('\"').Trim();
                        if (!string.IsNullOrEmpty(sp))
                        {
                            string extension = Path.GetExtension(sp).TrimStart('.');
                            if (!string.IsNullOrEmpty(extension))
                            {
                                this.fileExtension = extension;
                            }
                            this.httpFileName = sp;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取输出目录。
        /// </summary>
        public string Folder
        {
            get
            {
                return folder;
            }
        }

        /// <summary>
        /// 获取输入的文件名。
        /// </summary>
        public string InputFileName
        {
            get
            {
                return inputFileName;
            }
        }

        /// <summary>
        /// 获取源URL。
        /// </summary>
        public string SourceUrl
        {
            get
            {
                return sourceUrl;
            }
        }

        /// <summary>
        /// 获取保存目标文件名（含路径）。
        /// </summary>
        public string DestFileName
        {
            get
            {
                return destFileName;
            }
            set
            {
                destFileName = value;
                // Every change of destination moves the temporary file path with it, so both files
                // always stay in the same folder.
                tempFileName = destFileName + fileDownloadTaskExtension;
            }
        }

        /// <summary>
        /// 获取文件长度。
        /// </summary>
        public long TotalLength
        {
            get
            {
                return totalLength;
            }
            private set
            {
                // Private setter, so only the download code sets the total from server lengths or
                // the final byte count.
                if (value != this.totalLength)
                {
                    totalLength = value;
                }
            }
        }

        /// <summary>
        /// 获取已下载长度。
        /// </summary>
        public long DownloadedLength
        {
            get
            {
                return downloadedLength;
            }
        }

        /// <summary>
        /// 获取下载速度(字节/秒)。
        /// </summary>
        public int Speed
        {
            get
            {
                return speed;
            }
        }

        /// <summary>
        /// 获取下载开始时间。
        /// </summary>
        public DateTime StartTime
        {
            get
            {
                return startTime;
            }
        }

        /// <summary>
        /// 获取下载开始所用时间。
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get
            {
                return elapsedTime;
            }
        }

        /// <summary>
        /// 获取剩余下载时间估计值。
        /// </summary>
        public TimeSpan RemainingTime
        {
            get
            {
                // Gives zero until both counts are positive; otherwise divides the bytes still to
                // come by the average rate so far.
                if (downloadedLength > 0L)
                {
                    if (totalLength > 0L)
                    {
                        TimeSpan ts = this.elapsedTime;
                        if (pauseTime != DateTime.MinValue)
                        {
                            ts += DateTime.Now.Subtract(pauseTime);
                        }
                        double tm = ts.TotalSeconds;
                        try
                        {
                            // Example: 250,000 of 1,000,000 bytes in 10 s is 25,000 bytes per
                            // second, so 750,000 bytes remain for 30 s.
                            return TimeSpan.FromSeconds((double)(totalLength - downloadedLength) / ((double)downloadedLength / tm));
                        }
                        catch (OverflowException)
                        {
                            // A rate too small for the result to fit in a TimeSpan gives zero
                            // instead of an exception.
                            return TimeSpan.Zero;
                        }
                    }
                }
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// 获取是否需要从网络下载。
        /// </summary>
        public bool IsNetworkDownlad
        {
            get
            {
                // Based only on the exist behavior: Skip and TimeSizeMatchSkip may keep an
                // existing file, so these report false even when a request is still sent.
                if (existBehavior == DownloadFileExistBehavior.Skip
                    || existBehavior == DownloadFileExistBehavior.TimeSizeMatchSkip)
                {
                    return false;
                }
                return true;
            }
        }
    }
}
