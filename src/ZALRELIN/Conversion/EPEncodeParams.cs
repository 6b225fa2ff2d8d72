/*
 * Holds one set of encoding settings for a conversion: the container and codec codes, video size,
 * frame rate and bitrates, and audio sample rate, channels and bitrate. The settings can be read
 * from and written to the attributes of one XML element, so a saved profile comes back with the
 * same fields. Static builders fill in defaults for a video or audio output from the converter
 * configuration. A clone copies every field, and KeepOriginalResolution reads and sets the video
 * size through a zero-size rule.
 */
using System;

namespace ZALRELIN.Conversion {
    /// <summary>
    /// Besides the interface members, it has three public display fields (FormatName, FormatIcon,
    /// ProfileIcon) that are outside IEncodeParams but are still saved and loaded with the XML.
    /// </summary>
    public sealed class EPEncodeParams : ZALRELIN.Device.IEncodeParams, System.ICloneable
    {
        /// <summary>
        /// The container and codec codes are stored as uint values; SaveToXml and the XML
        /// constructor convert them to and from strings with the MediaUtils FourCC helpers.
        /// </summary>
        uint _FileFourCC;
        string _FormatExt;
        int _SampleRate;
        ZALRELIN.Device.EPVideoResizeStyle _ResizeStyle;
        ZALRELIN.Device.EPVideoInterpolationStyle _Interpolation;
        /// <summary>
        /// A width or height of zero, while a video encoder is set, is read by
        /// KeepOriginalResolution as "keep the source size".
        /// </summary>
        int _VideoWidth;
        int _VideoHeight;
        int _AudioBitrate;
        int _Channel;
        double _FrameRate;
        int _VideoBitrate;
        uint _AudioEncoder;
        uint _VideoEncoder;
        ZALRELIN.Device.EPTVNorm _TVNorm;
        ZALRELIN.Device.EPMPEGFormat _MPEGFormat;
        bool _VideoVBR;
        bool _AudioVBR;
        public string FormatName;
        public string FormatIcon;
        public string ProfileIcon;

        /// <summary>
        /// Leaves every field at its default, so numbers and codes are zero and strings are null,
        /// until the caller or a builder sets them.
        /// </summary>
        public EPEncodeParams()
		{
            
        }

        /// <summary>
        /// Reached only through FromXml. It reads every attribute with Parse, so a missing or
        /// non-numeric numeric, enum or bool attribute makes it throw instead of giving a partial
        /// object. Enum values are cast from their stored integers without a range check.
        /// </summary>
        EPEncodeParams(System.Xml.XmlElement node)
        {
            _FileFourCC = Syromex.Multimedia.MediaUtils.MakeFourCC(node.GetAttribute("FileFourCC"));
            _SampleRate = int.Parse(node.GetAttribute("SampleRate"));
            _ResizeStyle = (ZALRELIN.Device.EPVideoResizeStyle)int.Parse(node.GetAttribute("ResizeStyle"));
            _Interpolation = (ZALRELIN.Device.EPVideoInterpolationStyle)int.Parse(node.GetAttribute("Interpolation"));
            _VideoWidth = int.Parse(node.GetAttribute("VideoWidth"));
            _VideoHeight = int.Parse(node.GetAttribute("VideoHeight"));
            _AudioBitrate = int.Parse(node.GetAttribute("AudioBitrate"));
            _Channel = int.Parse(node.GetAttribute("Channel"));
            _FrameRate = double.Parse(node.GetAttribute("FrameRate"));
            _VideoBitrate = int.Parse(node.GetAttribute("VideoBitrate"));
            _AudioEncoder = Syromex.Multimedia.MediaUtils.MakeFourCC(node.GetAttribute("AudioEncoder"));
            _VideoEncoder = Syromex.Multimedia.MediaUtils.MakeFourCC(node.GetAttribute("VideoEncoder"));
            _TVNorm = (ZALRELIN.Device.EPTVNorm)int.Parse(node.GetAttribute("TVNorm"));
            _MPEGFormat = (ZALRELIN.Device.EPMPEGFormat)int.Parse(node.GetAttribute("MPEGFormat"));
            _VideoVBR = bool.Parse(node.GetAttribute("VideoVBR"));
            _AudioVBR = bool.Parse(node.GetAttribute("AudioVBR"));
            // The string attributes are copied as they are and need no parsing, so a missing one
            // never throws.
            _FormatExt = node.GetAttribute("FormatExt");
            this.FormatName = node.GetAttribute("FormatName");
            this.FormatIcon = node.GetAttribute("FormatIcon");
            this.ProfileIcon = node.GetAttribute("ProfileIcon");
        }

        #region IEncodeParams Members
        /// <summary>
        /// The properties in this region only read and write their backing fields, with no checks,
        /// so any value, including zero or a negative number, is accepted.
        /// </summary>
        public uint FileFourCC
        {
            get
            {
                return this._FileFourCC;
            }
            set
            {
                _FileFourCC = value;
            }
        }
        public string FormatExt
        {
            get
            {
                return this._FormatExt;
            }
            set
            {
                _FormatExt = value;
            }
        }
        public int SampleRate
        {
            get
            {
                return this._SampleRate;
            }
            set
            {
                _SampleRate = value;
            }
        }
        public ZALRELIN.Device.EPVideoResizeStyle ResizeStyle
        {
            get
            {
                return this._ResizeStyle;
            }
            set
            {
                _ResizeStyle = value;
            }
        }
        public ZALRELIN.Device.EPVideoInterpolationStyle Interpolation
        {
            get
            {
                return this._Interpolation;
            }
            set
            {
                _Interpolation = value;
            }
        }
        public int VideoWidth 
        { 
            get
            {
                return this._VideoWidth;
            }
            set
            {
                _VideoWidth = value;
            }
        }
        public int VideoHeight
        {
            get
            {
                return this._VideoHeight;
            }
            set
            {
                _VideoHeight = value;
            }
        }
        public int AudioBitrate
        {
            get
            {
                return this._AudioBitrate;
            }
            set
            {
                _AudioBitrate = value;
            }
        }
        public int Channel
        {
            get
            {
                return this._Channel;
            }
            set
            {
                _Channel = value;
            }
        }
        public double FrameRate
        {
            get
            {
                return this._FrameRate;
            }
            set
            {
                _FrameRate = value;
            }
        }
        public int VideoBitrate
        {
            get
            {
                return this._VideoBitrate;
            }
            set
            {
                _VideoBitrate = value;
            }
        }
        public uint AudioEncoder
        {
            get
            {
                return this._AudioEncoder;
            }
            set
            {
                _AudioEncoder = value;
            }
        }
        public uint VideoEncoder
        {
            get
            {
                return this._VideoEncoder;
            }
            set
            {
                this._VideoEncoder = value;
            }
        }
        public ZALRELIN.Device.EPTVNorm TVNorm
        {
            get
            {
                return _TVNorm;
            }
            set
            {
                _TVNorm = value;
            }
        }
        public ZALRELIN.Device.EPMPEGFormat MPEGFormat
        {
            get
            {
                return _MPEGFormat;
            }
            set
            {
                _MPEGFormat = value;
            }
        }
        public bool VideoVBR
        {
            get
            {
                return _VideoVBR;
            }
            set
            {
                _VideoVBR = value;
            }
        }
        public bool AudioVBR
        {
            get
            {
                return _AudioVBR;
            }
            set
            {
                _AudioVBR = value;
            }
        }
        #endregion

        #region Instance Method Ext

#pragma warning disable 618
        public static EPEncodeParams Build(System.Drawing.Size videoSize, ZALRELIN.Device.MediaType outputMediaType, App.Embedded.PlatformKind platform)
#pragma warning restore 618
        {
            switch (outputMediaType)
            {
                case ZALRELIN.Device.MediaType.Video:
                    {
                        EPEncodeParams param;
                        // The file extension comes from the converter configuration, but the
                        // container code is fixed to MP4 whatever that extension is.
                        string FormatExt = ZALRELIN.Configuration.BaseConfig.Instance.Converter.DefaultVideoFormat;
                        param = new EPEncodeParams();
                        param.FileFourCC = Syromex.Multimedia.MediaUtils.MakeFourCC("MP4 ");
                        param.VideoEncoder = Syromex.Multimedia.MediaUtils.MakeFourCC(MediaType.CodecTypes.H264);
                        int VideoBitrate;
                        // The bitrate is pixels times 1.5 times 24 times the quality ratio,
                        // divided by this base ratio of 12, with a floor of 90000.
                        int BaseRatio = 12;
                        double QualityRatio = 1.0;
                        ZALRELIN.Configuration.VideoQuality Quality = ZALRELIN.Configuration.BaseConfig.Instance.Converter.Quality;
                        // Any quality value other than high or low keeps the ratio at 1.0.
                        switch (Quality)
                        {
                            case ZALRELIN.Configuration.VideoQuality.HighQuality:
                                QualityRatio = 1.5;
                                break;
                            case ZALRELIN.Configuration.VideoQuality.LowQuality:
                                QualityRatio = 0.5;
                                break;
                        }

                        // An empty size falls back to 240 by 320, so the bitrate formula never
                        // works on zero pixels.
                        if (videoSize.IsEmpty)
                            videoSize = new System.Drawing.Size(240, 320);

                        // Example: 240x320 gives 76800 pixels, times 1.5 is 115200, times 24 is
                        // 2764800, and divided by 12 at ratio 1.0 is 230400. Low quality gives
                        // 115200 and high quality gives 345600. A 100x100 source at low quality
                        // gives 15000, so the 90000 floor is used.
                        double BitRate = System.Math.Max(90000, videoSize.Height * videoSize.Width * 1.5 * 24 * QualityRatio / BaseRatio);
                        VideoBitrate = (int)BitRate;
                        param.VideoBitrate = VideoBitrate;
                        param.ResizeStyle = ZALRELIN.Device.EPVideoResizeStyle.KeepScale;
                        param.FrameRate = 24.0;
                        // Makes the output landscape by putting the larger side in VideoWidth, so
                        // the 240x320 fallback becomes 320 wide by 240 high. The bitrate above is
                        // unchanged by this, because the product of the sides is the same either
                        // way.
                        if (videoSize.Height > videoSize.Width)
                        {
                            param.VideoWidth = videoSize.Height;
                            param.VideoHeight = videoSize.Width;
                        }
                        else
                        {
                            param.VideoWidth = videoSize.Width;
                            param.VideoHeight = videoSize.Height;
                        }
                        // Video output uses the same audio defaults as BuildAudioEncodeParams: AAC
                        // at 44100 Hz, two channels and 128000 bit/s.
                        param.AudioEncoder = Syromex.Multimedia.MediaUtils.MakeFourCC(MediaType.CodecTypes.AAC_ADTS);
                        param.SampleRate = 44100;
                        param.Channel = 2;
                        param.AudioBitrate = 128000;
                        param.FormatExt = FormatExt;

                        return param;
                    }
                case ZALRELIN.Device.MediaType.Audio:
                    {
                        return BuildAudioEncodeParams(platform);
                    }
                // Any other media type gets a fresh instance with all codes zero and all strings
                // null, so VideoEncoder is 0 and KeepOriginalResolution reads false.
                default:
                    {
                        EPEncodeParams param = new EPEncodeParams();

                        return param;
                    }
                    
            }
        }

        /// <summary>
        /// Audio-only defaults with an M4A container and the configured audio extension.
        /// VideoEncoder stays 0, so KeepOriginalResolution reads false on the result.
        /// </summary>
        public static EPEncodeParams BuildAudioEncodeParams(App.Embedded.PlatformKind platform)
        {
            EPEncodeParams param = new EPEncodeParams();
            string FormatExt = ZALRELIN.Configuration.BaseConfig.Instance.Converter.DefaultAudioFormat;
            param.FileFourCC = Syromex.Multimedia.MediaUtils.MakeFourCC(MediaType.ContainerTypes.M4A);
            param.SampleRate = 44100;
            param.Channel = 2;
            param.AudioBitrate = 128000;
            param.AudioEncoder = Syromex.Multimedia.MediaUtils.MakeFourCC(MediaType.CodecTypes.AAC_ADTS);
            param.FormatExt = FormatExt;
            return param;
        }

        #endregion

        #region Class Method Ext

        /// <summary>
        /// Builds an instance through the private XML constructor, so it throws in the same cases
        /// that constructor does.
        /// </summary>
        public static EPEncodeParams FromXml(System.Xml.XmlElement node)
        {
            EPEncodeParams param = new EPEncodeParams(node);

            return param;
        }

        /// <summary>
        /// Writes the same attribute names the XML constructor reads. Enums are written as
        /// integers, codes as FourCC strings and bools as their ToString text, so FromXml on the
        /// same element reads them back. Existing attributes with these names are overwritten.
        /// </summary>
        public void SaveToXml(System.Xml.XmlElement node)
        {
            node.SetAttribute("FileFourCC", Syromex.Multimedia.MediaUtils.StringFromFourCC(this._FileFourCC));
            node.SetAttribute("SampleRate", this._SampleRate.ToString());
            node.SetAttribute("ResizeStyle", ((int)this._ResizeStyle).ToString());
            node.SetAttribute("Interpolation", ((int)this._Interpolation).ToString());
            node.SetAttribute("VideoWidth", this._VideoWidth.ToString());
            node.SetAttribute("VideoHeight", this._VideoHeight.ToString());
            node.SetAttribute("AudioBitrate", this._AudioBitrate.ToString());
            node.SetAttribute("Channel", this._Channel.ToString());
            node.SetAttribute("FrameRate", this._FrameRate.ToString());
            node.SetAttribute("VideoBitrate", this._VideoBitrate.ToString());
            node.SetAttribute("AudioEncoder", Syromex.Multimedia.MediaUtils.StringFromFourCC(this._AudioEncoder));
            node.SetAttribute("VideoEncoder", Syromex.Multimedia.MediaUtils.StringFromFourCC(this._VideoEncoder));
            node.SetAttribute("TVNorm", ((int)this._TVNorm).ToString());
            node.SetAttribute("MPEGFormat", ((int)this._MPEGFormat).ToString());
            node.SetAttribute("VideoVBR", this._VideoVBR.ToString());
            node.SetAttribute("AudioVBR", this._AudioVBR.ToString());
            // FormatExt and the three display fields may be null on an instance built from the
            // parameterless constructor, and they are passed to SetAttribute as they are.
            node.SetAttribute("FormatExt", this.FormatExt);
            node.SetAttribute("FormatName", this.FormatName);
            node.SetAttribute("FormatIcon", this.FormatIcon);
            node.SetAttribute("ProfileIcon", this.ProfileIcon);
        }

        #endregion

        #region ICloneable
        /// <summary>
        /// A shallow copy is enough here, because every field is a value type or a string, so
        /// changing the copy never changes the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion


        #region Convert CS Property Ext

        /// <summary>
        /// The getter is true only when a video encoder is set and either dimension is zero. The
        /// setter only acts on true, zeroing both dimensions; setting false leaves the current size
        /// in place.
        /// </summary>
        public bool KeepOriginalResolution 
        {
            get
            {
                return (this.VideoEncoder != 0 && (this.VideoWidth == 0 || this.VideoHeight == 0));
            }
            set
            {
                if (value)
                {
                    this.VideoWidth = 0;
                    this.VideoHeight = 0;
                }
            }
        }

        #endregion

        /// <summary>
        /// The converter's codes for the codecs and containers these defaults use, as strings for
        /// MediaUtils.MakeFourCC.
        /// </summary>
        static class MediaType
        {
            /// <summary>
            /// The strings are padded with spaces to four characters where the code has fewer
            /// letters, for example "AAC " and "M4A ", before they are passed to MakeFourCC.
            /// </summary>
            internal static class CodecTypes
            {
                internal const string H264 = "H264";
                internal const string AAC_ADTS = "AAC ";
            }

            internal static class ContainerTypes
            {
                internal const string M4A = "M4A ";
            }
        }
    }
}
