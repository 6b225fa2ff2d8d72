using System;
using System.Diagnostics;


namespace Syromex.Multimedia.Converter
{
    /// <summary>
    /// AudioEncodeParams
    /// </summary>
    public class AudioEncodeParams : IAudioEncodeParams
    {
        public AudioEncodeParams()
        {
        }

        /// <summary>
        /// Copies every setting into the native AudioParam struct. Nothing is validated, so a zero
        /// SampleRate or Channels value is passed on unchanged. A property added to this class has
        /// to be copied here as well.
        /// </summary>
        public void AssignTo(ref AudioParam param)
        {
            param.FourCC = FourCC;
            param.SampleRate = SampleRate;
            param.Channels = Channels;
            param.Bitrate = Bitrate;
            // UseVBR goes out as IsVBR, and Bitrate and MaxBitrate are both still copied.
            param.IsVBR = UseVBR;
            param.MaxBitrate = MaxBitrate;
            param.BitsPerSample = BitsPerSample;
        }

        /// <summary>
        /// FCC such as 'WMA1' or '.mp3' for audio stream.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private UInt32 m_FourCC;
        /// <summary>
        /// Sample rate in Hz. such as: 44100.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_SampleRate;
        /// <summary>
        /// Count of channels. such as: 2.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_Channels;
        /// <summary>
        /// Bitrate in bits persecond. such as: 192000.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_Bitrate;
        /// <summary>
        /// Is it vbr mode
        /// <remarks>if the value is true, then use vbr mode(ignore the parameter bitrate), otherwise use cbr mode.</remarks>
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean m_UseVBR;
        /// <summary>
        /// Max bitrate in bits persecond. such as: 512000.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_MaxBitrate;
        /// <summary>
        /// Bits per sample. such as: 16.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 m_BitsPerSample;

        /// <summary>
        /// FCC such as 'WMA1' or '.mp3' for audio stream.
        /// </summary>
        public UInt32 FourCC
        {
            // The four-character code is a packed 32-bit value, the same as on the video side.
            get { return m_FourCC; }
            set { m_FourCC = value; }
        }
        /// <summary>
        /// Sample rate in Hz. such as: 44100.
        /// </summary>
        public Int32 SampleRate
        {
            // Hertz. For example, 44100.
            get { return m_SampleRate; }
            set { m_SampleRate = value; }
        }
        /// <summary>
        /// Count of channels. such as: 2.
        /// </summary>
        public Int32 Channels
        {
            get { return m_Channels; }
            set { m_Channels = value; }
        }
        /// <summary>
        /// Bitrate in bits persecond. such as: 192000.
        /// </summary>
        public Int32 Bitrate
        {
            // Bits per second. For example, 192 kbps is 192000.
            get { return m_Bitrate; }
            set { m_Bitrate = value; }
        }
        /// <summary>
        /// Is it vbr mode
        /// <remarks>if the value is true, then use vbr mode(ignore the parameter bitrate), otherwise use cbr mode.</remarks>
        /// </summary>
        public bool UseVBR
        {
            get { return m_UseVBR; }
            set { m_UseVBR = value; }
        }
        /// <summary>
        /// Max bitrate in bits persecond. such as: 512000.
        /// </summary>
        public Int32 MaxBitrate
        {
            get { return m_MaxBitrate; }
            set { m_MaxBitrate = value; }
        }
        /// <summary>
        /// Bits per sample. such as: 16.
        /// </summary>
        public Int32 BitsPerSample
        {
            get { return m_BitsPerSample; }
            set { m_BitsPerSample = value; }
        }
    }
}
