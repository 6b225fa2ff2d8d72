using System;
using System.Diagnostics;
using VideoZoomMode = ZALRELIN.Device.EPVideoResizeStyle;
using VideoInterpolationMode = ZALRELIN.Device.EPVideoInterpolationStyle;
using MPEGFormat = ZALRELIN.Device.EPMPEGFormat;
using TVNorm = ZALRELIN.Device.EPTVNorm;

namespace Syromex.Multimedia.Converter
{
    /// <summary>
    /// VideoEncodeParams
    /// </summary>
    public class VideoEncodeParams : IVideoEncodeParams
    {
        public VideoEncodeParams()
        {
        }
        /// <summary>
        /// Copies every setting into the native VideoParam struct. No range checks are done here,
        /// so values such as zero width or a zero frame rate reach the encoder as set. A property
        /// added to this class has no effect on encoding until it is also copied here.
        /// </summary>
        public void AssignTo(ref VideoParam param)
        {
            param.FourCC = FourCC;
            param.Width = Width;
            param.Height = Height;
            param.FrameRate = FrameRate;
            param.Bitrate = Bitrate;
            // UseVBR goes out as IsVBR. When it is true the encoder is told to use VBR, and
            // Bitrate is still copied alongside MaxBitrate.
            param.IsVBR = UseVBR;
            param.MaxBitrate = MaxBitrate;
            // The property names differ from the struct fields: ZoomMode becomes ResizeStyle,
            // InterpolationMode becomes Interpolation, and MpegFormat becomes Format.
            param.ResizeStyle = ZoomMode;
            param.Interpolation = InterpolationMode;
            param.Compression = Compression;
            param.BitsDepth = BitsDepth;
            param.Format = MpegFormat;
            param.Norm = Norm;
            param.Aspect = Aspect;
            param.FieldEnc = FieldEnc;
        }
        /// <summary>
        /// FCC such as 'XVID' or 'AVC1' for video stream.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private UInt32 m_FourCC;
        /// <summary>
        /// Image width in pixel of the video
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_Width;
        /// <summary>
        /// Image height in pixel of the video
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_Height;
        /// <summary>
        /// Video frame rate.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Double m_FrameRate;
        /// <summary>
        /// Bitrate in bits persecond. such as: 512000.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_Bitrate;
        /// <summary>
        /// Max bitrate in bits persecond. such as: 512000.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_MaxBitrate;
        /// <summary>
        /// Is it vbr mode
        /// <remarks>if the value is true, then use vbr mode(ignore the parameter bitrate), otherwise use cbr mode.</remarks>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean m_UseVBR;
        /// <summary>
        /// Zoom mode
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VideoZoomMode m_ZoomMode;
        /// <summary>
        /// Interpolation mode
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VideoInterpolationMode m_InterpolationMode;
        /// <summary>
        /// Compression quality
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private UInt32 m_Compression;
        /// <summary>
        /// Bits Depth. such as 16, 32
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_BitsDepth;
        /// <summary>
        /// Video format
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MPEGFormat m_MpegFormat;
        /// <summary>
        /// Video norm
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TVNorm m_Norm;
        /// <summary>
        /// Video aspect ratio
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AspectRatio m_Aspect;
        /// <summary>
        /// Field encoding enable
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean m_FieldEnc;


        /// <summary>
        /// FCC such as 'XVID' or 'AVC1' for video stream.
        /// </summary>
        public UInt32 FourCC
        {
            // The four-character code is stored as a 32-bit value. Any packing of characters into
            // it must be done by the caller.
            get { return m_FourCC; }
            set { m_FourCC = value; }
        }
        /// <summary>
        /// Image width in pixel of the video
        /// </summary>
        public Int32 Width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }
        /// <summary>
        /// Image height in pixel of the video
        /// </summary>
        public Int32 Height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }
        /// <summary>
        /// Video frame rate.
        /// </summary>
        public Double FrameRate
        {
            get { return m_FrameRate; }
            set { m_FrameRate = value; }
        }
        /// <summary>
        /// Bitrate in bits persecond. such as: 512000.
        /// </summary>
        public Int32 Bitrate
        {
            // Bits per second, not kilobits. For example, 512 kbps is 512000.
            get { return m_Bitrate; }
            set { m_Bitrate = value; }
        }
        /// <summary>
        /// Max bitrate in bits persecond. such as: 512000.
        /// </summary>
        public Int32 MaxBitrate
        {
            // Same unit as Bitrate.
            get { return m_MaxBitrate; }
            set { m_MaxBitrate = value; }
        }

        /// <summary>
        /// Is it vbr mode
        /// <remarks>if the value is true, then use vbr mode(ignore the parameter bitrate), otherwise use cbr mode.</remarks>
        /// </summary>
        public Boolean UseVBR
        {
            get { return m_UseVBR; }
            set { m_UseVBR = value; }
        }
        /// <summary>
        /// Zoom mode
        /// </summary>
        public VideoZoomMode ZoomMode
        {
            get { return m_ZoomMode; }
            set { m_ZoomMode = value; }
        }
        /// <summary>
        /// Interpolation mode
        /// </summary>
        public VideoInterpolationMode InterpolationMode
        {
            get { return m_InterpolationMode; }
            set { m_InterpolationMode = value; }
        }
        /// <summary>
        /// Compression quality
        /// </summary>
        public UInt32 Compression
        {
            get { return m_Compression; }
            set { m_Compression = value; }
        }
        /// <summary>
        /// Bits Depth. such as 16, 32
        /// </summary>
        public Int32 BitsDepth
        {
            // Passed straight through as BitsDepth with no check, so only values the encoder
            // accepts should be set.
            get { return m_BitsDepth; }
            set { m_BitsDepth = value; }
        }

        /// <summary>
        /// Video format
        /// </summary>
        public MPEGFormat MpegFormat
        {
            get { return m_MpegFormat; }
            set { m_MpegFormat = value; }
        }
        /// <summary>
        /// Video norm
        /// </summary>
        public TVNorm Norm
        {
            get { return m_Norm; }
            set { m_Norm = value; }
        }
        /// <summary>
        /// Video aspect ratio
        /// </summary>
        public AspectRatio Aspect
        {
            get { return m_Aspect; }
            set { m_Aspect = value; }
        }
        /// <summary>
        /// Field encoding enable
        /// </summary>
        public Boolean FieldEnc
        {
            get { return m_FieldEnc; }
            set { m_FieldEnc = value; }
        }
    }
}
