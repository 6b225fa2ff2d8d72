using System.Collections.Generic;


namespace ZALRELIN.Device
{
    /// <summary>
    /// Contact list; FindByNumber searches by phone number rather than by id.
    /// </summary>
    public interface IContactList : ICollection<IContact>, IMobileListSync
    {
        /// <summary>
        /// 添加一个新的记录
        /// </summary>
        /// <returns></returns>
        IContact Add();

        /// <summary>
        /// 添加一个新的记录
        /// </summary>
        /// <param name="givenName">名</param>
        /// <param name="middleName">中间名</param>
        /// <param name="familyName">姓</param>
        /// <returns></returns>
        IContact Add(string givenName, string middleName, string familyName);

        /// <summary>
        /// 移除指定索引处的记录
        /// </summary>
        /// <param name="index"></param>
        void RemoveAt(int index);

        /// <summary>
        /// 查找指定的记录
        /// </summary>
        /// <param name="id">记录的唯一标识</param>
        /// <returns></returns>
        IContact Find(int id);

        /// <summary>
        /// 根据联系人电话号码查找指定的记录
        /// </summary>
        /// <param name="number">电话号码</param>
        /// <returns></returns>
        IContact FindByNumber(string number);
        
        /// <summary>
        /// 返回指定索引处的记录
        /// </summary>
        IContact this[int index] { get; }
    }
}
