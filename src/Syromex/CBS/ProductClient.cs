using Product.Helper;

namespace Syromex.CBS
{
	/// <summary>
	/// The program's usage counts: each call adds one to the counter of that target and key in the product
	/// helper (Product.Helper's WSHPHelper), which keeps them for upload.
	/// </summary>
	public static class ProductClient
	{
		/// <summary>A count of one of the program's own usage events.</summary>
		public static void CommIncreaseDataCollect (string target, string key)
		{
			WSHPHelper.Share ().CommIncreaseDataCollect (target, key);
		}

		/// <summary>A count whose key is made at run time (a phone's maker and model, an OS pair).</summary>
		public static void AutoCreatedIncreaseDataCollect (string target, string key)
		{
			WSHPHelper.Share ().AutoCreatedIncreaseDataCollect (target, key);
		}
	}
}
