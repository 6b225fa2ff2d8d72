namespace ZALRELIN.Device
{
    //媒体文件分类接口
    public interface IMediaCategory : IIntIdKeyDataItem
    {
        //分类名称
        string Title { get; }

        //分类类型（影片，图书，图片...）
        MediaCategoryType CategoryType { get; }
    }
}
