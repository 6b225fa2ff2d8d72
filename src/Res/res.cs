namespace Res
{
	/// <summary>
	/// The names of the language resources that the contact downloader reads through Locale.
	/// </summary>
	internal static class res
	{
		internal const string webservice = "webservice";
		internal const string wpget = "wpget";
		internal const string spcontacts = "spcontacts";
		internal const string sun = "sun";
		internal const string ming = "ming";
		internal const string heart = "heart";
		internal const string number = "number";
		internal const string shome = "shome";
		internal const string swork = "swork";
		internal const string snofc = "snofc";
		internal const string email = "email";
		internal const string sothers = "sothers";
		internal const string addr = "addr";
		internal const string country = "country";
		internal const string province = "province";
		internal const string city = "city";
		internal const string street = "street";
		internal const string pcode = "pcode";
	}
}
