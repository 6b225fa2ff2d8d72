namespace ZALRELIN.Device
{
    /// <summary>
    /// Group memberships of a contact, each pointing at a group id.
    /// </summary>
    public interface IContactGroupPropertyList : IContactPropertyList<IContactGroupProperty>
    {
        /// <summary>
        /// 增加一个元素
        /// </summary>
        /// <param name="groupid">联系人组标识符</param>
        /// <returns>联系人组</returns>
        IContactGroupProperty Add(int groupid);

        /// <summary>
        /// 验证某联系人组是否存在。
        /// </summary>
        /// <param name="groupid">联系人组标识符</param>
        /// <returns>是否包含该项</returns>
        bool Contains(int groupid);
    }
}
