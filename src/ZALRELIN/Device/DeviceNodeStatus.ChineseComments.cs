using System;
namespace ZALRELIN.Device
{
    ///<summary>
    ///表示指定的USB设备当前的状态。
    ///</summary>
    public enum DeviceNodeStatus
    {
        /// <summary>
        /// Unknown is the only value with no ProblemCode counterpart. ExpectInterfaceStatus returns
        /// it when the expected interface is missing.
        /// </summary>
        Unknown=-1,
        ///<summary>
        ///没有问题或错误。
        ///</summary>
        OK=0,
        ///<summary>
        ///设备安装成功，但是设备未正确配置。
        ///</summary>
        NotConfured=1,
        ///<summary>
        ///设备安装成功，但设备需要重新启动。
        ///</summary>
        NeedRestart=14,

        ///<summary>
        ///设备安装成功，但设备需要重新启动。
        ///</summary>
        [Obsolete]
        NeedReboot=14,
        ///<summary>
        ///设备已禁用。
        ///</summary>
        Disabled=22,
        ///<summary>
        ///设备将被删除
        ///</summary>
        WillBeRemoved=21,
        ///<summary>
        ///设备正在等待移除
        ///</summary>
        HeldForEject=47,
        ///<summary>
        ///设备无法正确安装。
        ///</summary>
        FailedInstall=28,
        ///<summary>
        ///设备预期会重新安装。
        ///</summary>
        ReInstall=18,
        ///<summary>
        ///驱动程序的一个前实例无法解除加载。
        ///</summary>
        DriverFailedPriorUnload=38,
        ///<summary>
        ///驱动程序无法加载。可能是由于公钥加密的签名问题。
        ///</summary>
        DriverFailedLoad=39,
        ///<summary>
        ///设备不存在，不可接受，或未正确安装。
        ///</summary>
        DeviceNotThere=24,
        ///<summary>
        ///设备无法启动。
        ///</summary>
        FailedStart=10,
        /// <summary>
        /// All values except Unknown equal the ProblemCode numbers, so a cast between the two types
        /// keeps its meaning.
        /// </summary>
        WaitingOnDependency=51,
        UnsignedDriver = 52
    }
}
