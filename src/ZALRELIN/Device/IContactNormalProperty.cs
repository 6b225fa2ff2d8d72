namespace ZALRELIN.Device
{
    /// <summary>
    /// Primary is an int, not a bool.
    /// </summary>
    public interface IContactNormalProperty : INamedProperty
    {
        /// <summary>
        /// 值
        /// </summary>
        string Value { get; set; }

        /// <summary>
        /// 是否是主要
        /// </summary>
        int Primary { get; set; }
    }
}
