namespace ZALRELIN.Device
{
    /// <summary>
    /// Named property list that can add by label id or by free name.
    /// </summary>
    public interface INamedPropertyList<T> : IContactPropertyList<T>
                                                                    where T : INamedProperty
    {
        /// <summary>
        /// 增加一个元素。
        /// </summary>
        /// <param name="labelId">标签id</param>
        /// <returns>联系人其他属性</returns>
        T Add(int labelId);

        /// <summary>
        /// 增加一个元素。
        /// </summary>
        /// <param name="name">属性名称</param>
        /// <returns>联系人其他属性</returns>
        T Add(string name);
    }
}
