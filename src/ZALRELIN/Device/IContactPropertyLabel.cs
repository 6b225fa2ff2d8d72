namespace ZALRELIN.Device
{
    /// <summary>
    /// 控制联系人属性项的标签接口
    /// </summary>
    public interface IContactPropertyLabel
    {
        /// <summary>
        /// 此标签的ID
        /// </summary>
        int Id { get; }

        /// <summary>
        /// 标签名字
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 标签显示名称
        /// </summary>
        string LabelName { get; }

        /// <summary>
        /// 联系人属性分类的类型
        /// </summary>
        PropertyLabelType LabelType { get; }

        /// <summary>
        /// 联系人属性分类元素类型
        /// </summary>
        PropertyLabelKind Kind { get; }
    }
}
