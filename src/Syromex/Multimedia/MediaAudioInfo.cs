/*
 * Holds the audio details of one stream (sample rate, channel count, bits per sample, bytes per
 * second and a capability flag) on top of the shared stream fields inherited from MediaStreamInfo.
 * The two constructors set every value once, and all setters are private, so the values are
 * read-only afterwards.
 */
using System.Diagnostics;

using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
    public class MediaAudioInfo : MediaStreamInfo, IMediaAudioInfo
    {
        #region Properties

        /// <summary>
        /// Never-browsable backing fields stop the debugger from showing each value twice, once as
        /// a field and once as its property.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int sampleRate;
        public int SampleRate
        {
            get { return sampleRate; }
            private set { sampleRate = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int channels;
        public int Channels
        {
            get { return channels; }
            private set { channels = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int bitSperSample;
        public int BitSperSample
        {
            get { return bitSperSample; }
            private set { bitSperSample = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int byteSperSecond;
        public int ByteSperSecond
        {
            get { return byteSperSecond; }
            private set { byteSperSecond = value; }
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
        /// The base constructor runs first and fills the shared fields from streamInfo. The audio
        /// values then come from source alone, and nothing checks that both arguments describe the
        /// same stream.
        /// </summary>
        public MediaAudioInfo(IStreamInfo streamInfo, CWSAudioInfo source)
            : base(streamInfo)
        {
            SampleRate = source.SampleRate;
            Channels = source.Channels;
            BitSperSample = source.BitSperSample;
            ByteSperSecond = source.ByteSperSecond;
            CapsFlag = source.CapsFlag;
        }

        /// <summary>
        /// Copy constructor that accepts any IMediaAudioInfo implementation and copies its five
        /// audio values one by one into this read-only type.
        /// </summary>
        public MediaAudioInfo(IMediaAudioInfo streamInfo)
            :base(streamInfo)
        {
            SampleRate = streamInfo.SampleRate;
            Channels = streamInfo.Channels;
            BitSperSample = streamInfo.BitSperSample;
            ByteSperSecond = streamInfo.ByteSperSecond;
            CapsFlag = streamInfo.CapsFlag;
        }

        #endregion
    }
}
