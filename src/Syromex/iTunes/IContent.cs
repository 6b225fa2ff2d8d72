namespace Syromex.iTunes
{
    /// <summary>
    /// 包含名的数据类型
    /// </summary>
    public interface IContent
    {
        /// <summary>
        /// 未知
        /// </summary>
        int Unknown1 { get; set; }

        /// <summary>
        /// 未知
        /// </summary>
        int Unknown2 { get; set; }

        /// <summary>
        /// 未知
        /// </summary>
        int Unknown3 { get; set; }
    }
}
