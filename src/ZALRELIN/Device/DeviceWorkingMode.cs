namespace ZALRELIN.Device
{
    ///<summary>
    ///表示设备的工作模式。
    ///</summary>
    public enum DeviceWorkingMode
    {
        ///<summary>
        ///未知工作模式。
        ///</summary>
        Unknown=-1,
        ///<summary>
        ///正常工作模式。
        ///</summary>
        Normal=0,
        ///<summary>
        ///Recovery工作模式。
        ///</summary>
        Recovery=1,
        ///<summary>
        ///DFU工作模式。
        ///</summary>
        DFU=2,
        ///<summary>
        ///BootLoader Mode工作模式。
        ///</summary>
        Bootloader=3,
        ///<summary>
        ///恢复（Restore）模式。
        ///</summary>
        Restore=4,
        ///<summary>
        ///An Android phone's programming (download) mode: adb can restart it, but its connection cannot wait
        ///for it to become ready.
        ///</summary>
        ProgramOS=5
    }
}
