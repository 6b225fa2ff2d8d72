
/*
 * Declares a read-only string id key and a read-write int id key.
 */
namespace ZALRELIN.Device
{
    public interface IStringIdKeyDataItem
    {
        string Id { get; }
    }

    public interface IRWIntIdKeyDataItem 
    {
        int Id { get; set; }
    }
}
