namespace ZALRELIN.Device
{
    /// <summary>
    /// 一般字符型联系人项目参数接口
    /// </summary>
    public interface IContactStringProperty : IContactProperty
    {
        /// <summary>
        /// 值
        /// </summary>
        string Value { get; set; }
    }
}
