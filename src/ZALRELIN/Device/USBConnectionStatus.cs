namespace ZALRELIN.Device
{
    /// <summary>
    /// 表示USB端口状态。
    /// </summary>
    public enum USBConnectionStatus
    {
        Unknown = -1,
        ///<summary>
        ///无连接设备。
        ///</summary>
        NoConnected = 0,
         ///<summary>
         ///已连接设备。
         ///</summary>
        Connected = 1,
        FailedEnumeration = 2,//DeviceFailedEnumeration
        GeneralFailure = 3,//GeneralFailure
        CausedOvercurrent = 4,//CausedOvercurrent
        NotEnoughPower = 5,//NotEnoughPower
        NotEnoughBandwidth = 6,//NotEnoughBandwidth
        HubNestedTooDeeply = 7,//HubNestedTooDeeply
        InLegacyHub = 8,//InLegacyHub
        /// <summary>
        /// Enumerating and Reset come after the failure codes, so a value above 1 is not always a
        /// failure.
        /// </summary>
        Enumerating=9,
        Reset = 10,
    }
}
