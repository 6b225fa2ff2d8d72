namespace ZALRELIN.Device
{
    /// <summary>
    /// 呼入通知委托定义。
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void CallInEventHandler(object sender, CallInEventArgs e);
}
