namespace Syromex.iTunes
{
    /// <summary>
    /// Dot容器
    /// </summary>
    public interface IDotContainer
    {
        /// <summary>
        /// 子Dot(一个Dot容器可以容纳N多个Dot或DotInfo)
        /// </summary>
        DotsCollection Children { get; }

        /// <summary>
        /// 一个Sub-Dot被移除的通知
        /// </summary>
        /// <param name="value">Sub-Dot</param>
        void OnDotRemoved(IDot value);

        /// <summary>
        /// 一个Sub-Dot被增加的通知
        /// </summary>
        /// <param name="value">Sub-Dot</param>
        void OnDotAdd(IDot value);
    }
}
