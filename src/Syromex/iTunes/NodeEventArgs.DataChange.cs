using System;

namespace Syromex.iTunes
{
    /// <summary>
    /// NodeEventHandler 该委托为受此事件影响的节点指定事件协议。
    /// 当该节点的Data数据的的Length等属性改变时，发出NodeEventHandler通知。
    /// </summary>
    /// <param name="sender">受影响启源</param>
    /// <param name="e">参数</param>
    public delegate void NodeEventHandler(object sender, NodeEventArgs e);

    /// <summary>
    /// 这是用于监控节点的数据变化，它成为内部Datas的
    /// 'wrapped' 或者 'delegated'引用是理所当然。
    /// </summary>
    public partial class NodeEventArgs : EventArgs
    {
        /// <summary>
        /// 修改前节点的数据
        /// </summary>
        public byte[] OldData { get; set; }

        /// <summary>
        /// 修改后节点的数据
        /// </summary>
        public byte[] NewData { get; set; }
    }
}
