/*
 * Declares cloneable media encoding parameters, grouped into common container, video and audio
 * settings. SaveToXml persists them to an XML element.
 */
using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device
{
    public interface IEncodeParams : ICloneable
    {
        #region Common Settings
        string FormatExt { get; set; }
        /// <summary>
        /// FileFourCC holds a four-character code packed into a uint.
        /// </summary>
        uint FileFourCC { get; set; }
        #endregion

        #region Video Settings
        uint VideoEncoder { get; set; }
        int VideoWidth { get; set; }
        int VideoHeight { get; set; }
        double FrameRate { get; set; }
        int VideoBitrate { get; set; }
        EPVideoResizeStyle ResizeStyle { get; set; }
        EPVideoInterpolationStyle Interpolation { get; set; }
        EPTVNorm TVNorm { get; set; }
        EPMPEGFormat MPEGFormat { get; set; }
        bool VideoVBR { get; set; }
        bool KeepOriginalResolution { get; set; }
        #endregion

        #region Audio Settings
        uint AudioEncoder { get; set; }
        int AudioBitrate { get; set; }
        int SampleRate { get; set; }
        int Channel { get; set; }
        bool AudioVBR { get; set; }
        #endregion

        /// <summary>
        /// SaveToXml writes into an XmlElement supplied by the caller rather than returning one, so
        /// the caller decides which document holds it and where.
        /// </summary>
        void SaveToXml(System.Xml.XmlElement node);
    }
}
