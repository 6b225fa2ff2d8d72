/*
 * Stores the fields common to media streams: id, FourCC code, codec name and description, bitrate
 * and length. MediaAudioInfo and MediaVideoInfo derive from it, pass their stream argument to one
 * of its two constructors, and then set their own fields. The setters are protected, so outside
 * code can only read these values, while this class and derived classes can assign them.
 */
using System.Diagnostics;
 
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
    public class MediaStreamInfo : IMediaStreamInfo
    {
        #region Properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int id;
        public int Id
        {
            get { return id; }
            protected set { id = value; }
        }

        /// <summary>
        /// A FourCC packs four 8-bit characters into one 32-bit value, which is held here as a
        /// uint.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint fourCC;
        public uint FourCC
        {
            get { return fourCC; }
            protected set { fourCC = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string codecName;
        public string CodecName
        {
            get { return codecName; }
            protected set { codecName = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string codecDescription;
        public string CodecDescription
        {
            get { return codecDescription; }
            protected set { codecDescription = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int bitrate;
        public int Bitrate
        {
            get { return bitrate; }
            protected set { bitrate = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double length;
        public double Length
        {
            get { return length; }
            protected set { length = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Reads each value through its own getter call on streamInfo, one call per property in the
        /// order shown. A null streamInfo throws on the first call, GetID.
        /// </summary>
        public MediaStreamInfo(IStreamInfo streamInfo)
        {
            Id = streamInfo.GetID();
            FourCC = streamInfo.GetFourCC();
            CodecName = streamInfo.GetName();
            CodecDescription = streamInfo.GetDescription();
            Bitrate = streamInfo.GetBitRate();
            Length = streamInfo.GetLength();
        }

        /// <summary>
        /// Copies the six shared values from any existing IMediaStreamInfo into a new instance.
        /// </summary>
        public MediaStreamInfo(IMediaStreamInfo streamInfo)
        {
            Id = streamInfo.Id;
            FourCC = streamInfo.FourCC;
            CodecName = streamInfo.CodecName;
            CodecDescription = streamInfo.CodecDescription;
            Bitrate = streamInfo.Bitrate;
            Length = streamInfo.Length;
        }

        #endregion
    }
}
