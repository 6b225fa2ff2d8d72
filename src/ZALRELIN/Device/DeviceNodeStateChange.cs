namespace ZALRELIN.Device
{
    ///<summary>
    ///表示设备状态变化含义的对象。
    ///</summary>
    public enum DeviceNodeStateChange
    {
        ///<summary>
        ///DIC_ENABLE启用设备。
        ///</summary>
        Enable=1,
        ///<summary>
        ///DIC_DISABLE禁用设备。
        ///</summary>
        Disable=2,
        ///<summary>
        ///DIC_PROPCHANGE重新启动设备。 当参数设置发生更改时，调用此命令。
        ///</summary>
        Restart=3,
        ///<summary>
        ///DIC_START启动设备。
        ///</summary>
        Start=4,
        ///<summary>
        ///DIC_STOP停止设备。
        ///</summary>
        Stop=5,
    }
}
