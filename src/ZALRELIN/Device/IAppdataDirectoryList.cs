namespace ZALRELIN.Device
{
    /// <summary>
    /// Clear runs as an async task with a completion callback, while Add, Remove and RemoveAt
    /// return directly. The list is not necessarily empty when Clear returns.
    /// </summary>
    public interface IAppdataDirectoryList : System.Collections.ICollection, IDataItemList
    {
        /// <summary>
        /// 清空操作。
        /// </summary>
        IAsyncTask Clear(SyncCompletedHandler completed, object userState);
        /// <param name="directory">要映射的应用程序的数据目录。</param>
        /// <param name="storeMedium">指定存储介质。</param>
        IAppdataDirectory Add(string directory, StoreMedium storeMedium);
        /// <summary>
        /// 移除指定记录。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        bool Remove(IAppdataDirectory value);
        /// <summary>
        /// 移除指定索引处的记录。
        /// </summary>
        /// <param name="index"></param>
        void RemoveAt(int index);
        /// <summary>
        /// 获取指定索引处的记录。
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        IAppdataDirectory this[int index] { get; }
    }
}
