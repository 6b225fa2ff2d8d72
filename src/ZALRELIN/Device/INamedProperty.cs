namespace ZALRELIN.Device
{
    /// <summary>
    /// 名称/值联系人项目参数接口
    /// </summary>
    public interface INamedProperty : IContactProperty
    {
        /// <summary>
        /// 名字
        /// </summary>
        string Name { get; set; }
    }
}
