namespace ZALRELIN.Device
{
    /// <summary>
    /// 一般字符型联系人属性列表，其中包含了NickName
    /// 联系人属性列表，其中包含了Notes
    /// </summary>
    public interface IContactStringPropertyList : IContactPropertyList<IContactStringProperty>
    {
        /// <summary>
        /// 增加一个元素。
        /// </summary>
        /// <param name="value">字符值</param>
        /// <returns>字符型联系人属性</returns>
        IContactStringProperty Add(string value);
    }
}
