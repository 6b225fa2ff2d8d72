namespace Syromex.iTunes
{
    /// <summary>
    /// Auto is first, so it is the default value of this enum.
    /// </summary>
    public enum plistType
    {
        /// <summary>
        /// Auto.
        /// </summary>
        Auto,

        /// <summary>
        /// Binary.
        /// </summary>
        Binary,

        /// <summary>
        /// Xml.
        /// </summary>
        Xml
    }
}
