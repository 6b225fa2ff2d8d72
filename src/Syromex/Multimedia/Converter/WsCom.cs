/*
 * Runs the media converter as a COM server process and declares the COM interfaces its clients
 * program against. Main silences system error dialogs and moves the working directory to the
 * executable's folder. Unless a RegServer or UnregServer switch is present, it then registers the
 * converter factory, initializes ComServer and pumps messages with Application.Run. When ComServer
 * raises LastRelease, OnLastRelease calls Application.Exit and Main returns. The interfaces
 * together describe one converter: its sources, encode, split and watermark settings, output file
 * or storage, preview, progress callback, and Start/Pause/Resume/Stop control.
 */
namespace Syromex.Multimedia.Converter
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using Syromex.Multimedia;
    using Syromex.COM;
    using System.Drawing.Imaging;
    using SolroTor;
    using NativeMethods = SolroTor.NativeMethods;
    using System.IO;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using VideoZoomMode = ZALRELIN.Device.EPVideoResizeStyle;
    using VideoInterpolationMode = ZALRELIN.Device.EPVideoInterpolationStyle;
    using MPEGFormat = ZALRELIN.Device.EPMPEGFormat;
    using TVNorm = ZALRELIN.Device.EPTVNorm;

    public static class Program
    {
        /// <summary>
        /// The main thread enters the multithreaded COM apartment, not the single-threaded one that
        /// Windows Forms programs usually declare.
        /// </summary>
        [MTAThread]
        public static void Main(string[] args)
        {
            // With these flags the system shows no critical-error, fault or open-file dialog for
            // this process; the failing call returns an error instead. This keeps a server with no
            // one at the screen from stalling on a modal box. The previous mode is discarded.
            NativeMethods.SetErrorMode(NativeMethods.ErrorModes.SEM_FAILCRITICALERRORS | 
                NativeMethods.ErrorModes.SEM_NOGPFAULTERRORBOX | 
                NativeMethods.ErrorModes.SEM_NOOPENFILEERRORBOX);

            // Relative paths then resolve against the executable's folder. The library path is
            // appended before any converter object can be created.
            String exeFilePath = Path.GetDirectoryName(Application.ExecutablePath);
            Environment.CurrentDirectory = exeFilePath;
            MediaUtils.AppendMultimediaLibsEnvPath(exeFilePath);

            // The server only starts when neither of these switches is on the command line. A
            // register or unregister launch returns at once without registering a factory.
            if (!HasSwitch("RegServer") && !HasSwitch("UnregServer"))
            {
                // The handler is attached before the factory is registered, so it is already in
                // place when clients can first connect.
                ComServer.LastRelease += new EventHandler(OnLastRelease);
                RemoteMediaConverter.RegisterFactory(); // Register factory
                ComServer.Initialize(); // Server Entry
                // This handler is added only after Initialize, so an exception raised earlier is
                // not logged by it. Logging does not stop the process from ending.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
                // Runs with no form, so the loop ends only when Application.Exit is called from
                // OnLastRelease.
                Application.Run();
            }
        }

        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // An exception object that is not an Exception is skipped without logging.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Trace.TraceError(ex.Message);
            }
        }

        static bool HasSwitch(String param)
        {
            // Accepts '-' or '/' as the prefix and ignores case, so "/regserver" and "-RegServer"
            // both match.
            return HasSwitchWithPrefix(param, new char[] { '-', '/' }, true);
        }

        static bool HasSwitchWithPrefix(string param, char[] opsArray, bool ignoreCase)
        {
            List<char> ops = new List<char>(opsArray);
            // Reads the process command line instead of Main's args; its first element is the
            // executable path. Only the text after a single prefix character must equal param, so
            // "--RegServer" and "/RegServer:x" do not match.
            String[] commandArgs = Environment.GetCommandLineArgs();
            foreach (String n in commandArgs)
            {
                if (n.Length == 0 || ops.IndexOf(n[0]) < 0)
                {
                    continue;
                }
                if (String.Compare(n.Substring(1), param, ignoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        #region Auto-close COM Server
        /// <summary>
        /// Raised by ComServer; exiting here lets Application.Run and then Main return.
        /// </summary>
        static void OnLastRelease(object sender, EventArgs e)
        {
            Application.Exit();
        }
        #endregion // Auto-close COM Server
    }

    /// <summary>
    /// For IUnknown-based interfaces, the declaration order of members is the vtable slot order, so
    /// reordering or inserting members breaks compiled clients. This holds for every such interface
    /// below.
    /// </summary>
    [
        ComVisible(true),
        Guid("dd582811-6b03-4694-aecf-2136a1ad3fe0"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IConvertSourceList
    {
        /// <summary>
        /// The two Add overloads occupy separate vtable slots. The second one also takes a
        /// client-supplied stream source alongside the file name.
        /// </summary>
        IConvertSource Add(string fileName, DEC_MODEL decodeModel, double timeStart);
        IConvertSource Add(String fileName, IComStreamSource source, DEC_MODEL decodeModel, double timeStart);
        void RemoveAt(int index);
        void Clear();

        int Count
        {
            get;
        }

        IConvertSource this[int index]
        {
            get;
        }
    }
    
    /// <summary>
    /// Has the same parameters as IMediaConvertProgress.OnProgress.
    /// </summary>
    public delegate void MediaConvertProgressCallback(MediaEncodingStep step, int progress, int progressMax);

    /// <summary>
    /// A dual interface, so clients can call OnProgress both through the vtable and through
    /// IDispatch.
    /// </summary>
    [
        ComVisible(true),
        Guid("A965E859-77E7-4878-AB1F-CBC8A51A1D02"),
        InterfaceType(ComInterfaceType.InterfaceIsDual)
    ]
    public interface IMediaConvertProgress
    {
        /// <summary>
        /// PreserveSig returns the int HRESULT to the caller as-is instead of turning a failure
        /// into an exception.
        /// </summary>
        [PreserveSig()]
        int OnProgress(MediaEncodingStep step, int progress, int progressMax);
    }

    [
        ComVisible(true),
        Guid("F6A1ED72-4062-4308-8657-3D23CAEFF60F"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IMediaConvertControl
    {
        /// <summary>
        /// Every control method returns an HRESULT directly, so failures reach COM callers as
        /// codes.
        /// </summary>
        [PreserveSig()]
        int Start();

        [PreserveSig()]
        int Pause();

        [PreserveSig()]
        int Resume();

        [PreserveSig()]
        int Stop();
    }

    [
        ComVisible(true),
        Guid("974d9d56-670f-4691-b7a7-0369e2bd8f5d"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IRemoteMediaConverter : IMediaConvertControl
    {
        string OutputFile
        {
            get; set;
        }

        IMediaEncodeParams EncodeParams
        {
            get;
        }

        EncodeClipTime ClipTime
        {
            get; set;
        }

        ISplitParams SplitParams
        {
            get;
        }

        IConvertSourceList Sources
        {
            get;
        }

        IMediaConvertProgress Progress
        {
            get; set;
        }

        IWatermark Watermark
        {
            get;
        }

        IConverterPreview Preview
        {
            get;
        }

        IComFileStorage OutputStorage
        {
            get; set;
        }
    }

    /// <summary>
    /// ComImport on an empty class means that creating it with new activates the COM class with
    /// this CLSID instead of running managed code.
    /// </summary>
    [ComImport]
    [
        ClassInterface(ClassInterfaceType.None),
        ProgId(CoRemoteMediaConverter.PROGID_RemoteMediaConverter),
        Guid(CoRemoteMediaConverter.CLSID_RemoteMediaConverter)
    ]
    public class CoRemoteMediaConverter
    {
        /// <summary>
        /// These must be const because the attributes above read them at compile time.
        /// </summary>
        public const String CLSID_RemoteMediaConverter = "54401b85-ffda-42b1-a5d0-357581791ef4";
        public const String PROGID_RemoteMediaConverter = "Syromex.Multimedia.RemoteMediaConverter3";
    }

    [
        ComVisible(true),
        Guid("7989E375-2877-4f59-A52E-4287C122B8CD"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IConvertSource : IMediaSource, IVideoSource, IAudioSource
    {
        String FileName
        {
            get;
        }

        DEC_MODEL DecodeModel
        {
            get; set;
        }

        IVideoDecodeParams VideoDecodeParams  // IUnknown
        {
            get;
        }

        IAudioDecodeParams AudioDecodeParams  // IUnknown
        {
            get;
        }

        double TimeStart
        {
            get; set;
        }

        double TimeLength
        {
            get; set;
        }

        IMediaVideoInfo VideoInfo  // IUnknown
        {
            get;
        }

        IMediaAudioInfo AudioInfo  // IUnknown
        {
            get;
        }

        IMediaFileInfo MediaInfo  // IUnknown
        {
            get;
        }
    }

    [
        ComVisible(true),
        Guid("A83A0987-295E-476d-ABCE-CEA4294A1A78"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IVideoDecodeParams
    {
        int ProgramID
        { 
            get; set; 
        }

        int StreamID
        { 
            get; set; 
        }

        bool DirectCopy
        {
            get; set;
        }

        int SubStreamID
        { 
            get; set; 
        }
    }

    [
        ComVisible(true),
        Guid("A7F44E11-BC90-41cc-BA5C-FD8BBBBB0A7A"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IAudioDecodeParams
    {
        int ProgramID
        { 
            get; set; 
        }

        int StreamID
        { 
            get; set; 
        }

        bool DirectCopy
        {
            get; set;
        }
    }

    [
        ComVisible(true),
        Guid("8BD0DA4D-1435-4e5b-BAE8-89E864BEE92B"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IWatermark
    {
        WatermarkAlign Align
        {
            get; set;
        }

        IMarshalBitmapData Image
        {
            get; set;
        }

        RECTF Bounds
        {
            get; set;
        }

        int Opacity
        {
            get; set;
        }

        long StartTime
        {
            get; set;
        }

        long Duration
        {
            get; set;
        }
    }

    [
        ComVisible(true),
        Guid("BF3137F9-F0FA-48ee-9D81-E7C281F593FC"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IConverterPreview
    {
        IMarshalBitmapData GetImage(int width, int height);
    }

    [
        ComVisible(true),
        Guid("42BEA95B-8A88-4b34-A88D-9975A0F372B4"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IMediaEncodeParams
    {
        /// <summary>
        /// A FourCC packs four ASCII characters into 32 bits, the first character in the low byte;
        /// for example, 'X','V','I','D' is 0x44495658.
        /// </summary>
        uint FileFourCC
        { 
            get; set; 
        }

        bool UseTwoPass
        {
            get; set;
        }

        long EstimateDiskSpace
        {
            get;
        }

        bool DisableVideo
        {
            get; set;
        }

        bool DisableAudio
        {
            get; set;
        }

        IVideoEncodeParams VideoEncodeParams
        {
            get;
        }

        IAudioEncodeParams AudioEncodeParams
        {
            get;
        }

        IMediaMetaInfo MetaInfo
        {
            get;
        }
    }

    [
        ComVisible(true),
        Guid("07615CCD-F2D6-40af-8501-52B6C345EDE0"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IMediaMetaInfo
    {
        string Artist
        { 
            get; set; 
        }

        string Title
        { 
            get; set; 
        }

        string TrackNumber
        { 
            get; set; 
        }

        string Album
        { 
            get; set; 
        }

        string Year
        { 
            get; set; 
        }

        string Genre
        { 
            get; set; 
        }

        string Publisher
        { 
            get; set; 
        }
    }

    [
        ComVisible(true),
        Guid("17600BAD-2996-41c1-B9AC-A9CF406460CE"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IVideoEncodeParams
    {
        uint FourCC
        { 
            get; set; 
        }

        int Width
        { 
            get; set; 
        }

        int Height
        { 
            get; set; 
        }

        double FrameRate
        { 
            get; set; 
        }

        int Bitrate
        { 
            get; set; 
        }

        int MaxBitrate
        { 
            get; set; 
        }

        bool UseVBR
        {
            get; set;
        }

        /// <summary>
        /// VideoZoomMode and the other enum aliases in this interface map to ZALRELIN.Device types
        /// through the using directives at the top of the namespace.
        /// </summary>
        VideoZoomMode ZoomMode
        {
            get; set;
        }

        VideoInterpolationMode InterpolationMode
        {
            get; set; 
        }

        uint Compression
        { 
            get; set; 
        }

        int BitsDepth
        { 
            get; set; 
        }

        MPEGFormat MpegFormat
        { 
            get; set; 
        }

        TVNorm Norm
        { 
            get; set; 
        }

        AspectRatio Aspect
        { 
            get; set; 
        }

        bool FieldEnc
        { 
            get; set;
        }
    }

    [
        ComVisible(true),
        Guid("87EE9D6B-AAE5-43bd-A285-AA42DB66BA6F"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface IAudioEncodeParams
    {
        uint FourCC
        { 
            get; set; 
        }

        int SampleRate
        { 
            get; set; 
        }

        int Channels
        { 
            get; set; 
        }

        int Bitrate
        { 
            get; set; 
        }

        bool UseVBR
        {
            get; set;
        }

        int MaxBitrate
        { 
            get; set; 
        }

        int BitsPerSample
        { 
            get; set; 
        }
    }

    [
        ComVisible(true),
        Guid("E5968106-FC26-4709-A73A-7A56218A3555"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
    ]
    public interface ISplitParams
    {
        SplitStyle Style
        {
            get; set;
        }

        uint Limit
        {
            get; set;
        }

        /// <summary>
        /// TargetCount and the string indexer are read-only; Style and Limit are the only writable
        /// split settings.
        /// </summary>
        int TargetCount
        {
            get;
        }

        String this[int index]
        {
            get;
        }
    }
}
