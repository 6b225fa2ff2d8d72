/*
 * Wraps a MessageAttachment record as a file belonging to an SMS item. One set of constructors
 * takes an existing record. The other builds a new record from a file name, fixing the media type
 * and giving it a unique relative path. The IFileMedia and IBaseMedia members forward to the base
 * media item. Storage is reached each time through the owner item's thread and its data store.
 */
using System;
using System.Drawing;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace MobileSync
{
	internal class FileAttachment : FileMediaItem<MessageAttachment>, IAttachment, IFileMedia, IBaseMedia, ZALRELIN.Device.IDataItem, IMobileItemSync, IObjectIdKeyDataItem
	{
		private SmsItem owner;

		/// <summary>
		/// Folder prefix for the paths of new attachments, looked up in the string table for every
		/// instance.
		/// </summary>
		private string attachmentFolder = StringTable.GetString(1358);

		public FileAttachment(SmsItem owner)
			: base()
		{
			this.owner = owner;
		}

		public FileAttachment(SmsItem owner, MessageAttachment record)
			: this(owner)
		{
			base.Record = record;
			if (!string.IsNullOrEmpty(base.Record.Path))
			{
				// All leading slashes are removed, so "//a/b.jpg" becomes "a/b.jpg" and the stored
				// path is relative like the ones built below.
				base.Record.Path = base.Record.Path.TrimStart('/');
			}
		}

		public FileAttachment(SmsItem owner, string title, string fileName, string mimeType, MediaType mediaType)
			: base(PathUtils.ReplaceFileNameInvalidChars(fileName))
		{
			this.owner = owner;
			base.Record.Title = title;
			// A media type the caller gives is kept. For Unknown, a non-empty MIME type decides
			// it, and otherwise the file name as passed decides it, before invalid characters are
			// replaced. The MIME type is stored as given, even when it is null.
			if (mediaType == MediaType.Unknown)
			{
				if (!string.IsNullOrEmpty(mimeType))
				{
					mediaType = MimeTypes.MediaTypeByMimeType(mimeType);
				}
				else
				{
					mediaType = MimeTypes.MediaTypeByFileName(fileName);
				}
			}
			base.Record.MimeType = mimeType;
			base.Record.MediaType = mediaType;
			if (!string.IsNullOrEmpty(fileName))
			{
				// The path joins the folder, a fresh GUID segment and the record's file name, with
				// the system separator turned into '/'. The GUID keeps two attachments that share
				// a file name apart. An empty file name leaves the path unset.
				base.Record.Path = PathUtils.Combine(this.attachmentFolder, Guid.NewGuid().ToString().Replace(StringTable.GetString(1381), string.Empty), base.Record.FileName).Replace(System.IO.Path.DirectorySeparatorChar, '/');
			}
		}

		public override ArchiveFileManager Storage
		{
			get
			{
				// Reached through the owner on every call, so the owning item must already sit in
				// a thread whose owner has a data store.
				return this.owner.Thread.Owner.DataStore.FileManagerInternal;
			}
		}

		/// <summary>
		/// This boxed long is the value AttachmentList.Find compares against.
		/// </summary>
		object IObjectIdKeyDataItem.Id
		{
			get
			{
				return base.Record.Id;
			}
		}

		public long Id
		{
			get
			{
				return base.Record.Id;
			}
			set
			{
				base.Record.Id = value;
			}
		}

		string IFileMedia.FileName
		{
			get
			{
				return this.FileName;
			}
		}

		string IFileMedia.Path
		{
			get
			{
				return this.Path;
			}
		}

		string IFileMedia.Extension
		{
			get
			{
				return this.Extension;
			}
		}

		string IFileMedia.MimeType
		{
			get
			{
				return this.MimeType;
			}
		}

		StoreMedium IFileMedia.StoreMedium
		{
			get
			{
				return this.StoreMedium2;
			}
		}

		MediaAttributes IFileMedia.Attributes
		{
			get
			{
				return this.Attributes;
			}
		}

		Stream IFileMedia.Open(FileStreamAccess access, FileOptions options)
		{
			return this.OpenStream(access, options);
		}

		IAsyncTask IFileMedia.Get(IStreamStorage storage, SyncCompletedHandler completed, object userState)
		{
			return this.GetFileAsync(storage, completed, userState);
		}

		IAsyncTask IFileMedia.Put(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			return this.PutFileAsync(source, completed, userState);
		}

		IAsyncTask IFileMedia.GetThumbnail(IStreamStorage storage, Size resolution, SyncCompletedHandler completed, object userState)
		{
			return this.SaveThumbnailAsync(storage, resolution, completed, userState);
		}

		IAsyncTask IFileMedia.SetThumbnail(IStreamSource source, SyncCompletedHandler completed, object userState)
		{
			return this.ImportThumbnailAsync(source, completed, userState);
		}

		/// <summary>
		/// The stored thumbnail scaled to the resolution; null when the attachment has none.
		/// </summary>
		public Image GetThumbnailImage(Size resolution)
		{
			byte[] thumbnail = base.Record.Thumbnail;
			if (thumbnail == null || thumbnail.Length == 0)
			{
				return null;
			}
			// Image.FromStream throws ArgumentException when the bytes are not an image, and
			// nothing here catches it.
			using (MemoryStream stream = new MemoryStream(thumbnail))
			{
				using (Image image = Image.FromStream(stream))
				{
					return ImageUtils.StretchImage(image, resolution, StretchSizeMode.Zoom, false);
				}
			}
		}

		string IBaseMedia.Title
		{
			get
			{
				return this.Title;
			}
			set
			{
				this.Title = value;
			}
		}

		MediaType IBaseMedia.MediaType
		{
			get
			{
				return this.MediaType;
			}
		}

		long IBaseMedia.Size
		{
			get
			{
				return this.Size;
			}
		}

		DateTime IBaseMedia.AddedTime
		{
			get
			{
				return this.AddedTime;
			}
		}

		DateTime IBaseMedia.ModifiedTime
		{
			get
			{
				return this.ModifiedTime;
			}
		}

		/// <summary>
		/// Saving one attachment starts the base item's sync with the caller's completion handler.
		/// </summary>
		IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object userState)
		{
			return this.BeginSync(completed, userState);
		}
	}
}
