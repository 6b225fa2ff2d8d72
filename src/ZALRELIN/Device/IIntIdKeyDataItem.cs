/*
 * Declares a data item keyed by a read-only int Id.
 */
namespace ZALRELIN.Device
{
    public interface IIntIdKeyDataItem
    {
        int Id { get; }
    }
}
