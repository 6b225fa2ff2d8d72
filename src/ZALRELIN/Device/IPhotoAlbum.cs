
/*
 * Marks photo albums as media folders; no members are added.
 */
namespace ZALRELIN.Device
{
    public interface IPhotoAlbum : IMediaFolder
    {
    }    
}
