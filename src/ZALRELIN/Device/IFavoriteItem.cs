/*
 * Declares a favorite entry that links a media item to a folder through object ids, with an
 * editable display order.
 */
namespace ZALRELIN.Device
{
    public interface IFavoriteItem : IObjectIdKeyDataItem, IDataItem, IMobileItemSync
    {
        object FolderId { get; }

        object MediaId { get; }

        int Order { get; set; }

        IMedia Media { get; set; }

        IMediaFolder Folder { get; set; }
    }
}
