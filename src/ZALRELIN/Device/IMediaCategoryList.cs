using System.Collections;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 媒体文件分类列表接口
    /// </summary>
    public interface IMediaCategoryList : ICollection
    {
        //判断指定的分类是否在列表中
        bool Contains(IMediaCategory value);
        //返回指定索引处的媒体文件
        IMediaCategory this[int index] { get; }
    }
}
