using MonoMac.Foundation;
using MobileTrans.UI;
using Product.Helper;

namespace MobileTrans
{
	/// <summary>
	/// The object that Transface's CollectDelegate is set to: each usage count the native window reports
	/// goes to the product helper's counter of that kind.
	/// </summary>
	[Register ("TransfaceDataCollectHandler")]
	public class TransfaceDataCollectHandler : TransfaceDataCollectDelegate
	{
		public override void DataCollect (DataCollectType type, string target, string key)
		{
			var helper = WSHPHelper.Share ();
			if (type == DataCollectType.kDataCollectType_AutoCreated)
				helper.AutoCreatedIncreaseDataCollect (target, key);
			else if (type == DataCollectType.kDataCollectType_CustomString)
				helper.CustomStringDataCollect (target, key);
			else
				helper.CommIncreaseDataCollect (target, key);
		}
	}
}
