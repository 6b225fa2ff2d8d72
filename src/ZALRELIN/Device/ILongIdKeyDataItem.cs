/*
 * Declares a data item keyed by a read-only long Id.
 */
namespace ZALRELIN.Device
{
    public interface ILongIdKeyDataItem
    {
        long Id { get; }
    }
}
