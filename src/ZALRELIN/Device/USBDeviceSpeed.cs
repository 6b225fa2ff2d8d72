namespace ZALRELIN.Device
{
    /// <summary>
    /// 代表USB的速度信息。
    /// </summary>
    public enum USBDeviceSpeed
    {
        ///<summary>
        ///未知速度。
        ///</summary>
        Unknown=-1,
        ///<summary>
        ///低速速度。
        ///</summary>
        LowSpeed=0,
        ///<summary>
        ///全速速度。
        ///</summary>
        FullSpeed=1,
        ///<summary>
        ///高速速度。
        ///</summary>
        HighSpeed=2
    ,
        /// <summary>
        /// Values rise with speed, so ordering comparisons between speeds hold.
        /// </summary>
        SuperSpeed=3
    }
}
