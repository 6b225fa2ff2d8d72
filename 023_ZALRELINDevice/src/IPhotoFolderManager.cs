using ZALRELIN.Utility;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Adds no members; it joins folder and sync behavior under one name.
    /// </summary>
    public interface IMediaFolder :    IBaseFolder,                                     
                                        IMobileItemSync
    {                
    }

    public interface IPhotoAlbum : IMediaFolder
    {
    }    
}
