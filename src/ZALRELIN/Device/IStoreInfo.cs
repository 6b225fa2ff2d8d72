
/*
 * Declares a comparable storage item with a change flag, and statistics for music, apps, photos
 * and videos.
 */
namespace ZALRELIN.Device
{
    public interface IStorageItem : IPropertyCustomModify
	{
		bool IsChanged { get; }
		bool Equals(IStorageItem other);
	}

    public interface IStoreInfo
    {
        IStatItem Music { get; }
        IStatItem App { get; }
        IStatItem Photo { get; }
        IStatItem Video { get; }
    }
}
