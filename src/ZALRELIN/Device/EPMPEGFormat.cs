namespace ZALRELIN.Device
{
    /// <summary>
    /// MPEG-1/2 视频格式。
    /// </summary>
    public enum EPMPEGFormat
    {
        /// <summary>
        /// Undefine and FIRST are aliases of MPEG1, which is 0.
        /// </summary>
        Undefine = MPEG1,

        MPEG1 = 0x0000,
        VCD = 0x0001,
        VCD_HIGH = 101,
        VCD_NSR = 0x0002,

        MPEG2 = 0x0003,

        SVCD = 0x0004,
        SVCD_HIGH = 104,

        DVD_NAV = 0x0008,

        ATSC480i = 10,		///< 480i format for digital TV.
        ATSC480p = 11,		///< 480p format for digital TV.
        ATSC720p = 12,		///< 720p format for digital TV.
        ATSC1080i = 13,		///< 1080i format for digital TV.
        ATSC1080p = 14,		///< 1080p format for digital TV.

        FIRST = MPEG1,
        /// <summary>
        /// LAST is ATSC1080i (13). ATSC1080p (14), VCD_HIGH (101) and SVCD_HIGH (104) lie outside
        /// FIRST..LAST.
        /// </summary>
        LAST = ATSC1080i,
    }
}
