namespace ZALRELIN.Device
{
    /// <summary>
    /// 组索引元素
    /// </summary>
    public interface IContactGroupProperty : IContactProperty
    {
        /// <summary>
        /// 组索引属性
        /// </summary>
        int GroupId { get; set; }

        /// <summary>
        /// 组名称
        /// </summary>
        string Name { get;}
    }
}
