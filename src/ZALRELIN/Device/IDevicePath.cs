namespace ZALRELIN.Device
{
    /// <summary>
    /// Path rules of the device file system, which can differ from Windows.
    /// </summary>
    public interface IDevicePath
    {
        /// <summary>
        /// 合并两个路径
        /// </summary>
        /// <param name="path1">第一个路径</param>
        /// <param name="path2">第二个路径</param>
        /// <returns>路径合并后的结果</returns>
        string Combine(string path1, string path2);
        /// <summary>
        /// 路径分隔符
        /// </summary>
        char DirectorySeparatorChar { get; }
    }
}
