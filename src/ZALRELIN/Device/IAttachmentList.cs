/*
 * Declares a syncable, non-generic attachment collection that builds entries from title, file
 * name, MIME type and media type.
 */
using System.Collections;


namespace ZALRELIN.Device
{
    public interface IAttachmentList : ICollection, IMobileListSync
    {
        IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType);
        /// <summary>
        /// Find takes an object id, matching the object-typed Id that attachments expose.
        /// </summary>
        IAttachment Find(object id);
        void Clear();
        bool Remove(IAttachment value);
        void RemoveAt(int index);
        IAttachment this[int index] { get; }
    }
}
