/*
 * Attachment record that fills its base-class fields either from a title, file name, MIME type and
 * media type, or from a single file path. Extension, MIME type and media type are derived when
 * they are not supplied, and every From call assigns a new upper-case GUID.
 */
using System;
using System.IO;
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace Syromex.IOSDatabase.SMS
{
    public class IOSAttachmentRecord : BaseAttachmentRecord
    {
        public string guid;
        public string localPath;
        public bool needFlipPreview;
        /// <summary>
        /// local attachment directory's preview image path
        /// </summary>
        public string locpreviewPath;
        /// <summary>
        /// iPhone attachment's preview image path
        /// </summary>
        public string previewPath;

        public void From(string title, string fileName, string mimeType, MediaType mediaType)
        {
            // The name is sanitised and then cut to 100 characters before the extension is taken.
            // A 150-character name therefore keeps only its first 100 characters and can lose its
            // extension.
            if (!string.IsNullOrEmpty(fileName))
            {
                fileName = PathUtils.ReplaceFileNameInvalidChars(fileName);
                if (fileName.Length > 100)
                    fileName = fileName.Substring(0, 100);
            }
            string extension = Path.GetExtension(fileName).TrimStart(new char[] { '.' });
            // Only missing values are derived. An explicit MIME type is kept, and an Unknown media
            // type is looked up from the MIME type, which may itself have just been derived.
            if (string.IsNullOrEmpty(mimeType))
            {
                mimeType = MimeTypes.MimeTypeByExtension(extension);
            }
            if (mediaType == MediaType.Unknown)
            {
                mediaType = MimeTypes.MediaTypeByMimeType(mimeType);
            }
            // A new GUID is made on each call, so calling From twice gives the record a new
            // identity.
            this.guid = Guid.NewGuid().ToString().ToUpper();
            this.text = title;
            this.fileName = fileName;
            this.mediaType = mediaType;
            this.mimeType = mimeType;
            this.extension = extension;
        }

        public void From(string filePath)
        {
            // Invalid path characters are replaced with spaces for the name and extension, while
            // path keeps the unmodified filePath.
            string filePathReplaced = PathUtils.ReplacePathInvalidChars(filePath, ' ');
            this.guid = Guid.NewGuid().ToString().ToUpper();
            this.text = Path.GetFileName(filePathReplaced);
            this.fileName = Path.GetFileName(filePathReplaced);
            this.path = filePath;
            string extension = Path.GetExtension(filePathReplaced).TrimStart(new char[] { '.' });
            this.extension = extension;
            this.mimeType = MimeTypes.MimeTypeByExtension(extension);
            this.mediaType = MimeTypes.MediaTypeByMimeType(mimeType);
            // Both timestamps are set to the current local time and the size to 0, rather than
            // read from the file.
            this.modifiedTime = this.createTime = DateTime.Now;
            this.fileSize = 0;
        }
    }
}
