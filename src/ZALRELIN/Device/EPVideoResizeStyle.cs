namespace ZALRELIN.Device
{
    /// <summary>
    /// 视频调整方式。
    /// </summary>
    public enum EPVideoResizeStyle
    {
        /// <summary>
        /// Undefine is -1, so an unset value reads as FullScreen rather than Undefine.
        /// </summary>
        Undefine = -1,      ///< A invalid style.

        FullScreen = 0,        ///< full screen.

        KeepScale = 1,        ///< keep the original scale

        ResizeTo16_9 = 2,      ///< Resized to 16:9.

        ResizeTo4_3 = 3,       ///< Resized to 4:3.

        LetterBox = 4,         ///< Letter Box output.

        PanScan = 5,            ///< Pan-scan output.
    }
}
