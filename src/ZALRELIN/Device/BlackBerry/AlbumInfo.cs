namespace ZALRELIN.Device.BlackBerry
{
	/// <summary>
	/// Device album data. Only Title can change after construction. LoadAlbum reads Id and Title,
	/// and does not read Kind or PhotoCount.
	/// </summary>
	public class AlbumInfo : IAlbumInfo
	{
		private readonly int id;

		private readonly AlbumKind kind;

		private string title;

		private readonly int photoCount;

		public AlbumInfo(int id, AlbumKind kind, string title, int photoCount)
		{
			this.id = id;
			this.title = title;
			this.photoCount = photoCount;
			this.kind = kind;
		}

		public int Id
		{
			get
			{
				return id;
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
			}
		}

		public int PhotoCount
		{
			get
			{
				return photoCount;
			}
		}

		public AlbumKind Kind
		{
			get
			{
				return kind;
			}
		}
	}
}
