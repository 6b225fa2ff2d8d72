using System;
using System.Collections.Generic;
using System.IO;
using Syromex.Multimedia;
using Syromex.Multimedia.Converter;
using ZALRELIN.Device;
using System.Threading;
using System.Diagnostics;
using ZALRELIN.Common;
using Syromex.COM;
using System.Runtime.InteropServices;
using System.Drawing;
using ZALRELIN;
using System.Collections;

namespace ZALRELIN.Conversion
{
    /// <summary>
    /// Runs one media conversion on a remote converter object. The worker thread blocks until a
    /// progress callback reports the end, the task is cancelled or the converter stops responding.
    /// It then reports success, deletes any partial output and applies the post-completion options.
    /// </summary>
    public class ConversionTaskItem : AsyncTask
    {
        /// <summary>
        /// One scheduler is shared by every instance; only the storage-based constructor registers
        /// the new task with it.
        /// </summary>
        static readonly IAsyncTaskScheduler scheduler = new SingleAsyncTaskScheduler();

        /// <summary>
        /// The inputs. When there is more than one, InitConvert places them one after another on
        /// the output timeline.
        /// </summary>
        private ICollection<IStreamSource> sources;
        private IConvertSettings convertSettings;        
        /// <summary>
        /// InitConvert creates a new converter for each run, and Destory releases it and sets this
        /// field back to null.
        /// </summary>
        private IRemoteMediaConverter converter;
        private IStreamStorage outputStorage;
        private string outputFile;//PATH
        private Stream outputStream;
        /// <summary>
        /// Exists only while Start is waiting. OnConvertCompleted, Cancel or a failed liveness
        /// check sets it to end the wait early.
        /// </summary>
        private AutoResetEvent waitHandle;
        /// <summary>
        /// Set when OnWork begins; CalcRemainingTime treats the default value as "not started".
        /// </summary>
        private DateTime lastBeginTime;
        private bool isCompleted = false;
        /// <summary>
        /// Only CheckDiskSpace assigns this, and only the NoEnoughSpace value.
        /// </summary>
        private ConversionTaskErrorReason errorReason;

        /// <summary>
        /// No output file name is computed here, so outputFile stays null and output goes to the
        /// given storage.
        /// </summary>
        public ConversionTaskItem(ICollection<IStreamSource> sources, IStreamStorage storage, IConvertSettings convertSettings )
        {
            this.sources = sources;
            this.outputStorage = storage;
            this.convertSettings = convertSettings;
            scheduler.Add(this);
        }



        /// <summary>
        /// Wraps a single file path as the only source and derives the output path from the input
        /// name and the settings. A Merge setting of true throws ArgumentException.
        /// </summary>
        public ConversionTaskItem(string inputFile, IConvertSettings convertSettings)
        {
            sources = new IStreamSource[] { new FileSource(inputFile) };
            this.convertSettings = convertSettings;

            IEncodeParams encodeParams = convertSettings.EncodeParams;
            string outputExt = encodeParams.FormatExt;
            if (convertSettings.Merge == false)
            {
                outputFile = GetOutputFileName(convertSettings.OutputLocation, Path.GetFileName(inputFile), outputExt);
                outputStorage = new FileStorage(outputFile);
            }
            else
            {
                throw new ArgumentException(Message.ARG_ERROR);
            }
        }

        /// <summary>
        /// Same as the path-based constructor, but for any stream source. The separately given name
        /// only builds the output file name.
        /// </summary>
        public ConversionTaskItem(IStreamSource source, string fileName, IConvertSettings convertSettings)
        {
            sources = new IStreamSource[] { source };
            this.convertSettings = convertSettings;

            IEncodeParams encodeParams = convertSettings.EncodeParams;
            string outputExt = encodeParams.FormatExt;
            if (convertSettings.Merge == false)
            {
                outputFile = GetOutputFileName(convertSettings.OutputLocation, Path.GetFileName(fileName), outputExt);
                outputStorage = new FileStorage(outputFile);
            }
            else
            {
                throw new ArgumentException(Message.ARG_ERROR);
            }
        }

        /// <summary>
        /// The converter and output stream are released only on explicit disposal; the finalizer
        /// path goes straight to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destory();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Setting the handle ends Start's wait at once instead of after the next 10 second
        /// timeout. The local copy keeps working if Start closes and nulls the field at the same
        /// moment.
        /// </summary>
        public override void Cancel()
        {
            AutoResetEvent e = waitHandle;
            if (e != null)
            {
                e.Set();
            }
            base.Cancel();
        }

        /// <summary>
        /// The field is cleared before disposal, so a second call does nothing to the converter.
        /// Progress is detached so no further callbacks reach this task. Failures while releasing
        /// are logged, not thrown.
        /// </summary>
        private void Destory()
        {
            if (converter != null)
            {
                IRemoteMediaConverter convert2Destory = converter;
                converter = null;
                try
                {
                    convert2Destory.Progress = null;
                    Syromex.COM.COMHelper.DisposeComObject(convert2Destory);
                }
                catch (Exception exception)
                {
                    Loger.Write(exception);
                }
            }
            if (outputStream != null)
            {
                outputStream.Close();
            }
        }

        /// <summary>
        /// Example: path "C:\out", fileName "clip.avi", 640x480 and extension "mp4" give
        /// "C:\out\clip_(640*480).mp4". A dot is added only when the extension lacks one, so ".mp4"
        /// is used as is. The size suffix appears only when both dimensions are positive.
        /// </summary>
        private string GetOutputFileName(string path,string fileName, string outputExt)
        {
            string result;
            string tmp = Path.GetFileNameWithoutExtension(fileName);
            if (convertSettings.EncodeParams.VideoWidth > 0 && convertSettings.EncodeParams.VideoHeight > 0)
            {
                tmp += string.Format("_({0}*{1})", convertSettings.EncodeParams.VideoWidth, convertSettings.EncodeParams.VideoHeight);
            }
            if (!string.IsNullOrEmpty(outputExt) && outputExt.Length > 0 && outputExt[0] != '.')
            {
                tmp += @".";
            }
            tmp += outputExt;
            result = System.IO.Path.Combine(path, tmp);
            return result;
        }

        /// <summary>
        /// Zero means "not set" for these codes and rates. At least one of video or audio must have
        /// an encoder, and each enabled stream needs all of its rate values non-zero.
        /// </summary>
        private bool CheckEncodeParams(IEncodeParams encodeParams)
        {
            if (encodeParams.FileFourCC == 0)
            {
                return false;
            }
            if (encodeParams.VideoEncoder == 0 && encodeParams.AudioEncoder == 0)
            {
                return false;
            }

            if (encodeParams.VideoEncoder != 0)
            {
                if (encodeParams.FrameRate == 0 || encodeParams.VideoBitrate == 0)
                {
                    return false;
                }
            }

            if (encodeParams.AudioEncoder != 0)
            {
                if (encodeParams.SampleRate == 0 || encodeParams.AudioBitrate == 0 || encodeParams.Channel == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the video size of the first source, or Size.Empty when there is no converter, no
        /// source or no video info. It reads the converter's Sources, so it gives a real size only
        /// after sources are added.
        /// </summary>
        private Size GetSourceSize(IRemoteMediaConverter converter)
        {
            if (converter != null)
            {
                if (converter.Sources.Count > 0)
                {
                    IConvertSource source = converter.Sources[0];
                    IMediaVideoInfo videoInfo = source.VideoInfo;
                    if (videoInfo != null)
                    {
                        return new Size(videoInfo.Width, videoInfo.Height);
                    }
                }
            }
            return Size.Empty;
        }

        /// <summary>
        /// Two-pass is always off, and video is fixed to YV12 at 12 bits. Each maximum bitrate is
        /// twice the nominal one, e.g. a 1000 video bitrate gives a maximum of 2000. The audio
        /// values are written even when audio is disabled.
        /// </summary>
        private void SetMediaEncodeParams(IMediaEncodeParams conv, IEncodeParams parameters)
        {
            conv.FileFourCC = parameters.FileFourCC;
            conv.UseTwoPass = false;

            conv.DisableVideo = parameters.VideoEncoder == 0;
            if (parameters.VideoEncoder != 0)
            {
                IVideoEncodeParams video = conv.VideoEncodeParams;
                video.FourCC = parameters.VideoEncoder;
                video.FrameRate = parameters.FrameRate;
                video.Compression = MediaUtils.CompressionYV12;
                video.BitsDepth = 12;
                video.Bitrate = parameters.VideoBitrate;
                // Reads the converter field, which InitConvert has already filled with sources by
                // the time this runs.
                if (parameters.KeepOriginalResolution)
                {
                    Size size = GetSourceSize(converter);
                    video.Width = size.Width;
                    video.Height = size.Height;
                }
                else
                {
                    video.Width = parameters.VideoWidth;
                    video.Height = parameters.VideoHeight;
                }
                video.InterpolationMode = parameters.Interpolation;
                video.ZoomMode = parameters.ResizeStyle;
                video.Norm = parameters.TVNorm;
                video.MpegFormat = parameters.MPEGFormat;

                video.UseVBR = parameters.VideoVBR;
                video.MaxBitrate = parameters.VideoBitrate * 2;
                video.Aspect = AspectRatio.File;
                video.FieldEnc = false;
            }

            conv.DisableAudio = parameters.AudioEncoder == 0;
            IAudioEncodeParams audio = conv.AudioEncodeParams;
            audio.FourCC = parameters.AudioEncoder;
            audio.SampleRate = parameters.SampleRate;
            audio.Bitrate = parameters.AudioBitrate;
            audio.Channels = parameters.Channel;
            audio.UseVBR = parameters.AudioVBR;
            audio.MaxBitrate = parameters.AudioBitrate * 2;
            audio.BitsPerSample = 16;
        }

        /// <summary>
        /// Order matters: create the converter and attach progress, set the output target, add the
        /// sources, then set encode params last, because keeping the original resolution reads the
        /// added sources.
        /// </summary>
        private void InitConvert()
        {
            converter = RemoteMediaConverterHelper.CreateInstance();
            converter.Progress = new ProgressReporter(this);

            // With no storage the converter writes straight to the file path, and the folder is
            // created first if needed.
            if(outputStorage==null)
            {
                FileInfo info = new FileInfo(outputFile);
                if (info.Directory.Exists == false)
                {
                    info.Directory.Create();
                }
                converter.OutputFile = outputFile;
            }
            else
            {
                converter.OutputFile = outputFile;
                converter.OutputStorage = new ComStreamStorageAdapter((IFileSystemInfo)null,outputStorage);
            }

			// Start offsets build up only for multiple sources. For example, sources of 30 s and
			// 45 s start at 0 and 30, while a single source starts at 0.
			double startTime = 0f;   
            if (this.sources != null)
            {
                foreach (IStreamSource source in sources)
                {
                    IFileInfo info = source as IFileInfo;
					string sourceName = string.Empty;
                    IConvertSource convertSource = null;
                    bool added = false;
                    // A source that exposes the path of an existing file is added by path. Any
                    // other source is wrapped in a stream adapter under its name, which is empty
                    // when it is not an IFileInfo.
                    if (info != null)
                    {
                        if (!string.IsNullOrEmpty(info.FullName))
						{
                            if (File.Exists(info.FullName))
                            {
                                convertSource = converter.Sources.Add(info.FullName, DEC_MODEL.DEC_MODEL_PRIMARY, startTime);
                                added = true;
                            }
                        }
                    }
                    if (!added)
                    {
					    if(info != null)
					    {
						    sourceName = info.Name;
					    }
                        convertSource = converter.Sources.Add(sourceName, new ComStreamSourceAdapter(sourceName, source), DEC_MODEL.DEC_MODEL_PRIMARY, startTime);
                    }

                    if (sources.Count > 1)
                    {
                        startTime += convertSource.TimeLength;
                    }
                }
            }

            IMediaEncodeParams parameters = converter.EncodeParams;
            SetMediaEncodeParams(parameters, convertSettings.EncodeParams);
        }

        /// <summary>
        /// Alive only when IsAlive returns 0. A converter without that interface, or one that
        /// throws a COMException, counts as dead.
        /// </summary>
        private bool IsConvertAlive()
        {
            bool result = false;
            try
            {
                IComObjectAlive alive = converter as IComObjectAlive;
                if(alive != null)
                {
                    result = alive.IsAlive() == 0;
                }
            }
            catch (COMException e)
            {
                Loger.Write(e);
            }
            return result;
        }

        /// <summary>
        /// Marks the task failed when free space is below the converter's estimate or below 1 MiB
        /// (1048576 bytes). Any error while querying the drive is swallowed, so this check never
        /// throws.
        /// </summary>
        private void CheckDiskSpace()
        {
            if (converter != null)
            {
                try
                {
                    DriveInfo driver = new DriveInfo(Path.GetPathRoot(outputFile));
                    if (driver.AvailableFreeSpace < converter.EncodeParams.EstimateDiskSpace)
                    {
                        errorReason = ConversionTaskErrorReason.NoEnoughSpace;
                        Failed();
                    }
                    else if(driver.AvailableFreeSpace<1048576) //1M
                    {
                        errorReason = ConversionTaskErrorReason.NoEnoughSpace;
                        Failed();
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// A non-zero Start code fails at once. Otherwise it waits in 10 second slices and checks
        /// liveness after each timeout. After the wait the handle is closed, so later Cancel or
        /// callback calls skip it. On cancel the converter is stopped but kept; otherwise it is
        /// released. Returns IsSuccess.
        /// </summary>
        private bool Start()
        {
            waitHandle = new AutoResetEvent(false);
            int result = converter.Start();
            if (result == 0)
            {
                while (null != waitHandle && false == waitHandle.WaitOne(10000 /**WAIT_TIMEOUT*/, false))
                {
                    bool alive = IsConvertAlive();
                    if (false == alive)
                    {
                        Failed();
                        waitHandle.Set();
                        break;
                    }
                }
            }
            else
            {
                Failed();
            }

            AutoResetEvent e = waitHandle;
            if (e != null)
            {
                e.Close();
                waitHandle = null;
            }


            if (IsCancelled)
            {
                converter.Progress = null;
                converter.Stop();
            }
            else
            {
                Destory();
                if (IsSuccess)
                {
                    CheckDiskSpace();
                }
            }

            return IsSuccess;
        }

        /// <summary>
        /// Records the start time used by CalcRemainingTime before the conversion blocks this
        /// thread.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            lastBeginTime = DateTime.Now;
            return DoConvert();
        }

        /// <summary>
        /// Reports each preparation step, then converts. After a failure or cancel it deletes the
        /// partial output with up to 3 attempts. Any exception marks the task failed and is traced.
        /// Returns false unless Start succeeded.
        /// </summary>
        private bool DoConvert()
        {
            bool result = false;
            isCompleted = false;

            OnStepChanging("开始分析转码对象", TaskStep.Prepare);

            if (CheckEncodeParams(convertSettings.EncodeParams))
            {
                try
                {
                    OnStepChanging("初始化转换器", TaskStep.Prepare);

                    // Releases any converter kept by an earlier run, such as one stopped on
                    // cancel, before creating a new one.
                    Destory();
                    InitConvert();

                    OnStepChanging("检查转换器可用性", TaskStep.Prepare);
                    CheckDiskSpace();

                    OnStepChanging("开始转换", TaskStep.Prepare);
                    result = Start();
                    isCompleted = result;
                    if(!result || IsCancelled)
                    {
                        try
                        {
                            if (!string.IsNullOrEmpty(outputFile))
                            {
                                FileUtils.SafeDeleteFile(outputFile, 3);
                            }
                        }
                        catch { }
                    }
                }
                catch (Exception exception)
                {
                    Failed();
                    Trace.TraceError(string.Format("执行转换任务时发生错误，输出文件是[{0}]，错误原因如下->", outputFile) + exception.Message);
                    Trace.Write(exception.StackTrace);
                }
            }
            else
            {
                Failed();
            }

            return result;
        }

        /// <summary>
        /// Linear extrapolation, e.g. 25% after 60 s is 25/60 percent per second, leaving 75 /
        /// (25/60) = 180 s. Returns TimeSpan.MaxValue before any progress or before OnWork has run.
        /// </summary>
        public TimeSpan CalcRemainingTime()
        {
            if (LastPercent > 0 && lastBeginTime != default(DateTime))
            {
                DateTime now = DateTime.Now;
                TimeSpan argument_time = now.Subtract(lastBeginTime);

                double spendTime = argument_time.TotalSeconds;
                return TimeSpan.FromSeconds((100.0 - LastPercent) / (LastPercent / spendTime));
            }
            return TimeSpan.MaxValue;
        }

        /// <summary>
        /// The post-completion options run only after the base class finishes and only for a
        /// successful run.
        /// </summary>
        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            base.OnCompleted(e);
            if (e.Status == TaskCompletedStatus.Success)
            {
                SetUserStetting();
            }
        }

        /// <summary>
        /// For non-merged tasks, each source that is an IFileInfo is deleted with up to 3 attempts,
        /// 3 s apart. A successful delete or a non-file source stops the retries. The folder option
        /// applies whatever Merge is set to.
        /// </summary>
        private void SetUserStetting()
        {
            if (convertSettings.Merge == false)
            {
                if (convertSettings.DeleteOriginalFile)
                {
	                foreach (IStreamSource src in sources)
                    {
                        int tryCount = 3;
                        do
                        {
                            try
                            {
                                IFileInfo fileInfo = src as IFileInfo;
                                if(fileInfo != null)
                                {
                                    fileInfo.Delete();
                                }
                                break;
                            }
                            catch (Exception exception)
                            {
                                Loger.Write("设置选项时删除时发生错误：", exception);
                            }
                            tryCount--;
                            Sleep(3000);
                        }
                        while (tryCount > 0);
                    }
                }
            }


            if (convertSettings.OpenFolderOnComplete)
            {
                FileUtils.ExplorerFile(OutputFileName);
            }
        }

        /// <summary>
        /// Only clears IsSuccess; it neither stops the converter nor wakes Start's wait.
        /// </summary>
        public void Failed()
        {
            IsSuccess = false;
        }

        /// <summary>
        /// Called by the progress reporter to record the outcome and release Start's wait through
        /// the handle.
        /// </summary>
        void OnConvertCompleted(bool complete)
        {
            IsSuccess = complete;
            AutoResetEvent e = waitHandle;
            if (e != null)
            {
                e.Set();
            }
        }

        public string OutputFileName
        {
            get
            {
                return outputFile;
            }
        }

        public ConversionTaskErrorReason ErrorReason
        {
            get
            {
                return errorReason;
            }
        }

        /// <summary>
        /// Receives callbacks from the converter and forwards progress and completion to the owning
        /// task.
        /// </summary>
        private class ProgressReporter : IMediaConvertProgress
        {
            ConversionTaskItem parent;
            public ProgressReporter(ConversionTaskItem task)
            {
                this.parent = task;
            }

            #region MediaConvertProgress
            /// <summary>
            /// The percent is passPosition*100/totalPasses, e.g. pass 3 of 4 gives 75. Returning 1
            /// asks the converter to cancel when a progress handler sets Cancel. Error, flushing
            /// and write steps end the run as failed, only mesFinished ends it as a success, and
            /// any other step is ignored.
            /// </summary>
            int IMediaConvertProgress.OnProgress(MediaEncodingStep stepInfo, int passPosition, int totalPasses)
            {
                int cancel = 0;

                switch (stepInfo)
                {
                    case MediaEncodingStep.mesConverting:
                    case MediaEncodingStep.mesAnalysing:
                        CancelableProgressChangedEventArgs eventArgs = new CancelableProgressChangedEventArgs(passPosition * 100 / totalPasses, null);
                        parent.OnProgress(eventArgs);
                        if (eventArgs.Cancel)
                            cancel = 1;
                        break;
                    case MediaEncodingStep.Error:
                        parent.OnConvertCompleted(false);
                        break;
                    case MediaEncodingStep.mesFlushing:
                    case MediaEncodingStep.mesWriteClosed:
                    case MediaEncodingStep.mesWriteed:
                        parent.OnConvertCompleted(false);
                        break;
                    case MediaEncodingStep.mesFinished:
                        parent.OnConvertCompleted(true);
                        break;
                }
                return cancel;
            }
            #endregion
        }
    }
}
