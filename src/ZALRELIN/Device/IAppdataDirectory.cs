/*
 * App data directory entry: the mapped path, its storage medium and the file manager that operates
 * on it.
 */
namespace ZALRELIN.Device
{
    public interface IAppdataDirectory : IDataItem
    {
        /// <summary>
        /// 获取当前对象操作的文件管理器。
        /// </summary>
        IFileManager FileManager { get; }

        StoreMedium StoreMedium { get; }

        /// <summary>
        /// 指定数据持久化的映射目录路径。
        /// </summary>
        string Directory { get; }
    }
}
