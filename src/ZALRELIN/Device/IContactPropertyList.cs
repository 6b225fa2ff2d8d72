using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Generic IList of contact properties with Add, Find by id and RejectChanges.
    /// </summary>
    public interface IContactPropertyList<T> : System.Collections.Generic.IList<T> where T : IContactProperty
    {
        /// <summary>
        /// 增加一个元素。
        /// </summary>
        /// <returns>返回新增加的对象</returns>
        T Add();

        /// <summary>
        /// 查找一个元素。
        /// </summary>
        /// <param name="id">属性的唯一标识符</param>
        /// <returns>索引位置</returns>
        T Find(int id);

        /// <summary>
        /// Throws away pending edits to this list.
        /// </summary>
        void RejectChanges();
    }
}
