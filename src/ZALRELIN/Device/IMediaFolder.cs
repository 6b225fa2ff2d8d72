/*
 * Declares a media folder keyed by object id, which adds a path to the base folder members.
 */
namespace ZALRELIN.Device
{
    public interface IMediaFolder : IBaseFolder, IObjectIdKeyDataItem, IDataItem, IMobileItemSync
    {
        string Path { get; }
    }
}
