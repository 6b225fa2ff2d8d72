
/*
 * Declares a favorites folder that also acts as a photo album, keyed by object id, with a
 * subclass, a settable cover media id and its items.
 */
namespace ZALRELIN.Device
{
    public interface IFavoriteFolder : IBaseFolder, IPhotoAlbum, IObjectIdKeyDataItem, IDataItem, IMobileItemSync
    {
        /// <summary>
        /// (请忽略此属性)
        /// </summary>
        object DefaultFolderId { get; }

        FavoriteSubClass SubClass { get; }
        
        object CoverMediaId { get; set; }
        
        IFavoriteItems Items { get; }
    }
}
