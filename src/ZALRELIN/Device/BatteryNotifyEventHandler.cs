namespace ZALRELIN.Device
{
    /// <summary>
    /// 电源变化通知委托。
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void BatteryNotifyEventHandler(object sender, BatteryNotifyEventArgs e);
}
