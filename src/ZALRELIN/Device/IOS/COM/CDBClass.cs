namespace ZALRELIN.Device.IOS.COM
{
	/// <summary>
	/// Enumerates media categories.
	/// </summary>
	public enum CDBMediaCategoryType: int
	{
		/// <summary>
		/// music
		/// </summary>
		Music=0x00000001,

		/// <summary>
		/// movie
		/// </summary>
		Movie=0x00000002,

		/// <summary>
		/// podcast Audio
		/// </summary>
		AudioPodcast=0x00000004,

		/// <summary>
		/// podcast Video
		/// </summary>
		VideoPodcast=0x00000006,

		/// <summary>
		/// audio book
		/// </summary>
		Audiobook=0x00000008,

		/// <summary>
		/// audio, iTunes university
		/// </summary>
		AudioiTunesU=0x00200001,

		/// <summary>
		/// Video, iTunes university
		/// </summary>
		VideoiTunesU=0x00200002,

		/// <summary>
		/// Video music
		/// </summary>
		MusicVideo=0x00000020,

		/// <summary>
		/// tV shows
		/// </summary>
		TVShow=0x00000040,

		/// <summary>
		/// vIDEO,home
		/// </summary>
		HomeVideos=0x00000400,
	}

	/// <summary>
	/// Enumerates media record list subscript.
	/// </summary>
	public enum CDBMediaHeadSign
	{
		/// <summary>
		/// id
		/// </summary>
		Id,

		/// <summary>
		/// track number
		/// </summary>
		TrackNumber,

		/// <summary>
		/// year
		/// </summary>
		Year,

		/// <summary>
		/// Played the number
		/// </summary>
		PlayCount,
	} 

	/// <summary>
	/// Enumerate media label type.
	/// </summary>
	public enum CDBMediaTagType:int
	{
		/// <summary>
		/// title
		/// </summary>
		Title=1,

		/// <summary>
		/// Path
		/// </summary>
		Path=2,

		/// <summary>
		/// album
		/// </summary>
		Album=3,

		/// <summary>
		/// Artist
		/// </summary>
		Artist=4,

		/// <summary>
		/// Genre
		/// </summary>
		Genre=5,

		/// <summary>
		/// Media Kind
		/// </summary>
		MediaKind=6,

		/// <summary>
		/// Singer/interpreter
		/// </summary>
		Cantor=8,

		/// <summary>
		/// composer
		/// </summary>
		Composer=12,

		/// <summary>
		/// describe
		/// </summary>
		Description=18,

		/// <summary>
		/// Album artist
		/// </summary>

		AlbumArtist=22,
	}

}
