/*
 * Read-only album shape, except Title, which is settable; Kind marks an album Real or Virtual.
 */
namespace ZALRELIN.Device.BlackBerry
{
    public interface IAlbumInfo
    {
        int Id { get; }
        string Title { get; set; }

        int PhotoCount { get; }
        AlbumKind Kind { get; }
    }

    public enum AlbumKind
    {
        Real = 0,
        Virtual = 1
    }
}
