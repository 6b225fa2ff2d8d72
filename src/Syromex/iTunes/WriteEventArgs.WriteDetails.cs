using System;

namespace Syromex.iTunes
{
    /// <summary>
    /// 定义了每个Dot修改数据的事件代理
    /// 也就是说一旦该Dot中的数据被修改发出修改通知后，接受通知的用户会收到此代理处理。
    /// </summary>
    /// <param name="sender">事件源头</param>
    /// <param name="e">参数(备用)</param>
    public delegate void WriteEventHandler(object sender, WriteEventArgs e);

    /// <summary>
    /// 指明写操作的数据
    /// </summary>
    public partial class WriteEventArgs : EventArgs
    {
        /// <summary>
        /// 新分配的地址
        /// </summary>
        public long NewOffset { get; set; }

        /// <summary>
        /// 新写数据的长度
        /// </summary>
        public int NewSize { get; set; }

        /// <summary>
        /// 写操作类型
        /// </summary>
        public WriteActionKind Action { get; set; }
    }
}
