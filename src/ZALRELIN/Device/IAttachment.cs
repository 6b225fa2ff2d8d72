/*
 * Describes an attachment as a file-backed media item that can also draw a thumbnail at a
 * requested size.
 */
using System.Drawing;

namespace ZALRELIN.Device
{
    public interface IAttachment : IFileMedia, IDataItem, IObjectIdKeyDataItem, IBaseMedia, IMobileItemSync
    {
        Image GetThumbnailImage(Size resolution);
    }
}
