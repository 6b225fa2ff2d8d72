/*
 * Holds the video details of one stream on top of the shared fields inherited from
 * MediaStreamInfo: frame size, frame rate, total frame count, xratio and yratio, a compression
 * code, bit depth and a capability flag. Only the two constructors set these values, and every
 * setter is private, so they are read-only once the object is built.
 */
using System.Diagnostics;

using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
    public class MediaVideoInfo : MediaStreamInfo, IMediaVideoInfo
    {
        #region Properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int width;
        public int Width
        {
            get { return width; }
            private set { width = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int height;
        public int Height
        {
            get { return height; }
            private set { height = value; }
        }

        /// <summary>
        /// FrameRate is a double, so non-integer rates are kept as given. TotalFrames is stored on
        /// its own and is not computed from FrameRate and Length.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double frameRate;
        public double FrameRate
        {
            get { return frameRate; }
            private set { frameRate = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int totalFrames;
        public int TotalFrames
        {
            get { return totalFrames; }
            private set { totalFrames = value; }
        }

        /// <summary>
        /// xratio and yratio are plain integers taken as given from the source. Nothing here
        /// reduces or validates them.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _xratio;
        public int xratio
        {
            get { return _xratio; }
            private set { _xratio = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int _yratio;
        public int yratio
        {
            get { return _yratio; }
            private set { _yratio = value; }
        }

        /// <summary>
        /// Compression is an unsigned code, like FourCC in the base class, and is copied without
        /// interpretation.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint compression;
        public uint Compression
        {
            get { return compression; }
            private set { compression = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int bitsDepth;
        public int BitsDepth
        {
            get { return bitsDepth; }
            private set { bitsDepth = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MEDIA_CAPABILITIES capsFlag;
        public MEDIA_CAPABILITIES CapsFlag
        {
            get { return capsFlag; }
            private set { capsFlag = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The base constructor fills the shared fields from streamInfo before any of these lines
        /// run. The video values then come from source alone, and nothing checks that both
        /// arguments refer to the same stream.
        /// </summary>
        public MediaVideoInfo(IStreamInfo streamInfo, CWSVideoInfo source)
            : base(streamInfo)
        {
            Width = source.Width;
            Height = source.Height;
            FrameRate = source.FrameRate;
            TotalFrames = source.TotalFrames;
            xratio = source.xratio;
            yratio = source.yratio;
            Compression = source.Compression;
            BitsDepth = source.BitsDepth;
            CapsFlag = source.CapsFlag;
        }

        /// <summary>
        /// Copy constructor that turns any IMediaVideoInfo implementation into this concrete type.
        /// It copies all nine video values after the base constructor has copied the shared ones.
        /// </summary>
        public MediaVideoInfo(IMediaVideoInfo streamInfo)
            :base(streamInfo)
        {
            Width = streamInfo.Width;
            Height = streamInfo.Height;
            FrameRate = streamInfo.FrameRate;
            TotalFrames = streamInfo.TotalFrames;
            xratio = streamInfo.xratio;
            yratio = streamInfo.yratio;
            Compression = streamInfo.Compression;
            BitsDepth = streamInfo.BitsDepth;
            CapsFlag = streamInfo.CapsFlag;
        }

        #endregion
    }
}
