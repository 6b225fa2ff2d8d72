using StreamHelper;
using ZALRELIN.Device.Utility;

namespace ZALRELIN.Device
{
    /// <summary>
    /// File media with a category.
    /// </summary>
    public interface IMedia : IFileMedia, IBaseMedia, IDataItem, IMobileItemSync
    {
        /// <summary>
        /// Category of this media.
        /// </summary>
        MediaCategoryType Category { get; }
    }
}
