using System.IO;

namespace Syromex.iTunes
{
    /// <summary>
    /// DOT接口
    /// </summary>
    public interface IDot
    {
        /// <summary>
        /// 分析数据载体Dot
        /// </summary>
        /// <param name="reader">IO数据源</param>
        /// <returns></returns>
        bool Parse(BinaryReader reader);

        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="writer">IO数据源</param>
        /// <returns></returns>
        bool Write(BinaryWriter writer);

        /// <summary>
        /// 数据指针
        /// </summary>
        long Offset { get; }

        /// <summary>
        /// 标签
        /// </summary>
        string Signature { get; }

        /// <summary>
        /// Length of the fixed header, separate from DataLength.
        /// </summary>
        int HeaderLength { get; }

        /// <summary>
        /// 数据长度
        /// </summary>
        int DataLength { get; }
    }
}
