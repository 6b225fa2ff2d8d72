/*
 * Contract for an item located by item id, folder id and byte-array UID.
 */
namespace ZALRELIN.Device.Symbian
{
	public interface IPIMItem
	{
		int ItemId { get; set; }

		int FolderId { get; set; }

		byte[] ItemUID { get; set; }
	}
}
