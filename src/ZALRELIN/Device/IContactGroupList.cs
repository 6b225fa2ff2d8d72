using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Group list; groups can be found by id or by name.
    /// </summary>
    public interface IContactGroupList : ICollection<IContactGroup>, IMobileListSync
    {
        /// <summary>
        /// 添加一个新的记录
        /// </summary>
        /// <returns></returns>
        IContactGroup Add();

        /// <summary>
        /// 添加一个新的记录
        /// </summary>
        /// <param name="name">组名称</param>
        /// <returns></returns>
        IContactGroup Add(string name);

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
        IContactGroup Find(int id);
        /// <summary>
        /// Looks up a group by its name.
        /// </summary>
        IContactGroup Find(string name);

        /// <summary>
        /// 返回指定索引处的记录
        /// </summary>
        IContactGroup this[int index] { get; }
    }
}
