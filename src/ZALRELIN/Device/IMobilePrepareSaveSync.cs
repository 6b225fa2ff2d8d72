namespace ZALRELIN.Device
{
    /// <summary>
    /// 数据同步前准备
    /// </summary>
    public interface IMobilePrepareSaveSync
    {
        /// <summary>
        /// 清除数据
        /// </summary>
        /// <param name="callback">清除完成时的回调</param>
        /// <param name="userState">回调参数</param>
        /// <returns></returns>
        IAsyncTask ClearAll(SyncCompletedHandler callback, object userState);

        /// <summary>
        /// 准备写入数据到设备
        /// </summary>
        /// <param name="purpose">表示准备时仅仅是单纯的移除已有数据，还是移除后还有写入数据的操作</param>
        /// <param name="completed">准备完成时的回调</param>
        /// <param name="userState">回调参数</param>
        /// <returns></returns>
        IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState);

        /// <summary>
        /// 准备保存
        /// </summary>
        /// <param name="purpose">表示准备时仅仅是单纯的移除已有数据，还是移除后还有写入数据的操作</param>
        /// <param name="completed">保存完成时的回调</param>
        /// <param name="userState">回调参数</param>
        /// <returns></returns>
        IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState);
    }
}
