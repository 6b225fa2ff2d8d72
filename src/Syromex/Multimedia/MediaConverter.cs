/*
 * Wraps a native media converter component to transcode one or more queued sources into an output
 * file; a second class wraps a native decoder and exposes its video and audio streams. Callers add
 * sources with AddSource, set OuputFile, OutputStorage, EncodeParams and Split, and then call
 * Start. Start configures the work task in a fixed order: decoder sources and streams, then
 * encoder output and channels, then resize and audio filters between them, and then it starts the
 * task. The native side reports back through a single callback delegate, which raises
 * ProgressChanged and returns a handler's cancel request as a nonzero result.
 */
namespace Syromex.Multimedia 
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices.ComTypes;
    using System.Runtime.InteropServices;
    using System.IO;

    using Syromex.Multimedia.Interfaces;
    using Syromex.COM;
    using VideoZoomMode = ZALRELIN.Device.EPVideoResizeStyle;

    public class MediaConverter : DisposableObject
    {
        /// <summary>
        /// Raw IUnknown pointer from the factory; DeviceInterface builds its interface wrapper from
        /// it on each read, and Dispose releases it separately from the converter field.
        /// </summary>
        private IntPtr device;
        private IMediaConverterEx converter;
        private IDecMgrExBase decoder;
        private IEncodeCtrlBase encoder;
        private SplitParams split;
        private EncoderParams encoderParams;
        private string ouputFile;
        private IComFileStorage outputStorage;
        /// <summary>
        /// Keeping the delegate in a field keeps it reachable for as long as this object lives, so
        /// the garbage collector does not collect it while the native converter can still call it.
        /// </summary>
        private ConverterCallback cb;
        /// <summary>
        /// Sum of the known source lengths, used as the divisor when progress data is turned into a
        /// percentage.
        /// </summary>
        private double mediaTotalLength;
        private int prevPercent;
        private int progressInterval = 200;
        /// <summary>
        /// ProgressNotify raises an encoding event only when both the progress data and the
        /// percentage are above these stored values; StartConvert resets them before each run.
        /// </summary>
        private long prevTime = -1L;

        public event MediaEncodeProgressEventHandler ProgressChanged;

        /// <summary>
        /// Initialize a new instance of MediaConverter class
        /// </summary>
        public MediaConverter()
        {
            int hr;
            // Any nonzero result from the factory aborts construction with
            // CreateInterfaceException, so a constructed converter always has a device pointer.
            hr = WSInterfaceFactory.CreateInstance(mmids.CLSID_CMediaConverterEx, null, (int)CLSCTX.INPROC_SERVER, mmids.IID_IMediaConverterEx, out device);
            if (hr != 0)
                throw new CreateInterfaceException("CreateMediaConverter failed.", hr);
            converter = (IMediaConverterEx)Marshal.GetObjectForIUnknown(device);
            // The decoder and encoder control interfaces are taken once here and reused by
            // StartConvert, Split and Dispose.
            decoder = converter.GetDecMgrExBaseInterface();
            encoder = converter.GetEncodeCtrlBaseInterface();
            cb = new ConverterCallback(ProgressNotify);
        }
        /// <summary>
        /// Releases the component interfaces, then the raw device reference, then the converter
        /// wrapper, and finally any output storage; the fields are cleared as they are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (decoder != null)
                Marshal.ReleaseComObject(decoder);
            if (decoder != null)
                Marshal.ReleaseComObject(encoder);
            if (device != IntPtr.Zero)
            {
                Marshal.Release(device);
                device = IntPtr.Zero;
            }
            if (converter != null)
            {
                Marshal.FinalReleaseComObject(converter);
                converter = null;
            }
            decoder = null;
            encoder = null;
            
            ReleaseOutputStorage();
            
            base.Dispose(disposing);
        }
        /// <summary>
        /// A path-based source is stored with a null stream; nothing reaches the native decoder
        /// until StartConvert walks the list.
        /// </summary>
        public void AddSource(string mediaPath, DEC_MODEL mode, SOURCE_TYPE sourceType)
        {
            sources.Add(new Source(mediaPath, null, mode, sourceType));
        }
        /// <summary>
        /// A stream-based source is stored with an empty file name, because Source turns a null
        /// name into an empty string.
        /// </summary>
        public void AddSource(IComStreamSource source, DEC_MODEL mode, SOURCE_TYPE sourceType)
        {
            sources.Add(new Source(null, source, mode, sourceType));
        }

        private void ReleaseOutputStorage()
        { 
            if (outputStorage != null)
            {
                COMHelper.DisposeComObject(outputStorage);
                outputStorage = null;
            }
        }
        /// <summary>
        /// Handles every converter message and returns 1 to ask the converter to cancel, otherwise
        /// 0. Frame-draw messages and unrecognised messages return 0 without raising an event.
        /// </summary>
        private int ProgressNotify(ConverterMessage msg, long data, IntPtr p1, IntPtr p2)
        {
            MediaEncodeProgressEventArgs evt;
            MediaEncodingStep step;
            int percent = prevPercent;
            switch (msg)
            {
                case ConverterMessage.PROGRESSUPDATE:
                    // Example: with data 1,800,000,000 and mediaTotalLength 180, the value becomes
                    // 18000 / 180 = 100.
                    percent = (int)(data / 100000.0d / mediaTotalLength);
                    // Repeated or backward updates return early, so listeners see only rising
                    // percentages.
                    if (data > prevTime && percent > prevPercent)
                    {
                        prevTime = data;
                        prevPercent = percent;
                        // The value is clamped to 0..100 only after it has been stored in
                        // prevPercent.
                        percent = Math.Max(0, Math.Min(100, percent));               
                        step = MediaEncodingStep.Encoding;
                    }
                    else
                    {
                        return 0;
                    }
                    break;
                case ConverterMessage.TASKFINISH:
                    step = MediaEncodingStep.Finished;
                    break;
                // The three exception messages all map to the same Error step.
                case ConverterMessage.SOURCE_EXCEPTION:
                case ConverterMessage.STREAM_EXCEPTION:
                case ConverterMessage.FILE_EXCEPTION:
                    step = MediaEncodingStep.Error;
                    break;
                case ConverterMessage.FILE_CREATE:
                    step = MediaEncodingStep.FileCreated;
                    break;
                case ConverterMessage.FILE_START:
                    step = MediaEncodingStep.FileStarted;
                    break;
                case ConverterMessage.FILE_FINISH:
                    step = MediaEncodingStep.FileFinished;
                    break;
                case ConverterMessage.VIEWDRAWAFRAM:
                    return 0;
                default:
                    step = MediaEncodingStep.Unknown;
                    return 0;

            }            
            evt = new MediaEncodeProgressEventArgs(step, percent);
            OnProgressChanged(evt);
            // A handler that sets Cancel on the event arguments makes the callback return 1.
            return evt.Cancel ? 1 : 0;
        }
        /// <summary>
        /// Handlers run synchronously on whatever thread the native converter uses to call back.
        /// </summary>
        private void OnProgressChanged(MediaEncodeProgressEventArgs e)
        {
            if (ProgressChanged != null)
                ProgressChanged(this, e);
        }

        /// <summary>
        /// Builds and starts one work task. The configuration calls go between
        /// BeginConfigConverterWorkTask and EndConfigConverterWorkTask, and the decoder settings
        /// are confirmed before the encoder settings. The return value comes from StartWorkTask.
        /// </summary>
        private int StartConvert()
        {
            IMediaConverterEx solroTor = DeviceInterface;

            solroTor.BeginConfigConverterWorkTask();
            solroTor.SetWorktaskType(AV_WORKTASK_TYPE.CODEC);
            decoder.SetMultiSourceModel(MULTI_SOURCE_MODEL.INDEPENDENT);
            solroTor.SetCallBack(cb, IntPtr.Zero);
            int streamIndex = -1;
            int videoStreamIndex = -1;
            int audioStreamIndex = -1;
            // Reading EncodeParams here creates the parameter holder if the caller never touched
            // it.
            EncodeParam param = EncodeParams.Param;
            // These flags start from the caller's settings, and a source that lacks a track can
            // still turn them on.
            bool disableVideo = param.VideoDisable;
            bool disableAudio = param.AudioDisable;
            mediaTotalLength = 0.0d;
            IntPtr sourceUnknown;
            foreach (Source srcMedia in sources)
            {               
                // For stream sources, an extra IUnknown reference is taken around the AddSource
                // call and released once the source has been processed.
                if (srcMedia.source == null)
                {                   
                    sourceUnknown = IntPtr.Zero;
                }
                else
                {
                    sourceUnknown = Marshal.GetIUnknownForObject(srcMedia.source);
                }
                IntPtr hSrc = decoder.AddSource(srcMedia.fileName, srcMedia.source, srcMedia.mode, srcMedia.sourceType);
                IMediaInfo mInfo = decoder.GetMediaInfo(hSrc);
                if (mInfo != null)
                {
                    MediaFileInfo info = new MediaFileInfo(mInfo);
                    DecParam videoParam = null, audioParam = null;
                    info.GetDecodeParam(ref videoParam, ref audioParam);
                    Marshal.FinalReleaseComObject(mInfo);
                    // Once any source has no video parameters, video stays disabled for every
                    // later source and for the encoder; the same rule applies to audio below.
                    if (videoParam == null) disableVideo = true;
                    if (!disableVideo)
                    {
                        // Stream indices come from one counter shared across sources. For example,
                        // two sources that each have video and audio get indices 0,1 and 2,3, and
                        // the variables keep the last pair, 2 and 3.
                        videoStreamIndex = ++streamIndex;
                        decoder.SelectStream(hSrc, videoParam.Track, false, videoStreamIndex);
                    }
                    if (audioParam == null) disableAudio = true;
                    if (!disableAudio)
                    {
                        audioStreamIndex = ++streamIndex;
                        decoder.SelectStream(hSrc, audioParam.Track, false, audioStreamIndex);
                    }
                    double len = info.Length;
                    // Sources that report no positive length add nothing to the total.
                    if (len > 0.0)
                    {
                        mediaTotalLength += len;
                    }
                }
                if (sourceUnknown != IntPtr.Zero)
                {
                    // Drops the reference taken above; if the count reaches zero, the source
                    // object is also disposed.
                    int refc = Marshal.Release(sourceUnknown);
                    if (refc <= 0)
                        COMHelper.DisposeComObject(srcMedia.source);
                }                                             
            }
            if (mediaTotalLength <= 0.0)
            {
                // If no source reported a length, a fixed 180 is used so the progress divisor
                // stays positive.
                mediaTotalLength = 180.0;
            }
            solroTor.ConfirmDecMgrSetting();
            encoder.SetOutputFormat(encoderParams.FourCC); 
            // An empty OuputFile skips output configuration entirely. When OutputStorage is set,
            // it replaces the output directory, but the file name still comes from OuputFile.
            if (!string.IsNullOrEmpty(ouputFile))
            {
                if (outputStorage != null)
                {
                    encoder.SetOutputStorage(outputStorage);
                }
                else
                {
                    encoder.SetOutputDirectory(Path.GetDirectoryName(ouputFile));
                }
                encoder.SetOutputFile(Path.GetFileName(ouputFile));
            }
            if (!disableVideo)
            {
                // If no source assigned a video index, the next free index is used.
                if (videoStreamIndex < 0) 
                    videoStreamIndex = ++streamIndex;
                // The same parameter value is passed once for each channel. Video is added with
                // audio switched off, and audio is added below with video switched off.
                param.VideoDisable = disableVideo;
                param.AudioDisable = true;
                encoder.AddChannel(videoStreamIndex, ref param, IntPtr.Zero);
                switch (param.Video.ResizeStyle)
                {
                    case VideoZoomMode.ResizeTo16_9:
                        // The resize style also decides the display aspect ratio: ResizeTo16_9
                        // gives 16:9, ResizeTo4_3 gives 4:3, and other styles set no ratio.
                        encoder.SetDisplayResulotion(0, 16, 9);
                        break;
                    case VideoZoomMode.ResizeTo4_3:
                        encoder.SetDisplayResulotion(0, 4, 3);
                        break;
                }
            }
            
            if (!disableAudio)
            {
                if (audioStreamIndex < 0)
                    audioStreamIndex = ++streamIndex;
                param.VideoDisable = true;
                param.AudioDisable = disableAudio;
                encoder.AddChannel(audioStreamIndex, ref param, IntPtr.Zero);
            }
            solroTor.ConfirmEncMgrSetting();
            // After the encoder settings are confirmed, each enabled stream is rerouted: the
            // decoder stream feeds a filter builder, the filter output becomes the converter's
            // input for that index, and the sink stream is set as its output.
            if (!disableVideo)
            {
                VideoFilteBuilder builder = new VideoFilteBuilder();
                IMediaStream s = solroTor.GetDecoderStream(videoStreamIndex);               
                builder.SetInputVideoStream(s);
                Marshal.ReleaseComObject(s);
                IVideoResizer resizer =  builder.GetVideoResizer();
                // Output size, interpolation and resize mode come from the encode parameters used
                // for the channels above.
                resizer.SetOutputSize(param.Video.Width, param.Video.Height);
                resizer.SetInterpolationMode(param.Video.Interpolation);
                resizer.SetResizeMode(param.Video.ResizeStyle);
                IMediaStream sd =  builder.GetOutPutVideoStream();
                solroTor.SetInputStream(videoStreamIndex, sd);
                Marshal.ReleaseComObject(sd);
                ISinkMediaStream ms = solroTor.GetSinkStream(videoStreamIndex);
                solroTor.SetOutputStream(videoStreamIndex, ms);
                // Only the video path checks the sink stream for null before releasing it.
                if(ms != null)           
                Marshal.ReleaseComObject(ms);
            }
            if (!disableAudio)
            {
                AudioFilteBuilder builder = new AudioFilteBuilder();
                IMediaStream s = solroTor.GetDecoderStream(audioStreamIndex);
                builder.SetInputAudioStream(s);
                Marshal.ReleaseComObject(s);
                IAudioProcess processor = builder.GetAudioProcess();
                // The audio chain applies only the sample rate and channel count from the encode
                // parameters.
                processor.SetSampleRate(param.Audio.SampleRate);
                processor.SetChannels(param.Audio.Channels);

                IMediaStream sd = builder.GetOutPutAudioStream();
                solroTor.SetInputStream(audioStreamIndex, sd);
                Marshal.ReleaseComObject(sd);
                ISinkMediaStream ms = solroTor.GetSinkStream(audioStreamIndex);
                solroTor.SetOutputStream(audioStreamIndex, ms);
                Marshal.ReleaseComObject(ms);
            }
            solroTor.EndConfigConverterWorkTask();
            // Resetting these values lets the first progress update of a new run be reported even
            // if a previous run reached a higher percentage.
            prevTime = -1L;
            prevPercent = 0;
            return solroTor.StartWorkTask();
        }
        public int Start(double beginTime, double length)
        {
            if (length > 0.0)
            {
            }
            else
                SetMediaInfoTime(0.0);
            return StartConvert();
        }
        public int Start()
        {          
            SetMediaInfoTime(0.0);
            return StartConvert();
        }
        /// <summary>
        /// Pause, Resume and Stop return the native result code unchanged.
        /// </summary>
        public int Pause()
        {
            return DeviceInterface.PauseWorkTask();
        }
        public int Resume()
        {
            return DeviceInterface.ResumeWorkTask();
        }
        public int Stop()
        {
            return DeviceInterface.StopWorkTask();
        }

        /// <summary>
        /// Creates or fetches the runtime wrapper for the raw device pointer each time it is read.
        /// </summary>
        private IMediaConverterEx DeviceInterface
        {
            get { return (IMediaConverterEx)Marshal.GetObjectForIUnknown(device); }
        }

        public void SetMediaInfoTime(double mediaTime)
        {
        }
        
        public string OuputFile
        {
            get { return ouputFile; }
            set
            {
                // Null is stored as an empty string, and StartConvert treats an empty string as no
                // output file.
                if (value == null) value = string.Empty;
                if (value != ouputFile)
                {                  
                    ouputFile = value;
                }
            }
        }
        public IComFileStorage OutputStorage
        {
            get { return outputStorage; }
            set
            {
                // Assigning storage does not release the previous storage; only Dispose releases
                // what is held at that point.
                if (value != outputStorage)
                {
                    outputStorage = value;                   
                }
            }
        }

        /// <summary>
        /// The split settings wrapper is created on first read and shares the encoder interface
        /// taken in the constructor.
        /// </summary>
        public SplitParams Split
        {
            get
            {
                if (split == null)
                    split = new SplitParams(encoder);
                return split;
            }
        }
        /// <summary>
        /// This is created lazily, on first read or at Start.
        /// </summary>
        public EncoderParams EncodeParams
        {
            get
            {
                if (encoderParams == null)
                    encoderParams = new EncoderParams(converter);
                return encoderParams;
            }
        }

        public int ProgressInterval
        {
            get { return progressInterval; }
            set { progressInterval = value; }
        }
        /// <summary>
        /// Forwards file-splitting limits to the encoder and reads back the list of result files it
        /// produced.
        /// </summary>
        public class SplitParams
        {
            private IEncodeCtrlBase encoder;
            private SplitStyle style;
            private uint limit = 0;
            internal SplitParams(IEncodeCtrlBase encoder)
            {
                this.encoder = encoder;
            }
            /// <summary>
            /// Only BySize and ByTime are forwarded to the encoder. Any other style is stored along
            /// with the limit, but the encoder is not told.
            /// </summary>
            public void SplitBy(SplitStyle style, uint limit)
            {
                this.style = style;
                this.limit = limit;
                switch (style)
                {
                    case SplitStyle.BySize:
                        encoder.SetFileSizeLimitation(limit);
                        break;
                    case SplitStyle.ByTime:
                        encoder.SetFileDurationLimitation(limit);
                        break;
                }
            }
            public void SplitByTime(uint limitTime)
            {
                SplitBy(SplitStyle.ByTime, limitTime);
            }
            public void SplitByTime(double duration)
            {
                // Converts seconds to thousandths, so 2.5 becomes 2500; the cast truncates
                // fractions below one thousandth.
                uint limitTime = (uint)(duration * 1000);
                SplitBy(SplitStyle.ByTime, limitTime);
            }
            public void SplitBySize(uint limitSize)
            {
                SplitBy(SplitStyle.BySize, limitSize);
            }
            public SplitStyle SplitStyle
            {
                get { return style; }
            }
            public uint Limit
            {
                get { return limit; }
            }
            /// <summary>
            /// The count and the indexed file names are queried from the encoder each time they are
            /// read.
            /// </summary>
            public int Count
            {
                get { return encoder.GetResultFileCount(); }
            }
            public string this[int index]
            {
                get { return encoder.GetResultFile(index); }
            }
        }
        public class EncoderParams
        {
            private IMediaConverterEx converter;
            internal EncodeParam param = new EncodeParam();
            internal EncoderParams(IMediaConverterEx converter)
            {
                this.converter = converter;
            }
            public uint FourCC
            {
                get { return param.FourCC; }
                set { param.FourCC = value; }
            }
            /// <summary>
            /// Setting this applies two-pass mode to both the video and audio settings, while
            /// reading it returns only the video flag.
            /// </summary>
            public bool TwoPassMode
            {
                get { return param.Video.VideoParamEx.TwoPass; }
                set 
                {
                    param.Video.VideoParamEx.TwoPass = value;
                    param.Audio.AudioParamEx.TwoPass = value;
                }
            }
            /// <summary>
            /// StartConvert reads this value when it builds the encoder channels.
            /// </summary>
            public EncodeParam Param
            {
                get { return param; }
                set
                {
                    param = value;
                }
            }

            public long EstimateDiskSpace
            {
                get { return -1; }
            }
        }
        /// <summary>
        /// A queued input, either a file name or a stream source; the other member is left empty or
        /// null.
        /// </summary>
        public class Source
        {
            public string fileName;
            public IComStreamSource source;
            public DEC_MODEL mode;
            public SOURCE_TYPE sourceType;
            public Source(string fileName, IComStreamSource source, DEC_MODEL mode, SOURCE_TYPE sourceType)
            {
                this.fileName = fileName == null ? string.Empty : fileName;
                this.source = source;
                this.mode = mode;
                this.sourceType = sourceType;
            }
        }

        private List<Source> sources = new List<Source>();
    }
    /// <summary>
    /// Carries the encoding step and clamped percentage, and inherits Cancel so handlers can stop
    /// the conversion.
    /// </summary>
    public class MediaEncodeProgressEventArgs : CancelEventArgs
    {
        private MediaEncodingStep step;
        private int percent;
        public MediaEncodeProgressEventArgs(MediaEncodingStep step, int percent)
        {
            this.step = step;
            this.percent = percent;
        }
        public MediaEncodingStep Step
        {
            get { return step; }
        }
        public int Percent
        {
            get { return percent; }
        }
    }
    
    /// <summary>
    /// Wraps a native playback decoder created by MediaDecodeManager and exposes its video and
    /// audio streams.
    /// </summary>
    public class MediaDecoder : DisposableObject, IMediaSource, IVideoSource, IAudioSource
    {
        private IPlayMediaDecoder decoder;

        public MediaDecoder(string mediaPath, FILE_TYPE fileType, DecParam videoDecParam, DecParam audioDecParam, DEC_MODEL mode)
        {
            decoder = MediaDecodeManager.CreateMediaDecoder(mediaPath, fileType, videoDecParam, audioDecParam, mode);           
        }
        public MediaDecoder(System.Runtime.InteropServices.ComTypes.IStream stream, string mediaPath, FILE_TYPE fileType, DecParam videoDecParam, DecParam audioDecParam, DEC_MODEL mode)
        {
            // The COM IStream is wrapped in IIStreamSource so it can be passed where a stream
            // source is expected.
            decoder = MediaDecodeManager.CreateMediaDecoder(mediaPath, (Syromex.COM.IComStreamSource)new IIStreamSource(stream, mediaPath, true), fileType, videoDecParam, audioDecParam, mode);
        }
        public MediaDecoder(string mediaPath, Syromex.COM.IComStreamSource source, FILE_TYPE fileType, DecParam videoDecParam, DecParam audioDecParam, DEC_MODEL mode)
        {
            decoder = MediaDecodeManager.CreateMediaDecoder(mediaPath, source, fileType, videoDecParam, audioDecParam, mode);
        }
        /// <summary>
        /// These shorter overloads use MEDIA_FILE as the file type and pass null video and audio
        /// decode parameters.
        /// </summary>
        public MediaDecoder(string mediaPath, Syromex.COM.IComStreamSource source, DEC_MODEL mode)
            : this(mediaPath, source, FILE_TYPE.MEDIA_FILE, null, null, mode)
        {
        }
        public MediaDecoder(string mediaPath, DEC_MODEL mode)
            : this(mediaPath, FILE_TYPE.MEDIA_FILE, null, null, mode)
        {

        }

        protected override void Dispose(bool disposing)
        {
            // The field is cleared before the release, so a second Dispose call finds null and
            // releases nothing.
            IPlayMediaDecoder mdecoder = decoder;
            if (mdecoder != null)
            {
                decoder = null;
                Marshal.ReleaseComObject(mdecoder);
            }
            base.Dispose(disposing);
        }

        public IMediaStream VideoStream
        {
            get
            {
                IMediaStream stream;
                // Each read asks the decoder again. A nonzero result gives null rather than an
                // exception, and AudioStream follows the same rule.
                int hr = decoder.GetVideoStream(out stream);
                if (hr == 0)
                    return stream;
                return null;
            }
        }
        public IMediaStream AudioStream
        {
            get
            {
                IMediaStream stream;
                int hr = decoder.GetAudioStream(out stream);
                if (hr == 0)
                    return stream;
                return null;
            }
        }

        public IPlayMediaDecoder Handle
        {
            get { return decoder; }
        }
    }
}
