namespace ZALRELIN.Device
{
    ///<summary>
    ///弹出设备选项。
    ///</summary>
    public enum EjectDeviceOptions
    {
        ///<summary>
        ///默认。
        ///<para>
        ///用来表明设备所连接的驱动器可以被撤退除非该驱动器处于Power Down状态或者有文件被打开。
        ///</para>
        ///</summary>
        Default=0,
        ///<summary>
        ///安静弹出。
        ///<para>
        ///用来表明设备所连接的驱动器可以被撤退甚至该驱动器处于Power Down状态或者有文件被打开。
        ///</para>
        ///</summary>
        Silent=1,
        ///<summary>
        ///等到设备被拔出。
        ///</summary>
        EnsureUnplugged=2
    }
}
