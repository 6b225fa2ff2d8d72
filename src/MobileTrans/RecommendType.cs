namespace MobileTrans
{
	/// <summary>Which of the program's recommendation windows suits a finished copy.</summary>
	public enum RecommendType
	{
		None,
		iOS,
		Android
	}
}
