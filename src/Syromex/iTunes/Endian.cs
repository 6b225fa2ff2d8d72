namespace Syromex.iTunes
{
    /// <summary>
    /// Decides how every multi-byte header field is read and written; Little is 0.
    /// </summary>
    public enum Endian
    {
        /// <summary>
        /// 小字节序
        /// </summary>
        Little = 0,

        /// <summary>
        /// 大字节序
        /// </summary>
        Big = 1
    }
}
