
/*
 * Declares a file media item that also reports its media category type.
 */
namespace ZALRELIN.Device
{
    public partial interface IMedia : IFileMedia, IBaseMedia, IDataItem, IMobileItemSync
    {
        MediaCategoryType Category { get; }
    }
}
