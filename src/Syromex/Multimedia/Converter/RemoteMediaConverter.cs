/*
 * Exposes a media conversion job as a COM object. The client fills in settings objects (sources,
 * encode parameters, split rules, clip range, progress callback), and `Start` builds a fresh
 * `MediaConverter` from them, attaches a progress relay and starts it. `Pause`, `Resume` and
 * `Stop` act on that live converter. The settings objects hold a back reference to the owner, so a
 * few read-only properties can query the live converter through `instance`. Settings edited after
 * `Start` reach the converter only on the next `Start`, because they are copied once when it is
 * built.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Drawing;
using Syromex.Multimedia;
using Syromex.COM;
using System.Collections.Generic;
using System.Collections;

namespace Syromex.Multimedia.Converter
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("54401b85-ffda-42b1-a5d0-357581791ef4")]
    [ProgId("Syromex.Multimedia.RemoteMediaConverter3")]
    public class RemoteMediaConverter : ComObject, IRemoteMediaConverter, IMediaConvertControl
    {
        const int E_FAIL = unchecked((int)0x80004005);

        /// <summary>
        /// Disposes any previous converter first, because `InitConverter` builds only when the
        /// field is null; without this, a second `Start` would reuse the old converter with stale
        /// settings. The `state` argument is ignored. A positive clip length encodes only that
        /// range; otherwise the whole input is encoded.
        /// </summary>
        private int StartConvert(object state)
        {
            Dispose(ref mConvert);
            InitConverter();
            preview.PrepareFirstImage();
            int hr;
            if (ClipTime.Length > 0)
            {
                hr = mConvert.Start(ClipTime.Start, ClipTime.Length);
            }
            else
            {
                hr = mConvert.Start();
            }
            return hr;
        }
        public int Start()
        {
            return StartConvert(null);
        }
        /// <summary>
        /// Returns E_FAIL instead of throwing when `Start` has not run yet or the converter has
        /// been disposed.
        /// </summary>
        public int Pause()
        {
            if (mConvert != null)
            {
                return mConvert.Pause();
            }
            else
            {
                return E_FAIL;
            }
        }
        public int Resume()
        {
            if (mConvert != null)
            {
                return mConvert.Resume();
            }
            else
            {
                return E_FAIL;
            }

        }
        public int Stop()
        {
            if (mConvert != null)
            {
                return mConvert.Stop();
            }
            else
            {
                return E_FAIL;
            }
        }
        /// <summary>
        /// Reports the configured width and height, not a size measured from the output.
        /// </summary>
        public System.Drawing.Size OutputVideoSize  
        {
            get
            {
                return new System.Drawing.Size(EncodeParams.VideoEncodeParams.Width,
                    EncodeParams.VideoEncodeParams.Height);
            }
        }

        private string outputFile;
        private Syromex.COM.IComFileStorage outputstorage;
        private MediaEncodeParams encodeparams;
        private EncodeClipTime clipTime;
        private SplitParams splitparams;
        private ConvertSourceList listsources;
        /// <summary>
        /// Created in the constructor and kept for the object's lifetime, so the client callback
        /// can be set before or after `Start`.
        /// </summary>
        ProgressHandler progress;
        private Watermark watermark;

        public string OutputFile
        {
            get { return outputFile; }
            set { outputFile = value; }
        }
        public Syromex.COM.IComFileStorage OutputStorage
        {
            get { return outputstorage; }
            set { outputstorage = value; }
        }
        public IMediaEncodeParams EncodeParams
        {
            get { return encodeparams; }
        }
        public EncodeClipTime ClipTime
        {
            get { return clipTime; }
            set { clipTime = value; }
        }
        public ISplitParams SplitParams
        {
            get { return splitparams; }
        }

        public IConvertSourceList Sources
        {
            get
            {
                return listsources;
            }
        }

        /// <summary>
        /// Stored on the handler, which reads the field on each event, so replacing or clearing it
        /// takes effect on the next progress report.
        /// </summary>
        public IMediaConvertProgress Progress
        {
            get
            {
                return progress.progress;
            }

            set
            {
                progress.progress = value;
            }
        }

        public IWatermark Watermark
        {
            get
            {
                return watermark;
            }
        }

        /// <summary>
        /// Relays encoder progress events to the client's `IMediaConvertProgress`, throttles
        /// converting updates and turns the client's reply into a cancel request.
        /// </summary>
        class ProgressHandler
        {
            public IMediaConvertProgress progress;
            /// <summary>
            /// Set once a flushing, write or finished step is reported, or when the client callback
            /// throws a COMException.
            /// </summary>
            public bool stopped=false;
            private ConverterPreview m_preview;
           
            public ProgressHandler(ConverterPreview m_preview)
            {
                this.m_preview = m_preview;
            }
           
            public void Dispose()
            {
                this.progress = null;
            }

             /// <summary>
             /// Last percent sent to the client and the tick count when it was sent; these two
             /// fields drive the throttle.
             /// </summary>
             int currentPercent;
             int currentBeginTick;
            /// <summary>
            /// 200 with two-pass encoding, otherwise 100; set by `InitConverter`.
            /// </summary>
            internal int totalStepCount;

            /// <summary>
            /// Runs only while a client callback is set. Each report is bracketed by the preview's
            /// `EnterSafe`/`LeaveSafe`, so the callback is serialized with preview work.
            /// </summary>
            public void encoder_ProgressChanged(object sender, MediaEncodeProgressEventArgs e)
            {
                int cancel = 0;
                if (progress !=null)
                {
                    m_preview.EnterSafe();
                    try
                    {
                        int percent = e.Percent;
                        MediaEncodingStep step = e.Step;
                        switch (step)
                        {
                            // Analysing percents are shifted into the range 100–200. For example,
                            // analysing at 40% is reported as 140, and then the converting
                            // throttle applies.
                            case MediaEncodingStep.mesAnalysing:
                                percent = 100 + e.Percent;
                                goto case  MediaEncodingStep.mesConverting;
                            case MediaEncodingStep.mesConverting:
                                int tick = Environment.TickCount;
                                // A report goes through if the percent has not dropped or if more
                                // than 200 ms have passed since the last one. For example, with
                                // currentPercent 140, an event at 130 that arrives 50 ms later is
                                // dropped.
                                if (percent >= currentPercent || tick - currentBeginTick > 200)
                                {
                                    cancel = progress.OnProgress(e.Step, percent,  totalStepCount);
                                    currentPercent = percent;
                                    currentBeginTick = tick;
                                }
                                break;
                            case MediaEncodingStep.mesFlushing:
                            case MediaEncodingStep.mesWriteClosed:
                            case MediaEncodingStep.mesWriteed:
                                // These steps carry no new percent of their own, so the last
                                // reported percent is repeated.
                                cancel = progress.OnProgress(e.Step, currentPercent,  totalStepCount);
                                stopped = true;
                                break;
                            case MediaEncodingStep.mesFinished:
                                // The finished step always reports 100, even when totalStepCount
                                // is 200.
                                cancel = progress.OnProgress(e.Step, 100,  totalStepCount);
                                stopped = true;
                                break;
                        }

                        // A return value of 1 from the client asks the encoder to cancel.
                        if (cancel == 1)
                        {
                            e.Cancel = true;
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        e.Cancel = true;
                        stopped = true;
                        progress = null;
                    }
                    finally
                    {
                        m_preview.LeaveSafe();
                    }
                }
            }
         

        }



        /// <summary>
        /// Nulls the caller's field so that `Pause`, `Resume` and `Stop` return E_FAIL afterwards
        /// and `InitConverter` builds a new converter.
        /// </summary>
        private void Dispose(ref MediaConverter encoder)
        {
            if (encoder != null)
            {
                encoder.Dispose();
                encoder = null;
            }
        }
        private MediaConverter mConvert;
        private ConverterPreview preview;
        /// <summary>
        /// Does nothing if a converter already exists, so the progress handler is subscribed only
        /// once per converter. Sources are added in list order. A source with a stream object uses
        /// it in place of its file name, and every source is added as a video source.
        /// </summary>
        public void InitConverter()
        {
            if (mConvert == null)
            {
                mConvert = new MediaConverter();
                foreach (ConvertSource item in listsources)
                {
                    if (item.Source != null)
                    {
                        mConvert.AddSource(item.Source, item.DecodeModel, SOURCE_TYPE.stVideo);
                    }
                    else
                    {
                        mConvert.AddSource(item.FileName, item.DecodeModel, SOURCE_TYPE.stVideo);
                    }
                }
                mConvert.ProgressInterval = 100;
                mConvert.OuputFile = OutputFile;
                mConvert.OutputStorage = OutputStorage;

                // Two-pass mode is set here on its own because `ToEncodeParam` does not copy it.
                mConvert.EncodeParams.TwoPassMode = encodeparams.UseTwoPass;
                mConvert.EncodeParams.Param = encodeparams.ToEncodeParam();
                progress.totalStepCount = encodeparams.UseTwoPass?200:100;
                // With `ssNone` no split is configured, and the output is written as a single
                // target.
                if (splitparams.Style != SplitStyle.ssNone)
                {
                    mConvert.Split.SplitBy(splitparams.Style, splitparams.Limit);
                }
                mConvert.ProgressChanged += new MediaEncodeProgressEventHandler(progress.encoder_ProgressChanged);
            }
        }

        /// <summary>
        ///  注册工厂
        /// </summary>
        public static bool RegisterFactory()
        {
            // Registers with SingleUse, so once a client connects, further activations get a new
            // server instance.
            System.Reflection.MethodBase method = System.Reflection.MethodBase.GetCurrentMethod();
            Type converterType = method.DeclaringType;
            return RegisterClassFactoryByType(converterType, System.Runtime.InteropServices.RegistrationConnectionType.SingleUse);
            
        }

        public RemoteMediaConverter()
        {
            encodeparams = new MediaEncodeParams(this);
            this.clipTime = new EncodeClipTime();
            splitparams = new SplitParams(this);
            listsources = new ConvertSourceList(this);
            watermark = new Watermark();
            // The preview must exist before the handler, which keeps a reference to it.
            this.preview = new ConverterPreview();
            this.progress = new ProgressHandler(this.preview);
        }


        /// <summary>
        /// The client callback is released first, then the converter is disposed so no further
        /// events arrive. After that come the output storage COM object, watermark, preview and
        /// each source, and finally the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.progress != null)
            { 
                this.progress.Dispose();
            }
            Dispose(ref this.mConvert);
            COMHelper.DisposeComObject(OutputStorage);
            this.OutputStorage = null;
            this.watermark.Dispose();
            if (this.preview != null)
            {
                this.preview.Dispose();
               
            }
           foreach (ConvertSource item in listsources)
            {
                item.Dispose();
            }
            
            base.Dispose(disposing);
        }


        public IConverterPreview Preview
        {
            get { return this.preview; }
        }


        /// <summary>
        /// Null until `InitConverter` runs; the settings objects check this before querying the
        /// live converter.
        /// </summary>
        internal MediaConverter instance
        {
            get { return mConvert; }
        }
    }

    /// <summary>
    /// Plain holder of encode settings. `InitConverter` copies it into the converter once, through
    /// `ToEncodeParam` and `UseTwoPass`.
    /// </summary>
    public class MediaEncodeParams : IMediaEncodeParams
    {
        private RemoteMediaConverter mConvert;
        private uint fourCC;
        private bool useTwoPass;
        private bool disableVideo;
        private bool disableAudio;
        private VideoEncodeParams video;
        private AudioEncodeParams audio;
        private MediaMetaInfo metainfo;
        public MediaEncodeParams(RemoteMediaConverter converter)
        {
            mConvert = converter;

            video = new VideoEncodeParams();
            audio=new AudioEncodeParams();
            metainfo=new MediaMetaInfo();
        }
        
        /// <summary>
        /// Builds a new `EncodeParam` value. The video, audio and metadata sub-objects fill their
        /// fields through by-ref `AssignTo` calls.
        /// </summary>
        public EncodeParam ToEncodeParam()
        {
            EncodeParam para = new EncodeParam();
            para.FourCC = fourCC;
            para.VideoDisable = disableVideo;
            para.AudioDisable = disableAudio;
            video.AssignTo(ref para.Video);
            audio.AssignTo(ref para.Audio);
            metainfo.AssignTo(ref para.metaDataInfo);

            return para;
        }

        #region IMediaEncodeParams Members

        public uint FileFourCC
        {
            get { return fourCC; }
            set { fourCC = value; }
        }

        public bool UseTwoPass
        {
            get { return useTwoPass; }
            set { useTwoPass = value; }
        }

        /// <summary>
        /// Returns 0 before a converter exists. Otherwise it reads the live converter's parameters,
        /// which reflect the values copied at the last `Start`, not later edits.
        /// </summary>
        public long EstimateDiskSpace
        {
            get
            {
                if (mConvert != null && mConvert.instance != null)
                {
                    return mConvert.instance.EncodeParams.EstimateDiskSpace;
                }
                else
                {
                    return 0;
                }
            }
        }

        public bool DisableVideo
        {
            get { return disableVideo; }
            set { disableVideo = value; }
        }

        public bool DisableAudio
        {
            get { return disableAudio; }
            set { disableAudio = value; }
        }

        public IVideoEncodeParams VideoEncodeParams
        {
            get { return video; }
        }

        public IAudioEncodeParams AudioEncodeParams
        {
            get { return audio; }
        }

        public IMediaMetaInfo MetaInfo
        {
            get { return metainfo; }
        }
        #endregion

    }

    public class SplitParams : ISplitParams
    {
        private RemoteMediaConverter mConvert;
        private SplitStyle style;
        private uint limit;

        public SplitParams(RemoteMediaConverter converter)
        {
            mConvert = converter;
        }

        #region ISplitParams Members

        public SplitStyle Style
        {
            get { return style; }
            set { style = value; }
        }

        public uint Limit
        {
            get { return limit; }
            set { limit = value; }
        }

        /// <summary>
        /// Applies the current style and limit to the live converter before counting, so the count
        /// follows edits made after `Start`. This happens even for `ssNone`, which `InitConverter`
        /// skips. It returns 0 with no converter.
        /// </summary>
        public int TargetCount
        {
            get
            {
                if (mConvert != null && mConvert.instance != null)
                {
                    mConvert.instance.Split.SplitBy(style, limit);
                    return mConvert.instance.Split.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Re-applies the split before reading the target name at that index, and returns an empty
        /// string when no converter exists.
        /// </summary>
        public string this[int index]
        {
            get 
            {
                if (mConvert != null && mConvert.instance != null)
                {
                    mConvert.instance.Split.SplitBy(style, limit);
                    return mConvert.instance.Split[index];
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        #endregion
    }
    /// <summary>
    /// The order of this list is the order in which sources are added to the converter. `Dispose`
    /// of the owner disposes every item still in it.
    /// </summary>
    public class ConvertSourceList : IConvertSourceList, IEnumerable
    {
        RemoteMediaConverter mConvert;
        List<ConvertSource> list = new List<ConvertSource>();
        public ConvertSourceList(RemoteMediaConverter converter)
        {
            this.mConvert = converter;
        }

        public IConvertSource Add(string fileName, DEC_MODEL decodeModel, double timeStart)
        {
            ConvertSource source = new ConvertSource(mConvert, fileName, decodeModel, timeStart);
            list.Add(source);
            return source;
        }

        public IConvertSource Add(string fileName, IComStreamSource streamsource, DEC_MODEL decodeModel, double timeStart)
        {
            ConvertSource source = new ConvertSource(mConvert, fileName, streamsource, decodeModel, timeStart);
            list.Add(source);
            return source;
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public void Clear()
        {
            list.Clear();
        }

        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// The explicit interface indexer returns the same items as the typed indexer below, for
        /// COM callers.
        /// </summary>
        IConvertSource IConvertSourceList.this[int index]
        {
            get { return list[index]; }
        }

        public ConvertSource this[int index]
        {
            get { return list[index]; }
        }

        /// <summary>
        /// Hands out the `List` enumerator directly, so adding or removing sources during a
        /// `foreach` throws.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

    }


}
