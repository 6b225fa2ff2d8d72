namespace ZALRELIN.Device
{
    /// <summary>
    /// 对应用程序集合的读取方法。
    /// </summary>
    public enum AppsLoadFlags
    {
        /// <summary>
        /// 遍历应用目录来加载应用程序。
        /// </summary>
        List,
        /// <summary>
        /// 从指定应用开机启动列表中返回加载应用程序。
        /// </summary>
        Boot
    }
}
