namespace ZALRELIN.Device
{
    ///<summary>
    ///设备驱动安装状态。
    ///</summary>
    public enum DeviceDriverInstallState
    {
        ///<summary>
        ///无。
        ///</summary>
        None = 0,
        ///<summary>
        ///已经安装。
        ///</summary>
        Installed = 1,
        ///<summary>
        ///正在安装。
        ///</summary>
        Installing = 2,
        ///<summary>
        ///需要重新安装。
        ///</summary>
        NeedsReinstall = 3,
        ///<summary>
        ///安装失败。
        ///</summary>
        FailedInstall = 4,
        ///<summary>
        ///完成安装
        ///</summary>
        FinishInstall=5
    }
}
