namespace Syromex.iTunes
{
    /// <summary>
    /// 数据项接口
    /// </summary>
    public interface IItem
    {
        /// <summary>
        /// 数据项Dot容器
        /// </summary>
        INode Data { get; }
    }
}
