/*
 * Declares a data item keyed by a read-only Id of type object.
 */
namespace ZALRELIN.Device
{
    public interface IObjectIdKeyDataItem
    {
        object Id { get; }
    }
}
