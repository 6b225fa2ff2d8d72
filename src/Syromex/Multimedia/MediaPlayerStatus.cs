namespace Syromex.Multimedia
{
	/// <summary>
	/// Play status
	/// </summary>
	public enum MediaPlayerStatus
	{
		/// <summary>
		/// State after Close or before any source is set.
		/// </summary>
		None,		
		/// <summary>
		/// Source attached and ready to play.
		/// </summary>
		Loaded,		
		Playing,	
		Pause,	
		Stop	
	}
}
