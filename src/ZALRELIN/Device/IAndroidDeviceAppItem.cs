namespace ZALRELIN.Device
{
    /// <summary>
    /// Android设备的应用对象接口。
    /// </summary>
    public interface IAndroidDeviceAppItem
    {
        /// <summary>
        /// 移动应用程序占地空间位置。
        /// </summary>
        /// <param name="destMedia">移动目标。</param>
        /// <param name="completed"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        IAsyncTask MovePlace(AppInstallMedia destMedia, SyncCompletedHandler completed, object userState);
        /// <summary>
        /// 清除应用程序的用户数据。
        /// </summary>
        /// <returns></returns>
        IAsyncTask ClearAppdata(SyncCompletedHandler completed, object userState);
        /// <summary>
        /// 加载应用程序信息。
        /// </summary>
        /// <returns></returns>
        IAsyncTask LoadAllInfo(SyncCompletedHandler completed, object userState);
        /// <summary>
        /// 清除应用程序开机启动属性。
        /// </summary>
        /// <returns></returns>
        IAsyncTask ClearBoot(SyncCompletedHandler completed, object userState);

    }
}
