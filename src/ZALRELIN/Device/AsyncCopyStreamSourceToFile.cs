namespace ZALRELIN.Device
{
    /// <summary>
    /// 异步复制IStreamSource任务到文件
    /// </summary>
    public class AsyncCopyStreamSourceToFile : AsyncCopyStreamSourceTask
    {
        /// <summary>
        /// 初始化AsyncCopyStreamSourceToFile类的新实例
        /// </summary>
        /// <param name="source">源</param>
        /// <param name="destPath">目标路径</param>
        /// <param name="bufferSize">缓存</param>
        /// <param name="completed">完成事件委托</param>
        /// <param name="userState">用户状态</param>
        public AsyncCopyStreamSourceToFile(IStreamSource source, string destPath, int bufferSize, SyncCompletedHandler completed, object userState):
            base(source, new FileStorage(destPath), bufferSize, completed, userState)
        {

        }
    }
}
