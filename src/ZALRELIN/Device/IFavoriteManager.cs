/*
 * Declares the entry point to the collection of favorite folders.
 */
namespace ZALRELIN.Device
{
    public interface IFavoriteManager
    {
        IFavoriteFolders FavoriteFolders { get; }
    }
}
