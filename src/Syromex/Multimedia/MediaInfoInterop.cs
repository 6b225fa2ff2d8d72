/*
 * Describes media file information as read-only COM interfaces arranged as a tree. A file exposes
 * its programs, default streams and tag strings; each program exposes typed collections of video,
 * audio and subpicture streams; each collection returns typed stream items by index. All
 * interfaces are IUnknown-based, so callers bind by vtable slot in declaration order, and the
 * DispId values, which restart at 1 in each interface, play no part in that binding. The enums
 * give definition, aspect ratio, content rating and subpicture kinds.
 */
using System;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;
using System.Security.Permissions;

namespace Syromex.Multimedia
{
    #region Enum
    public enum Definition
    {
        SD,
        HD
    }

    /// <summary>
    /// Undefine and FullScreen are both 0, so converting 0 to a name may give either one.
    /// </summary>
    [ComVisible(true)]
    public enum AspectRatio
    {
        Undefine = 0,
        FullScreen = 0,
        AR1x1 = 1,
        AR4x3 = 2,
        AR16x9 = 3,
        AR2x1 = 4,
        File = 5
    };

    /// <summary>
    /// Numbered from 0 in declaration order, so Norated is 0 and TVMA is 12.
    /// </summary>
    public enum ContentRating
    {
        Norated ,
        G,
        PG,
        PG13,
        R,
        NC17,
        Unrated,
        TVY,
        TVY7,
        TVG,
        TVPG,
        TV14,
        TVMA
    } ;
    #endregion

    #region  For IMediaFileInfo

    /// <summary>
    /// Base of the video, audio and subpicture info interfaces. With IUnknown-based interop, a
    /// derived interface's vtable lists only its own members, so these getters are reached by
    /// casting to this interface.
    /// </summary>
    [Guid("09F16528-FFD7-4179-B706-E7A43E297C5F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IMediaStreamInfo
    {
        [DispId(1)]
        int Id
        {
            get;
        }

        [DispId(2)]
        uint FourCC
        {
            get;
        }

        [DispId(3)]
        string CodecName
        {
            get;
        }

        [DispId(4)]
        string CodecDescription
        {
            get;
        }

        [DispId(5)]
        int Bitrate
        {
            get;
        }

        [DispId(6)]
        double Length
        {
            get;
        }
    }

    [Guid("FE6397A5-55F0-4eb8-8A7F-CFC44B4FA512")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IMediaVideoInfo : IMediaStreamInfo
    {
        [DispId(1)]
        int Width{ get;}
        [DispId(2)]
        int Height{ get;}
        [DispId(3)]
        double FrameRate{ get;}
        [DispId(4)]
        int TotalFrames{ get;}
        [DispId(5)]
        int xratio{ get;}
        [DispId(6)]
        int yratio{ get;}
        [DispId(7)]
        uint Compression { get; }

        [DispId(8)]
        int BitsDepth
        {
            get;
        }

        [DispId(9)]
        MEDIA_CAPABILITIES CapsFlag
        {
            get;
        }
    };


    [Guid("0DB61432-A947-4555-8267-750713554692")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IMediaAudioInfo : IMediaStreamInfo
    {
        [DispId(1)]
        int SampleRate
        {
            get;
        }
        [DispId(2)]
        int Channels
        {
            get;
        }
        [DispId(3)]
        int BitSperSample
        {
            get;
        }

        [DispId(4)]
        int ByteSperSecond
        {
            get;
        }

        [DispId(5)]
        MEDIA_CAPABILITIES CapsFlag
        {
            get;
        }
    };


    [Guid("942B7980-4672-438e-8285-B36134AF9241")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IMediaSubPicInfo : IMediaStreamInfo
    {
        /// <summary>
        /// SubPicType uses the enum declared below, which is numbered 0 to 4 starting with NONE;
        /// Language is a plain string.
        /// </summary>
        [DispId(1)]
        SubPicType SubPicType
        {
            get;
        }

        [DispId(2)]
        string Language
        {
            get;
        }
    }
    
    public enum SubPicType
    {
        NONE,
        SUBTITLE,
        KARAOKE,
        Internal,
        External
    };

    [Guid("19AA3E06-9722-4c83-98D1-0E398446B34A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IMediaStreamInfos
    {
        [DispId(1)]
        int Count
        {
            get;
        }

        [DispId(2)]
        IMediaStreamInfo this[int index]
        {
            get;
        }
    };

    [Guid("BE90675B-79FE-4F8B-A457-8D6B7E0A1B86")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IMediaVideoInfos : IMediaStreamInfos
    {
        /// <summary>
        /// The new indexer hides the base one with a typed result. A managed implementer must
        /// supply both, for example the base one by explicit interface implementation.
        /// </summary>
        [DispId(1)]
        new IMediaVideoInfo this[int index]
        {
            get;
        }
    }

    [Guid("AB1258F7-C4FD-4C1F-AE1B-DC84E4664C05")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IMediaAudioInfos : IMediaStreamInfos
    {
        [DispId(1)]
        new IMediaAudioInfo this[int index]
        {
            get;
        }
    }

    [Guid("F970197E-86A8-4A61-979E-F08B2C300FF6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IMediaSubPicInfos : IMediaStreamInfos
    {
        [DispId(1)]
        new IMediaSubPicInfo this[int index]
        {
            get;
        }
    }

    /// <summary>
    /// Groups one program's totals with its three typed stream collections, which are the route
    /// from a program to its individual streams.
    /// </summary>
    [Guid("9286C73A-7DAC-4f79-BE96-62D2E828598B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IMediaProgramInfo
    {
        [DispId(1)]
        int ID
        {
            get;
        }
        [DispId(2)]
        double Length
        {
            get;
        }
        [DispId(3)]
        int Bitrate
        {
            get;
        }
        [DispId(4)]
        IMediaVideoInfos VideoStreams
        {
            get;
        }
        [DispId(5)]
        IMediaAudioInfos AudioStreams
        {
            get;
        }
        [DispId(6)]
        IMediaSubPicInfos SubPicStreams
        {
            get;
        }

    }

    [Guid("CDEBBE24-C361-4c29-94BC-6EE940B715CB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IMediaProgramInfos
    {
        [DispId(1)]
        int Count
        {
            get;
        }

        [DispId(2)]
        IMediaProgramInfo this[int index]
        {
            get;
        }
    }

    /// <summary>
    /// Root of the tree: Programs leads to every stream, while DefaultVideoStream and
    /// DefaultAudioStream return single items directly. Tag values such as TrackNumber and Year are
    /// strings, not numbers.
    /// </summary>
    [Guid("D505280D-6ACF-4653-850B-692248C82F26")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    public interface IMediaFileInfo
    {
        [DispId(1)]
        uint FourCC
        {
            get;
        }

        [DispId(2)]
        string FileName
        {
            get;
        }

        [DispId(3)]
        string Description
        {
            get;
        }

        [DispId(4)]
        int Bitrate
        {
            get;
        }

        [DispId(5)]
        double Length
        {
            get;
        }

        [DispId(6)]
        IMediaProgramInfos Programs
        {
            get;
        }

        [DispId(7)]
        IMediaVideoInfo DefaultVideoStream
        {
            get;
        }

        [DispId(8)]
        IMediaAudioInfo DefaultAudioStream
        {
            get;
        }

        [DispId(9)]
        string Title
        {
            get;
        }

        [DispId(10)]
        string Artist
        {
            get;
        }

        [DispId(11)]
        string Album
        {
            get;
        }

        [DispId(12)]
        string TrackNumber
        {
            get;
        }

        [DispId(13)]
        string Genre
        {
            get;
        }

        [DispId(14)]
        string Year
        {
            get;
        }

        [DispId(15)]
        string Publisher
        {
            get;
        }
    }
    #endregion
}
