namespace ZALRELIN.Device.BlackBerry
{
	/// <summary>
	/// Immutable snapshot of one device item that Photo.LoadPhoto copies from. Path can be null or
	/// empty, and LoadPhoto then keeps its earlier path.
	/// </summary>
	public class PhotoInfo : IPhotoInfo
	{
		private readonly int id;

		private readonly string title;

		private readonly string path;

		private readonly System.DateTime createTime;

		private readonly PhotoType type;

		private readonly long size;

		public PhotoInfo(int id, string title, string path, System.DateTime createTime, PhotoType type, long size)
		{
			this.id = id;
			this.title = title;
			this.path = path;
			this.createTime = createTime;
			this.type = type;
			this.size = size;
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
		}

		public string Path
		{
			get
			{
				return path;
			}
		}

		public System.DateTime CreateTime
		{
			get
			{
				return createTime;
			}
		}

		public PhotoType Type
		{
			get
			{
				return type;
			}
		}

		public long Size
		{
			get
			{
				return size;
			}
		}
	}
}
