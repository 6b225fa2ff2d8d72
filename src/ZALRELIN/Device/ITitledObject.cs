/*
 * Declares read-only and settable titles; neither interface extends the other.
 */
namespace ZALRELIN.Device
{
    public interface ITitledObject
    {
        string Title { get; }       
    }

    public interface IRenamableTitledObject
    {
        string Title { get; set; }
    }
}
