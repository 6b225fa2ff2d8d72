using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 联系人属性列表
    /// </summary>
    public interface IContactPropertyLabelList : System.Collections.ICollection
    {
        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="labelName">名称</param>
        /// <param name="dispName">显示的名称</param>
        /// <param name="type">联系人属性分类的类型</param>
        /// <param name="kind">联系人属性分类元素类型</param>
        /// <returns></returns>
        IContactPropertyLabel Add(int id, string labelName, string dispName, PropertyLabelType type, PropertyLabelKind kind);

        /// <summary>
        /// 查找指定的记录
        /// </summary>
        /// <param name="id">记录的唯一标识</param>
        /// <returns></returns>
        IContactPropertyLabel Find(int id, PropertyLabelType type);

        /// <summary>
        /// Overload that takes the label id as a string.
        /// </summary>
        IContactPropertyLabel Find(string id, PropertyLabelType type);

        /// <summary>
        /// 返回指定索引处的记录
        /// </summary>
        IContactPropertyLabel this[int index] { get; }

        /// <summary>
        /// Returns every label of the given type as an array.
        /// </summary>
        IContactPropertyLabel[] GetLabels(PropertyLabelType type);
    }
}
