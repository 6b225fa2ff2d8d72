
/*
 * Names the reason a save is prepared. Values start at 1, so 0 names no purpose.
 */
namespace ZALRELIN.Device
{
	public enum PurposeOfPrepareSave
	{
		Add = 1,
		Change = 2,
        Clear = 3,
        RestoreSave = 4,
	}
}
