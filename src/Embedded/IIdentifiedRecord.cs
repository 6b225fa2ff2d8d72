/*
 * Marks a data item that is keyed by a read-write integer Id.
 */
using ZALRELIN.Device;

namespace Embedded
{
    internal interface IIdentifiedRecord : IDataItem, IIntIdKeyDataItem
    {
        int Id { get; set; }
    }
}
