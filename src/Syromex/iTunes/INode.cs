using System.IO;

namespace Syromex.iTunes
{
    /// <summary>
    /// 节点接口
    /// </summary>
    public interface INode
    {
        /// <summary>
        /// 分析数据载体Dot
        /// </summary>
        /// <param name="reader">IO数据源</param>
        /// <returns>分析结果</returns>
        bool Parse(BinaryReader reader, long length);

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="witer">IO数据源</param>
        /// <returns>更新结果</returns>
        bool Write(BinaryWriter witer);

        /// <summary>
        /// 数据指针
        /// </summary>
        long Offset { get; }

        /// <summary>
        /// 数据长度
        /// </summary>
        int Size { get; }
    }
}
