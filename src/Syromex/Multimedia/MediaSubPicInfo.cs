/*
 * Describes one SubPic stream: id, FourCC, codec text, language, and whether it is internal or
 * external. Unlike the audio and video info classes, it does not derive from MediaStreamInfo, so
 * it declares the shared fields itself with private setters. Its three constructors build it from
 * a general IStreamInfo, from an ISubPicStreamInfo, or from an existing IMediaSubPicInfo. All
 * three set Bitrate and Length to 0 instead of reading them from their argument.
 */
using System.Diagnostics;
 
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
    public class MediaSubPicInfo : IMediaSubPicInfo
    {
        #region Properties

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int id;
        public int Id
        {
            get { return id; }
            private set { id = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private uint fourCC;
        public uint FourCC
        {
            get { return fourCC; }
            private set { fourCC = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string codecName;
        public string CodecName
        {
            get { return codecName; }
            private set { codecName = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string codecDescription;
        public string CodecDescription
        {
            get { return codecDescription; }
            private set { codecDescription = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int bitrate;
        public int Bitrate
        {
            get { return bitrate; }
            private set { bitrate = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private double length;
        public double Length
        {
            get { return length; }
            private set { length = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SubPicType subpicType;
        public SubPicType SubPicType
        {
            get { return subpicType; }
            private set { subpicType = value; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string language;
        public string Language
        {
            get { return language; }
            private set { language = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// CodecName is read from GetDescription here, and the language comes from GetLanguageDesc
        /// rather than from a language getter.
        /// </summary>
        public MediaSubPicInfo(IStreamInfo streamInfo)
        {
            Id = streamInfo.GetID();
            FourCC = streamInfo.GetFourCC();
            CodecName = streamInfo.GetDescription();
            Bitrate = 0;
            Length = 0;
            Language = streamInfo.GetLanguageDesc();

            // Maps the general stream type onto SubPicType. SUBPIC_EXTERNAL gives External;
            // SUBPIC_INTERNAL gives Internal, and so does any other value, because the default
            // case also chooses Internal.
            switch (streamInfo.GetType())
            {
                case AV_STREAM_TYPE.SUBPIC_INTERNAL:
                    SubPicType = Syromex.Multimedia.SubPicType.Internal;
                    break;
                case AV_STREAM_TYPE.SUBPIC_EXTERNAL:
                    SubPicType = Syromex.Multimedia.SubPicType.External;
                    break;
                default:
                    SubPicType = Syromex.Multimedia.SubPicType.Internal;
                    break;
            }
        }

        /// <summary>
        /// The SubPic type and language are read directly from ISubPicStreamInfo, so no mapping
        /// switch is needed in this path.
        /// </summary>
        public MediaSubPicInfo(ISubPicStreamInfo streamInfo)
        {
            Id = streamInfo.GetID();
            FourCC = streamInfo.GetFourCC();
            CodecName = streamInfo.GetDescription();
            Bitrate = 0;
            Length = 0;
            Language = streamInfo.GetLanguage();
            SubPicType = streamInfo.GetSubPicType();

        }

        /// <summary>
        /// Copies id, FourCC, codec name and description, language and type from another instance.
        /// Bitrate and Length are set to 0 rather than copied, which matches the other two
        /// constructors.
        /// </summary>
        public MediaSubPicInfo(IMediaSubPicInfo streamInfo)
        {
            Id = streamInfo.Id;
            FourCC = streamInfo.FourCC;
            CodecName = streamInfo.CodecName;
            CodecDescription = streamInfo.CodecDescription;
            Bitrate = 0;
            Length = 0;
            Language = streamInfo.Language;
            SubPicType = streamInfo.SubPicType;
        }

        #endregion
    }
}
