/*
 * Not marked Flags, but the values are bits: ReadWrite is Read plus Write (3), and Full is the low
 * four bits (15).
 */
namespace ZALRELIN.Device
{
    /// <summary>
    /// 指定文件的访问模式。
    /// </summary>
    public enum FileAttribute
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 3,
        Delete = 4,
        Execute = 8,
        Full = 15,
        Hidden = 16,
        Directory = 32,
        System = 64,
        Archive = 128,
    }
}
