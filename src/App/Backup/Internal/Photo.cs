/*
 * Wraps one device photo or video as a record-backed data item for the backup layer. Items come
 * either from plain values through the first constructor, or from an IPhotoInfo snapshot that
 * LoadPhoto copies into the record while the owning folder is kept alongside. Almost every
 * property reads the shared PhotoRecord directly. Get and Storage reach the device's storage
 * through the folder, and Open reads the local Path. Location, resolution and thumbnail are not
 * supported.
 */
namespace App.Backup.Internal
{
	partial class Photo : ZALRELIN.Device.DataItem<Photo.PhotoRecord>, ZALRELIN.Device.IPhoto, ZALRELIN.Device.IVisualMedia, ZALRELIN.Device.IMedia, ZALRELIN.Device.IFileMedia, ZALRELIN.Device.IBaseMedia, ZALRELIN.Device.IDataItem, ZALRELIN.Device.IMobileItemSync, ZALRELIN.Device.IObjectIdKeyDataItem
	{
		/// <summary>
		/// Owning folder. It stays null after the first constructor, and when Video passes null;
		/// Storage then returns null.
		/// </summary>
		private PhotoFolder folder;

		/// <summary>
		/// Flag bits reported by Attributes. ClearDirtyFlag removes only NewAdded and leaves the
		/// other bits as they are.
		/// </summary>
		private ZALRELIN.Device.MediaAttributes attributes;

		/// <summary>
		/// Plain data behind the properties. Fields with initializers keep those defaults until
		/// LoadPhoto or a setter overwrites them.
		/// </summary>
		public class PhotoRecord : ZALRELIN.Device.DataRecord
		{
			public int Id;

			public string Title;

			public string FileName;

			public string Extension;

			public string Path;

			public long Size;

			public System.DateTime CreateTime;

			public ZALRELIN.Device.BlackBerry.PhotoType PhotoKind;

			public System.DateTime ModifiedTime = System.DateTime.MinValue;

			public ZALRELIN.Device.PhotoOrientation Orientation = ZALRELIN.Device.PhotoOrientation.Up;

			public ZALRELIN.Device.StoreMedium Medium = ZALRELIN.Device.StoreMedium.Unknown;

			public ZALRELIN.Device.MediaType MediaType = ZALRELIN.Device.MediaType.Photo;

			public string MimeType = string.Empty;
		}

		/// <summary>
		/// The record is built from the path alone: "a/IMG_1.jpg" gives FileName "IMG_1.jpg" and
		/// Extension "jpg". MimeType, Medium, Size and PhotoKind keep their defaults here, and
		/// folder stays null.
		/// </summary>
		public Photo(int id, string title, string path, System.DateTime createTime, ZALRELIN.Device.MediaType mediaType)
		{
			Photo photo = this;
			Photo.PhotoRecord record = new Photo.PhotoRecord();
			record.Id = id;
			record.Title = title;
			record.FileName = System.IO.Path.GetFileName(path);
			record.Extension = System.IO.Path.GetExtension(path).TrimStart('.');
			record.Path = path;
			record.CreateTime = createTime;
			record.MediaType = mediaType;
			photo.Record = record;
		}

		public Photo(ZALRELIN.Device.BlackBerry.IPhotoInfo info, PhotoFolder folder)
		{
			// The snapshot is loaded first and the folder is attached afterwards, so LoadPhoto
			// reads nothing from the folder.
			LoadPhoto(info);
			this.folder = folder;
		}

		/// <summary>
		/// Copies every field from the snapshot and can be called again to refresh an existing
		/// item. Medium is always set to SDCard.
		/// </summary>
		internal void LoadPhoto(ZALRELIN.Device.BlackBerry.IPhotoInfo info)
		{
			base.Record.Id = info.Id;
			base.Record.CreateTime = info.CreateTime;
			// GetExtension returns null for a null path, so the ?? guard keeps TrimStart from
			// throwing and leaves Extension empty.
			base.Record.Extension = (System.IO.Path.GetExtension(info.Path) ?? string.Empty).TrimStart('.');
			base.Record.Title = info.Title;
			base.Record.FileName = System.IO.Path.GetFileName(info.Path);
			base.Record.Medium = ZALRELIN.Device.StoreMedium.SDCard;
			// Any other type leaves MediaType as it was, Photo by default.
			switch (info.Type)
			{
			case ZALRELIN.Device.BlackBerry.PhotoType.Video:
				base.Record.MediaType = ZALRELIN.Device.MediaType.Video;
				break;
			case ZALRELIN.Device.BlackBerry.PhotoType.Photo:
				base.Record.MediaType = ZALRELIN.Device.MediaType.Photo;
				break;
			}
			// A null or empty path keeps the earlier Path and does not clear it, while FileName
			// and Extension are still taken from info.Path.
			if (!string.IsNullOrEmpty(info.Path))
			{
				base.Record.Path = info.Path;
			}
			base.Record.PhotoKind = info.Type;
			base.Record.Size = info.Size;
			// Computed last, from the already trimmed extension: "/sd/IMG_1.JPG" gives "JPG",
			// which is then passed to MimeTypeByExtension.
			base.Record.MimeType = ZALRELIN.Common.MimeTypes.MimeTypeByExtension(base.Record.Extension);
		}

		internal void LoadId(int id)
		{
			base.Record.Id = id;
		}

		public ZALRELIN.Device.IAsyncTask Get(ZALRELIN.Device.IStreamStorage storage, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			return folder.Storage.Source.FileManager.GetFile(Path, storage, completed, userState);
		}

		/// <summary>
		/// Always opens Path for reading; access and options are not consulted.
		/// </summary>
		public System.IO.Stream Open(ZALRELIN.Device.FileStreamAccess access, System.IO.FileOptions options)
		{
			return System.IO.File.OpenRead(Path);
		}

		internal void ClearDirtyFlag()
		{
			this.attributes &= ~ZALRELIN.Device.MediaAttributes.NewAdded;
		}

		public PhotoFolder Folder
		{
			get
			{
				return folder;
			}
			internal set
			{
				folder = value;
			}
		}

		/// <summary>
		/// Follows the folder to its manager, and returns null when no folder is attached.
		/// </summary>
		public PhotoManager Storage
		{
			get
			{
				if (folder != null)
				{
					return folder.Storage;
				}
                return null;
			}
		}

		/// <summary>
		/// Boxes the int ItemId, which is the type that PhotoList.Find casts its id argument back
		/// to.
		/// </summary>
		object ZALRELIN.Device.IObjectIdKeyDataItem.Id
		{
			get
			{
				return ItemId;
			}
		}

		public int ItemId
		{
			get
			{
				return base.Record.Id;
			}
		}

		public string Title
		{
			get
			{
				return base.Record.Title;
			}
			set
			{
				base.Record.Title = value;
			}
		}

		public string FileName
		{
			get
			{
				return base.Record.FileName;
			}
		}

		public string Extension
		{
			get
			{
				return base.Record.Extension;
			}
		}

		public string Path
		{
			get
			{
				return base.Record.Path;
			}
			set
			{
				base.Record.Path = value;
			}
		}

		public long Size
		{
			get
			{
				return base.Record.Size;
			}
		}

		public System.DateTime AddedTime
		{
			get
			{
				return base.Record.CreateTime;
			}
		}

		public System.DateTime ModifiedTime
		{
			get
			{
				return base.Record.ModifiedTime;
			}
		}

		public ZALRELIN.Device.PhotoOrientation Orientation
		{
			get
			{
				return base.Record.Orientation;
			}
		}

		public ZALRELIN.Device.BlackBerry.PhotoType Type
		{
			get
			{
				return base.Record.PhotoKind;
			}
		}

		public int FolderId
		{
			get
			{
				return Folder.ItemId;
			}
		}

		public ZALRELIN.Device.StoreMedium StoreMedium
		{
			get
			{
				return base.Record.Medium;
			}
		}

		public ZALRELIN.Device.MediaType MediaType
		{
			get
			{
				return base.Record.MediaType;
			}
		}

		public string MimeType
		{
			get
			{
				return base.Record.MimeType;
			}
		}

		public ZALRELIN.Device.MediaAttributes Attributes
		{
			get
			{
				return attributes;
			}
		}

		/// <summary>
		/// Video maps to Movie, and every other media type maps to Photo.
		/// </summary>
		public ZALRELIN.Device.MediaCategoryType Category
		{
			get
			{
				if (MediaType == ZALRELIN.Device.MediaType.Video)
				{
					return ZALRELIN.Device.MediaCategoryType.Movie;
				}
				return ZALRELIN.Device.MediaCategoryType.Photo;
			}
		}

		public ZALRELIN.Device.IAsyncTask SetThumbnail(ZALRELIN.Device.IStreamSource source, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Location and resolution are not read from the device; these properties return fixed
		/// zeros.
		/// </summary>
		public double Longitude
		{
			get
			{
				return 0.0;
			}
		}

		public double Latitude
		{
			get
			{
				return 0.0;
			}
		}

		public System.Drawing.Size Resolution
		{
			get
			{
				return new System.Drawing.Size(0, 0);
			}
		}
	}
}
