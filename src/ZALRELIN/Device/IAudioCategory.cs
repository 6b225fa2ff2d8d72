/*
 * Declares an audio category keyed by a long id, with a read-only title.
 */
namespace ZALRELIN.Device
{
    public interface IAudioCategory : ILongIdKeyDataItem
    {
        string Title { get; }
    }
}
