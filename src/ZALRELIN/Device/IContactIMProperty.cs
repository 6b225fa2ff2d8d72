namespace ZALRELIN.Device
{
    /// <summary>
    /// 即时通讯元素
    /// </summary>
    public interface IContactIMProperty : IContactNormalProperty, INamedProperty
    {
        /// <summary>
        /// Im服务提供者
        /// </summary>
        string ServiceProvider { get; set; }
    }
}
