// Stand-in for the native "WS" multimedia engine behind Syromex.Multimedia and Syromex.Multimedia.Converter: its
// class factory, and its interfaces, structures, enums and callbacks as far as the wrappers call them.
// The engine (decoders, encoders, filters, player) is not part of this source and is not rebuilt here.
// WSInterfaceFactory answers every class with REGDB_E_CLASSNOTREG, so each wrapper stops at its
// creation as it does on a machine without the engine: no probe, thumbnail, playback or conversion.
// The declarations below carry no GUIDs or vtable order; nothing here reaches a native object.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Syromex.COM;
using Syromex.Multimedia.Interfaces;
using VideoZoomMode = ZALRELIN.Device.EPVideoResizeStyle;
using VideoInterpolationMode = ZALRELIN.Device.EPVideoInterpolationStyle;
using MPEGFormat = ZALRELIN.Device.EPMPEGFormat;
using TVNorm = ZALRELIN.Device.EPTVNorm;

namespace Syromex.Multimedia.Interfaces
{
    /// <summary>
    /// The engine's class factory. No engine class is registered on this machine.
    /// </summary>
    public static class WSInterfaceFactory
    {
        /// <summary>REGDB_E_CLASSNOTREG: the class is not registered.</summary>
        public const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);

        public static int CreateInstance(Guid clsid, object outer, int clsContext, Guid iid, out IntPtr instance)
        {
            instance = IntPtr.Zero;
            return REGDB_E_CLASSNOTREG;
        }

        public static int CreateInstance(Guid clsid, object outer, int clsContext, Guid iid, out object instance)
        {
            instance = null;
            return REGDB_E_CLASSNOTREG;
        }
    }

    public interface IMetaDataInfo
    {
        string GetArtist();
        string GetTitle();
        string GetTrackNumber();
        string GetAlbum();
        string GetYear();
        string GetGenre();
        string GetPublisher();
        ImageData GetAttachPic();
    }

    public enum MediaType
    {
        MEDIA_TYPE_VIDEO,
        MEDIA_TYPE_AUDIO,
    }
}

namespace Syromex.Multimedia
{
    #region COM plumbing
    public enum CLSCTX
    {
        INPROC_SERVER = 1,
    }

    public enum HResult
    {
        S_OK = 0,
    }

    /// <summary>
    /// The Win32 RECT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(Rectangle rect)
        {
            Left = rect.Left;
            Top = rect.Top;
            Right = rect.Right;
            Bottom = rect.Bottom;
        }

        public static RECT FromXYWH(int x, int y, int width, int height)
        {
            return new RECT(new Rectangle(x, y, width, height));
        }

        public Rectangle ToRectangle()
        {
            return Rectangle.FromLTRB(Left, Top, Right, Bottom);
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    /// <summary>
    /// The Win32 BITMAPINFOHEADER.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFOHEADER
    {
        public int biSize;
        public int biWidth;
        public int biHeight;
        public short biPlanes;
        public short biBitCount;
        public int biCompression;
        public int biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public int biClrUsed;
        public int biClrImportant;

        public BITMAPINFOHEADER(int width, int height, int bitCount)
            : this()
        {
            biSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
            biWidth = width;
            biHeight = height;
            biPlanes = 1;
            biBitCount = (short)bitCount;
        }
    }
    #endregion

    #region Parameters and reports
    [StructLayout(LayoutKind.Sequential)]
    public class DecParam
    {
        public int Size;
        public int ProgramID;
        public int Track;
        public int SubTrack;
        [MarshalAs(UnmanagedType.Bool)]
        public bool DirectCopy;
    }

    public struct VideoParam
    {
        public uint FourCC;
        public int Width;
        public int Height;
        public double FrameRate;
        public int Bitrate;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsVBR;
        public int MaxBitrate;
        public VideoZoomMode ResizeStyle;
        public VideoInterpolationMode Interpolation;
        public uint Compression;
        public int BitsDepth;
        public MPEGFormat Format;
        public TVNorm Norm;
        public AspectRatio Aspect;
        [MarshalAs(UnmanagedType.Bool)]
        public bool FieldEnc;
        public EncodeParamEx VideoParamEx;
    }

    public struct VideoParamEx
    {
        public uint FourCC;
    }

    public struct MetaDataInfo
    {
        public char[] Artist;
        public char[] Title;
        public char[] TrackNumber;
        public char[] Album;
        public char[] Year;
        public char[] Genre;
        public char[] Publisher;
    }

    public struct CWSVideoInfo
    {
        public int Width;
        public int Height;
        public double FrameRate;
        public int TotalFrames;
        public int xratio;
        public int yratio;
        public uint Compression;
        public int BitsDepth;
        public MEDIA_CAPABILITIES CapsFlag;
    }

    public struct CWSAudioInfo
    {
        public int SampleRate;
        public int Channels;
        public int BitSperSample;
        public int ByteSperSecond;
        public MEDIA_CAPABILITIES CapsFlag;
    }

    [Flags]
    public enum MEDIA_CAPABILITIES
    {
        None = 0,
    }

    public struct ImageData
    {
    }

    public struct TEXTITEM
    {
    }

    public struct CaptureImageInfo
    {
    }

    public struct YUVImage
    {
        public IntPtr y;
        public IntPtr u;
        public IntPtr v;
        public int y_pitch;
        public int u_pitch;
        public int width;
        public int height;
    }

    public struct VideoFrameData
    {
        public YUVImage yuvimage;
    }

    public struct MediaFrameData
    {
        public VideoFrameData VideoFrame;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class MEDIA_FRAME
    {
        public MediaFrameData data;
    }

    public struct EncodeClipTime
    {
        public double Start;
        public double Length;
    }

    public struct CLIP_TIME
    {
        public double Start;
        public double End;
        public double TrimFrom;
        public double TrimTo;
    }

    public struct RECTF
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;
    }

    public enum WatermarkAlign
    {
        None,
    }

    public struct WatermarkParam
    {
        public IntPtr Module;
        public string ID;
        public WatermarkAlign Align;
        public int Opacity;
        public IntPtr lpbi;
        public IntPtr lpBits;
        public tagRECT Rect;
    }
    #endregion

    #region Enums
    public enum SOURCE_TYPE
    {
        stVideo,
    }

    public enum MULTI_SOURCE_MODEL
    {
        INDEPENDENT,
    }

    public enum SplitStyle
    {
        ssNone,
        BySize,
        ByTime,
    }

    public enum SlideClipFlags
    {
        Start,
        End,
    }

    public enum ConverterMessage
    {
        PROGRESSUPDATE,
        TASKFINISH,
        SOURCE_EXCEPTION,
        STREAM_EXCEPTION,
        FILE_EXCEPTION,
        FILE_CREATE,
        FILE_START,
        FILE_FINISH,
        VIEWDRAWAFRAM,
    }

    public enum PlayerMessage
    {
        Progress,
        Finish,
    }
    #endregion

    #region Callbacks
    public delegate int ConverterCallback(ConverterMessage msg, long data, IntPtr param1, IntPtr param2);

    public delegate int PlayerCallback(IntPtr content, int message, IntPtr sender, IntPtr param);

    public delegate IMediaStream SlideClipCallback(MediaType mediaType, SlideClipFlags flags);
    #endregion

    #region Streams and probe results
    public interface IMediaStream
    {
        double Seek(double time, bool accurate);
        IntPtr GetSampleEx();
        IStreamInfo GetStreamInfo();
    }

    public interface ISinkMediaStream
    {
    }

    public interface IWSSample
    {
        IntPtr GetMediaFrame();
    }

    public interface IDibImage
    {
        int GetWidth();
        int GetHeight();
        int GetBitCount();
        IntPtr GetBits();
    }

    public interface IMediaInfo
    {
        uint GetFourCC();
        string GetFileName();
        string GetDescription();
        int GetBitrate();
        double GetMediaLength();
        IProgramInfos GetPrograms();
    }

    public interface IProgramInfos
    {
        int GetCount();
        IProgramInfo GetItem(int index);
    }

    public interface IProgramInfo
    {
        int GetID();
        double GetMediaLength();
        int GetBitrate();
        int GetVideoStreamInfos(out IStreamInfos infos);
        int GetAudioStreamInfos(out IStreamInfos infos);
        int GetSubPicStreamInfos(out IStreamInfos infos);
    }

    public interface IStreamInfos
    {
        int GetCount();
        IStreamInfo GetItem(int index);
    }

    public interface IStreamInfo
    {
        AV_STREAM_TYPE GetType();
        int GetID();
        uint GetFourCC();
        string GetName();
        string GetDescription();
        int GetBitRate();
        double GetLength();
        string GetLanguageDesc();
        IntPtr GetVideoInfo();
        IntPtr GetAudioInfo();
    }

    public interface ISubPicStreamInfo
    {
        int GetID();
        uint GetFourCC();
        string GetDescription();
        string GetLanguage();
        SubPicType GetSubPicType();
    }
    #endregion

    #region Decoders and converter
    public interface IPlayDecMgr
    {
        IMediaInfo FastGetMediaInfo(string mediaPath, IComStreamSource source, DEC_MODEL mode);
        IMediaInfo GetMediaInfo(string mediaPath, IComStreamSource source, DEC_MODEL mode);
        IPlayMediaDecoder CreateMediaDecoder(string mediaPath, IComStreamSource source, DecParam videoParam, DecParam audioParam, DEC_MODEL mode);
        IDibImage GetThumbnail(string mediaPath, IComStreamSource source, DecParam videoParam, DEC_MODEL mode, double pickTime, bool removeBlackPicture);
    }

    public interface IPlayMediaDecoder
    {
        int GetVideoStream(out IMediaStream stream);
        int GetAudioStream(out IMediaStream stream);
    }

    public interface IDecMgrExBase
    {
        void SetMultiSourceModel(MULTI_SOURCE_MODEL model);
        IntPtr AddSource(string fileName, IComStreamSource source, DEC_MODEL mode, SOURCE_TYPE sourceType);
        IMediaInfo GetMediaInfo(IntPtr source);
        void SelectStream(IntPtr source, int track, bool subTrack, int streamIndex);
    }

    public interface IEncodeCtrlBase
    {
        void SetOutputFormat(uint fourCC);
        void SetOutputStorage(IComFileStorage storage);
        void SetOutputDirectory(string directory);
        void SetOutputFile(string fileName);
        void AddChannel(int streamIndex, ref EncodeParam param, IntPtr reserved);
        void SetDisplayResulotion(int mode, int xRatio, int yRatio);
        void SetFileSizeLimitation(uint limit);
        void SetFileDurationLimitation(uint limit);
        int GetResultFileCount();
        string GetResultFile(int index);
    }

    public interface IMediaConverterEx
    {
        IDecMgrExBase GetDecMgrExBaseInterface();
        IEncodeCtrlBase GetEncodeCtrlBaseInterface();
        void BeginConfigConverterWorkTask();
        void SetWorktaskType(AV_WORKTASK_TYPE type);
        void SetCallBack(ConverterCallback callback, IntPtr context);
        void ConfirmDecMgrSetting();
        void ConfirmEncMgrSetting();
        IMediaStream GetDecoderStream(int streamIndex);
        void SetInputStream(int streamIndex, IMediaStream stream);
        ISinkMediaStream GetSinkStream(int streamIndex);
        void SetOutputStream(int streamIndex, ISinkMediaStream stream);
        void EndConfigConverterWorkTask();
        int StartWorkTask();
        int PauseWorkTask();
        int ResumeWorkTask();
        int StopWorkTask();
    }

    public interface ISlideDecoder
    {
        void AddClip(double length, CLIP_TIME clipTime, SlideClipCallback callback);
    }
    #endregion

    #region Filters
    public interface IVideoInput
    {
        int SetVideoInput(IMediaStream stream);
    }

    public interface IVideoOutput
    {
        IMediaStream GetVideoOutput();
    }

    public interface IAudioInput
    {
        int SetAudioInput(IMediaStream stream);
    }

    public interface IAudioOutput
    {
        IMediaStream GetAudioOutput();
    }

    public interface IVideoPreview
    {
        IDibImage GetFrame();
    }

    public interface IVideoCrop
    {
        int SetCropRect(RECT rect);
        RECT GetCropRect();
    }

    public interface IVideoCopy
    {
        void SetNeedCopyFrame(bool value);
        bool GetNeedCopyFrame();
    }

    public interface IVideoSlider
    {
        void SetOutputFrameRate(double frameRate);
        double GetOutputFrameRate();
        void SetAlignHead(bool value);
        bool GetAlignHead();
    }

    public interface IAudioSlider
    {
        void SetAlignHead(bool value);
        bool GetAlignHead();
    }

    public interface IAudioProcess
    {
        void SetSampleRate(int sampleRate);
        int GetSampleRate();
        void SetChannels(int channels);
        int GetChannels();
    }

    public interface IVolumeSetting
    {
        void SetVolume(int volume);
        int GetVolume();
    }

    public interface IVideoResizer
    {
        void SetOutputSize(int width, int height);
        void GetOutputSize(out int width, out int height);
        void SetInterpolationMode(VideoInterpolationMode mode);
        VideoInterpolationMode GetInterpolationMode();
        void SetResizeMode(VideoZoomMode mode);
        VideoZoomMode GetResizeMode();
    }

    public interface IVideoCompositonItem
    {
    }

    public interface IVideoCompositor
    {
        IVideoCompositonItem AddByMediaStream(IMediaStream stream);
        IVideoCompositonItem AddByFileName(string fileName);
        IVideoCompositonItem AddByBitmap(IDibImage image);
        int GetCount();
        IVideoCompositonItem GetItem(int index);
        int Remove(IVideoCompositonItem item);
    }

    public interface IVideoEffect
    {
    }

    public interface IVideoRotation
    {
    }

    public interface IVideoFlip
    {
    }

    public interface I2Dto3D
    {
    }

    public interface IVideoSeek
    {
    }

    public interface IVideoFilterBuilder
    {
        void SetInputVideoStream(IMediaStream stream);
        IMediaStream GetOutPutVideoStream();
        IVideoCrop GetVideoCrop();
        IVideoEffect GetVideoEffect();
        IVideoRotation GetVideoRotation();
        IVideoFlip GetVideoFlip();
        IVideoResizer GetVideoResizer();
        IVideoCompositor GetVideoCompositor();
        I2Dto3D GetVideo2Dto3D();
        IVideoSeek GetVideoSeek();
        void OptimizationConnection();
    }

    public interface IAudioFilterBuilder
    {
        void SetInputAudioStream(IMediaStream stream);
        IMediaStream GetOutPutAudioStream();
        IAudioProcess GetAudioProcess();
    }
    #endregion

    #region Player
    public interface IMediaPlayer
    {
        void SetCallBack(PlayerCallback callback, IntPtr context);
        void SetInputVideoStream(IMediaStream stream);
        void SetInputAudioStream(IMediaStream stream);
        double GetMovieLength();
        void SetPlayTime(double begin, double length);
        void Play();
        void Pause(bool wait);
        void Resume(bool wait);
        void Stop();
        void Seek(double time, bool accurate);
        void Forward();
        void CaptureCurrentImage(CaptureImageInfo imageInfo, string filePath);
        void Update(bool force);
        IPlayerViewMgr GetPlayerViewMgr();
    }

    public interface IPlayerViewMgr
    {
        int GetCount();
        IPlayerView GetItem(int index);
        IPlayerView CreatePlayView(IntPtr parentWnd, ref RECT rect);
        int Remove(int index);
    }

    public interface IPlayerView
    {
        IntPtr GetWND();
        IntPtr GetParentWND();
        RECT GetRect();
    }
    #endregion
}
