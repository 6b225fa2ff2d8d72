namespace ZALRELIN.Device
{
    /// <summary>
    /// Entries can be added by free name or by label id.
    /// </summary>
    public interface IContactNormalPropertyList<T> : INamedPropertyList<T> where T : IContactNormalProperty
    {
        /// <summary>
        /// 增加一个元素。
        /// </summary>
        /// <param name="name">属性名称</param>
        /// <param name="value">属性值</param>
        /// <returns>联系人其他属性</returns>
        T Add(string name, string value);

        /// <summary>
        /// 增加一个元素。
        /// </summary>
        /// <param name="labelId">标签id</param>
        /// <param name="value">属性值</param>
        /// <returns>联系人其他属性</returns>
        T Add(int labelId, string value);
    }
}
