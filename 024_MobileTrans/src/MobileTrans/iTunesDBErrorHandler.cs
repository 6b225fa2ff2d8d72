namespace MobileTrans
{
	/// <summary>Raised by a content item when the destination's iTunes media database reports an error.</summary>
	public delegate void iTunesDBErrorHandler(object sender, iTunesDBErrorEventArgs e);
}
