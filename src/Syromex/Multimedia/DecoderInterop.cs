/*
 * Declares a rectangle with double edges and the enums for audio interpolation, deinterlacing and
 * decoder choice, all visible to COM.
 */
using System;
using System.Runtime.InteropServices;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia
{
    #region Structure
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    [ComVisible(true)]
    public struct D_RECT
    {
        public double Top;
        public double Bottom;
        public double Left;
        public double Right;
    }
    #endregion

    #region Enum
    [ComVisible(true)]
    public enum AudioInterpolation
    {
        SimpleLinear,
        QuadraticLinear,
    };

    [ComVisible(true)]
    public enum DeInterlaceStyle
    {
        None,
        Odd,
        Even,
        OddInterpolate,
        EvenInterpolate,
        Auto
    }

    [ComVisible(true)]
    public enum DEC_MODEL
    {
        /// <summary>
        /// The explicit values make several names share a number: AVDEC = 11, SWF restarts the
        /// count at 5 so NO_SET = 10, then MPDEC = 11 and AUTO = MPDEC. So AVDEC, MPDEC and AUTO
        /// are one value, and DEC_MODEL_PRIMARY continues at 12.
        /// </summary>
        None, DSHOW, FFDEC, DVD, AVDEC = 11, SWF = 5, MTXML, IMAGE, QTML, SUBPIC, NO_SET,
        MPDEC,AUTO = MPDEC,
        DEC_MODEL_PRIMARY, DEC_MODEL_FULL, DM_GPU,
    };
    #endregion
}
