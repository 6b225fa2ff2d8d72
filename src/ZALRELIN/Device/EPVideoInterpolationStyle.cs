namespace ZALRELIN.Device
{
    /// <summary>
    /// 视频插值。
    /// </summary>
    public enum EPVideoInterpolationStyle
    {
        /// <summary>
        /// Values are sequential choices, not bit flags. They cannot be combined.
        /// </summary>
        None = 0x0000,          ///< None.
        Odd = 0x0001,           ///< Odd.   A -> AA.
        Even = 0x0002,          ///< Even.  A -> AA.
        OddInterpolate = 0x0003,        ///< OddInterpolate.   ABC -> AACC.
        EvenInterpolate = 0x0004,       ///< EvenInterpolate.  ABC -> ABBC.
        Auto = 0x0005,          ///< Auto.
    }
}
