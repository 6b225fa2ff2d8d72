/*
 * Declares the encoder parameter structs and their enums. The structs use the default sequential
 * layout, so the nesting order sets where each block sits when marshalled.
 */
using System;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
    #region Struct Define
    public struct EncodeParam
    {
        public VideoParam Video;
        public AudioParam Audio;
        /// <summary>
        /// MarshalAs Bool sends each flag as a 4-byte Win32 BOOL rather than a 1-byte value.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool VideoDisable;
        [MarshalAs(UnmanagedType.Bool)]
        public bool AudioDisable;
        public uint FourCC;
        public MetaDataInfo metaDataInfo;
    }

    public struct EncodeParamEx
    {
        public uint FourCC;
        public EncodeParamExFlags useflag;
        [MarshalAs(UnmanagedType.Bool)]
        public bool TwoPass;
        public VideoParamEx VideoEx;
        public AudioParamEx AudioEx;
    }

    public struct AudioParam
    {
        public uint FourCC;
        public int SampleRate;
        public int Channels;
        public int Bitrate;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsVBR;
        public int MaxBitrate;
        public int BitsPerSample;
        /// <summary>
        /// Each AudioParam carries a full EncodeParamEx inline, which in turn holds an
        /// AudioParamEx, so an EncodeParam contains both nested blocks.
        /// </summary>
        public EncodeParamEx AudioParamEx;
    }

    public struct AudioParamEx
    {
        public uint FourCC;
        /// <summary>
        /// The 512 inline ints add 2048 bytes, which makes AudioParamEx 2052 bytes in total.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public int[] reserved;
    }
    #endregion

    #region Enum Define
    /// <summary>
    /// The values are None 0, Video 1, Audio 2 and VideoAudio 3, so VideoAudio equals Video | Audio
    /// numerically.
    /// </summary>
    public enum EncodeParamExFlags
    {
        None,
        Video,
        Audio,
        VideoAudio,
    }

    public enum EMImageFormat
    {
        JPEG,
        BMP,
        PNG,
    }
    #endregion
}
