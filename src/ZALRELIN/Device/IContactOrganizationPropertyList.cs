namespace ZALRELIN.Device
{
    /// <summary>
    /// Organization entries carry a company and a title under a name or label id.
    /// </summary>
    public interface IContactOrganizationPropertyList : INamedPropertyList<IOrganizationProperty>
    {
        /// <summary>
        /// 增加一个元素
        /// </summary>
        /// <param name="name">元素名称</param>
        /// <param name="company">公司名称</param>
        /// <param name="title">头衔</param>
        /// <returns></returns>
        IOrganizationProperty Add(string name, string company, string title);

        /// <summary>
        /// 增加一个元素
        /// </summary>
        /// <param name="labelId">标签id</param>
        /// <param name="company">公司名称</param>
        /// <param name="title">头衔</param>
        /// <returns></returns>
        IOrganizationProperty Add(int labelId, string company, string title);
    }
}
