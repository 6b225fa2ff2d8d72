using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Syromex.COM;
using Syromex.Multimedia.Interfaces;

#if DEBUG || TRACE
using System.Diagnostics;
#endif

namespace Syromex.Multimedia.Converter
{
    public class ConvertSource : DisposableObject, IConvertSource, IMediaSource, IVideoSource, IAudioSource
    {
        public ConvertSource(RemoteMediaConverter converter, string fileName, DEC_MODEL decodeModel, double timeStart)
        {
            m_converter = converter;
            FileName = fileName;
            m_decodeModel = decodeModel;
            TimeStart = timeStart;
        }

        public ConvertSource(RemoteMediaConverter converter, string fileName, IComStreamSource source, DEC_MODEL decodeModel, double timeStart)
        {
            m_converter = converter;
            m_source = source;
            FileName = fileName;
            m_decodeModel = decodeModel;
            TimeStart = timeStart;
        }

        protected override void Dispose(bool disposing)
        {
            COMHelper.DisposeComObject(m_source);
            m_source = null;

            CleanDecoder();
            base.Dispose(disposing);
        }

        private IMediaInfo GetMediaInfo(DEC_MODEL decodeModel)
        {
            IMediaInfo mediaInfo = null;

            try
            {
                if (m_source != null)
                {
                    mediaInfo = MediaDecodeManager.GetMediaInfo(FileName, m_source, FILE_TYPE.FILE_TYPE_UNKNOW, decodeModel);
                }
                else
                {
                    mediaInfo = MediaDecodeManager.GetMediaInfo(FileName, FILE_TYPE.FILE_TYPE_UNKNOW, decodeModel);
                }
            }
            catch (Exception ex)
            {
#if DEBUG || TRACE
                Trace.WriteLine(ex.Message);
#endif
            }

            return mediaInfo;
        }

        private bool InitMediaInfo()
        {
            if (m_mediaInfo == null)
            {
                IMediaInfo mediaInfo = GetMediaInfo(DecodeModel);
                if (mediaInfo != null)
                {
                    m_mediaInfo = new MediaFileInfo(mediaInfo, FileName);
                }
            }

            if (m_mediaInfo != null && m_videoInfo == null && m_audioInfo == null)
            {
                m_fLength = m_mediaInfo.Length;

                IMediaProgramInfos programs = m_mediaInfo.Programs;
                for (int i = 0; i < programs.Count; i++)
                {
                    IMediaProgramInfo program = programs[i];
                    int programId = program.ID;

                    if (m_videoDecodeParams.ProgramID == 0 || m_videoDecodeParams.ProgramID == programId)
                    {
                        try
                        {
                            IMediaVideoInfos videos = program.VideoStreams;
                            if (videos != null)
                            {
                                for (int j = 0; j < videos.Count; j++)
                                {
                                    IMediaVideoInfo video = videos[j];
                                    if (m_videoDecodeParams.StreamID == 0 || m_videoDecodeParams.StreamID == video.Id)
                                    {
                                        m_videoInfo = video;
                                        break;
                                    }
                                }
                            }
                        }
                        catch(Exception ex)
                        {
#if DEBUG || TRACE
                            Trace.WriteLine("InitMediaInfo GetVideo ex : " + ex);
#endif
                        }
                    }

                    if (m_audioDecodeParams.ProgramID == 0 || m_audioDecodeParams.ProgramID == programId)
                    {
                        try
                        {
                            IMediaAudioInfos audios = program.AudioStreams;
                            if (audios != null)
                            {
                                for (int j = 0; j < audios.Count; j++)
                                {
                                    IMediaAudioInfo audio = audios[j];
                                    if (m_audioDecodeParams.StreamID == 0 || m_audioDecodeParams.StreamID == audio.Id)
                                    {
                                        m_audioInfo = audio;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
#if DEBUG || TRACE
                            Trace.WriteLine("InitMediaInfo GetAudio ex : " + ex);
#endif
                        }
                    }
                }
            }

            return (m_mediaInfo != null && (m_videoInfo != null || m_audioInfo != null));
        }

        private void InitDecoder()
        {
            InitMediaInfo();

            if(m_decoder == null)
            {
                try
                {
                    if (m_source != null)
                    {
                        m_decoder = new MediaDecoder(
                            FileName,
                            m_source,
                            FILE_TYPE.FILE_TYPE_UNKNOW,
                            m_videoDecodeParams.GetDecParam(),
                            m_audioDecodeParams.GetDecParam(),
                            m_decodeModel);
                    }
                    else
                    {
                        m_decoder = new MediaDecoder(
                            FileName,
                            FILE_TYPE.FILE_TYPE_UNKNOW,
                            m_videoDecodeParams.GetDecParam(),
                            m_audioDecodeParams.GetDecParam(),
                            m_decodeModel);
                    }
                }
                catch (Exception ex)
                {
#if DEBUG || TRACE
                    Trace.WriteLine("InitDecoder New MediaDecoder ex : " + ex.Message);
#endif
                    return;
                }
            }

            IMediaEncodeParams encodeParams = m_converter.EncodeParams;

            if (!encodeParams.DisableVideo && m_videoInfo != null)
            {
                if (m_videoSource == null)
                {
                    IVideoEncodeParams videoEncodeParams = encodeParams.VideoEncodeParams;

                    if (m_videoResizer == null)
                    {
                        m_videoResizer = new VideoResizer(m_decoder);
                    }
                    Size size = new Size(videoEncodeParams.Width, videoEncodeParams.Height);
                    m_videoResizer.OutputSize = size;
                    m_videoResizer.InterpolationMode = videoEncodeParams.InterpolationMode;
                    m_videoResizer.ZoomMode = videoEncodeParams.ZoomMode;

                    if (m_videoSlider == null)
                    {
                        m_videoSlider = new VideoSlider(m_videoResizer);
                    }
                    m_videoSlider.OutputFrameRate = videoEncodeParams.FrameRate;

                    m_videoSource = m_videoSlider;
                }
            }
            else
            {
                m_videoSource = null;
            }

            if (!encodeParams.DisableAudio && m_audioInfo != null)
            {
                if (m_audioSource == null)
                {
                    IAudioEncodeParams audioEncodeParams = encodeParams.AudioEncodeParams;

                    if (m_audioProcess == null)
                    {
                        m_audioProcess = new AudioProcess(m_decoder);
                    }
                    m_audioProcess.SampleRate = audioEncodeParams.SampleRate;
                    m_audioProcess.Channels = audioEncodeParams.Channels;

                    m_audioSource = m_audioProcess;
                }
            }
            else
            {
                m_audioSource = null;
            }
        }

        public void GetMediaSource(out IVideoSource videoSource, out IAudioSource audioSource)
        {
            InitDecoder();

            videoSource = m_videoSource;
            audioSource = m_audioSource;
        }

        private void CleanDecoder()
        {
            m_videoSource = null;
            m_audioSource = null;

            m_videoStream = null;
            m_audioStream = null;

            if (m_decoder != null)
            {
                m_decoder.Dispose();
                m_decoder = null;
            }

            if (m_videoResizer != null)
            {
                m_videoResizer.Dispose();
                m_videoResizer = null;
            }

            if (m_videoSlider != null)
            {
                m_videoSlider.Dispose();
                m_videoSlider = null;
            }

            if (m_audioProcess != null)
            {
                m_audioProcess.Dispose();
                m_audioProcess = null;
            }
        }

        public bool AddClipToSlider(MediaSlideDecoder slideDecoder)
        {
            if (InitMediaInfo())
            {
                CLIP_TIME clipTime = new CLIP_TIME();

                clipTime.Start = TimeStart;
                clipTime.End = TimeStart + TimeLength;
                clipTime.TrimFrom = 0;
                clipTime.TrimTo = TimeLength;

                if (m_videoInfo != null || m_audioInfo != null)
                {
                    m_delegateSlideClip = GetSlideClip;
                    slideDecoder.AddClip(TimeLength, clipTime, m_delegateSlideClip);
                    return true;
                }
            }
            return false;
        }

        private IMediaStream GetSlideClip(MediaType eMediaType, SlideClipFlags flags)
        {
            switch (flags)
            {
                case SlideClipFlags.Start:
                    InitDecoder();
                    switch (eMediaType)
                    {
                        case MediaType.MEDIA_TYPE_VIDEO:
                            if (m_videoSource != null)
                            {
                                m_videoStream = m_videoSource.VideoStream;
                            }
                            return m_videoStream;
                        case MediaType.MEDIA_TYPE_AUDIO:
                            if (m_audioSource != null)
                            {
                                m_audioStream = m_audioSource.AudioStream;
                            }
                            return m_audioStream;
                    }
                    break;
                case SlideClipFlags.End:
                    switch (eMediaType)
                    {
                        case MediaType.MEDIA_TYPE_VIDEO:
                            if (m_videoStream != null)
                            {
                                Marshal.FinalReleaseComObject(m_videoStream);
                            }
                            m_videoStream = null;
                            break;
                        case MediaType.MEDIA_TYPE_AUDIO:
                            if (m_audioStream != null)
                            {
                                Marshal.FinalReleaseComObject(m_audioStream);
                            }
                            m_audioStream = null;
                            break;
                    }

                    if (m_videoStream == null && m_audioStream == null)
                    {
                        CleanDecoder();
                    }
                    break;
                default:
                    break;
            }

            return null;
        }

        public string FileName
        {
            get
            {
                return m_fileName;
            }
            private set
            {
                m_fileName = value;
            }
        }
        public IComStreamSource Source
        {
            get
            {
                return m_source;
            }
        }
        public DEC_MODEL DecodeModel
        {
            get
            {
                return m_decodeModel;
            }
            set
            {
                if (value != m_decodeModel)
                {
                    m_decodeModel = value;
                    CleanDecoder();
                }
            }
        }

        public double TimeStart
        {
            get
            {
                return m_fTimeStart;
            }
            set
            {
                m_fTimeStart = value;
            }
        }
        public double TimeLength
        {
            get
            {
                InitMediaInfo();
                return m_fLength;
            }
            set
            {
                m_fLength = value;
            }
        }

        public IVideoDecodeParams VideoDecodeParams
        {
            get
            {
                return m_videoDecodeParams;
            }
        }

        public IAudioDecodeParams AudioDecodeParams
        {
            get
            {
                return m_audioDecodeParams;
            }
        }

        public IMediaStream VideoStream
        {
            get
            {
                InitDecoder();
                if (m_videoSource != null)
                {
                    return m_videoSource.VideoStream;
                }
                return null;
            }
        }

        public IMediaStream AudioStream
        {
            get
            {
                InitDecoder();
                if (m_audioSource != null)
                {
                    return m_audioSource.AudioStream;
                }
                return null;
            }
        }

        public IMediaFileInfo MediaInfo
        {
            get
            {
                InitMediaInfo();
                return m_mediaInfo;
            }
        }

        public IMediaVideoInfo VideoInfo
        {
            get
            {
                InitMediaInfo();
                return m_videoInfo;
            }
        }

        public IMediaAudioInfo AudioInfo
        {
            get
            {
                InitMediaInfo();
                return m_audioInfo;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string m_fileName;
        private Syromex.COM.IComStreamSource m_source;

        private DEC_MODEL m_decodeModel;

        private double m_fLength;

        private MediaDecoder m_decoder;

        private IMediaFileInfo m_mediaInfo;
        private IMediaVideoInfo m_videoInfo;
        private IMediaAudioInfo m_audioInfo;

        private IMediaStream m_videoStream;
        private IMediaStream m_audioStream;

        private RemoteMediaConverter m_converter;
        private VideoResizer m_videoResizer;
        private VideoSlider m_videoSlider;
        private AudioProcess m_audioProcess;


        private IVideoSource m_videoSource;
        private IAudioSource m_audioSource;

        private SlideClipCallback m_delegateSlideClip;

        private VideoDecodeParams m_videoDecodeParams = new VideoDecodeParams();
        private AudioDecodeParams m_audioDecodeParams = new AudioDecodeParams();


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private double m_fTimeStart;
    }



    public class VideoDecodeParams : IVideoDecodeParams
    {
        public VideoDecodeParams()
        { 
        }

        public DecParam GetDecParam()
        {
            if (ProgramID != 0 || StreamID != 0 || DirectCopy || SubStreamID != 0)
            {
                DecParam decParam = new DecParam();
                decParam.ProgramID = ProgramID;
                decParam.Track = StreamID;
                decParam.DirectCopy = DirectCopy;
                decParam.SubTrack = SubStreamID;
                return decParam;
            }

            return null;
        }

        public int ProgramID
        {
            get
            {
                return m_programID;
            }
            set
            {
                m_programID = value;
            }
        }
        public int StreamID
        {
            get
            {
                return m_streamID;
            }
            set
            {
                m_streamID = value;
            }
        }
        public bool DirectCopy
        {
            get
            {
                return m_DirectCopy;
            }
            set
            {
                m_DirectCopy = value;
            }
        }
        public int SubStreamID
        {
            get
            {
                return m_SubStreamID;
            }
            set
            {
                m_SubStreamID = value;
            }
        }


        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int m_programID;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int m_streamID;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool m_DirectCopy;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int m_SubStreamID;
    }

    public class AudioDecodeParams : IAudioDecodeParams
    {
        public AudioDecodeParams()
        { 
        }

        public DecParam GetDecParam()
        {
            if (ProgramID != 0 || StreamID != 0 || DirectCopy)
            {
                DecParam decParam = new DecParam();
                decParam.ProgramID = ProgramID;
                decParam.Track = StreamID;
                decParam.DirectCopy = DirectCopy;
                return decParam;
            }

            return null;
        }

        public int ProgramID
        {
            get
            {
                return m_programID;
            }
            set
            {
                m_programID = value;
            }
        }
        public int StreamID
        {
            get
            {
                return m_streamID;
            }
            set
            {
                m_streamID = value;
            }
        }
        public bool DirectCopy
        {
            get
            {
                return m_DirectCopy;
            }
            set
            {
                m_DirectCopy = value;
            }
        }

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int m_programID;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int m_streamID;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool m_DirectCopy;
    }

}
