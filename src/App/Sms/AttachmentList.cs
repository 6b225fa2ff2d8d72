/*
 * Holds the attachments of one SmsMessage and builds new ones from a title, file name and MIME
 * type. Add normalizes the MIME type, picks an extension and generates a new file name before
 * appending the item. Save gathers each item's SaveItem task into one MultiAsyncTask. Load
 * finishes at once, because the parts arrive with the message. The list reports read-only sync and
 * exposes the base list operations through explicit interface members.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace App.Sms
{
  internal class AttachmentList : ZALRELIN.Device.DataItemList<AttachmentItem, ZALRELIN.Device.IAttachment>,
                                                          ZALRELIN.Device.IAttachmentList
  {
    /// <summary>
    /// Owner handed to each new AttachmentItem and returned by Session.
    /// </summary>
    private SmsMessage message;
    private ZALRELIN.Device.SyncState syncState;

    public AttachmentList(SmsMessage message)
    {
      this.message = message;
    }

    public ZALRELIN.Device.IAttachment Add(string title, string fileName, string mimeType, ZALRELIN.Device.MediaType mediaType)
    {
      // The mediaType argument is always replaced by the lookup on the final MIME type. A missing
      // MIME type is looked up from the file name and falls back to application/octet-stream, as
      // does any type whose media type is Unknown. The BMP and publisher types are rewritten to
      // other type names.
      if (string.IsNullOrEmpty(mimeType))
      {
        mimeType = MimeTypes.MimeTypeByFileName(fileName);
        if (string.IsNullOrEmpty(mimeType))
        {
          mimeType = "application/octet-stream";
        }
      }
      mediaType = MimeTypes.MediaTypeByMimeType(mimeType);
      if (mediaType == MediaType.Unknown)
      {
        mimeType = "application/octet-stream";
      }
      else if (mimeType.IndexOf("image/bmp", StringComparison.OrdinalIgnoreCase) >= 0)
      {
        mimeType = mimeType.Replace("image/bmp", "image/x-ms-bmp");
      }
      else if (mimeType.ToLower().Contains("image/x-mspublisher"))
      {
        mimeType = mimeType.Replace("image/x-mspublisher", "image/x-png");
      }
      if (mimeType == "application/octet-stream")
      {
        // Generic binary content gets this fixed name, whose ".bin" extension then feeds the
        // generated name below.
        fileName = "application/octet-stream.bin";
      }

      string ext = string.Empty;
      // Plain text keeps the given file name and an empty extension.
      if (mimeType != "text/plain")
      {
        // The extension comes from the file name, then the title, then the MIME lookup. The file
        // name is then replaced by a dash-free GUID plus that extension, so "report.pdf" becomes a
        // 32-hex-digit name ending in ".pdf". If no extension is found at all, the given file name
        // is kept.
        ext = System.IO.Path.GetExtension(fileName);
        if (string.IsNullOrEmpty(ext))
        {
          try
          {
            ext = System.IO.Path.GetExtension(title);
          }
          catch
          {
          }
        }
        if (string.IsNullOrEmpty(ext))
        {
          ext = MimeTypes.ExtensionByMimeType(mimeType);
          if (!string.IsNullOrEmpty(ext))
          {
            fileName = Guid.NewGuid().ToString().Replace("-", string.Empty) + "." + ext;
          }
        }
        else
        {
          fileName = Guid.NewGuid().ToString().Replace("-", string.Empty) + ext;
        }
      }

      var attachment = new AttachmentItem(message);
      attachment.MimeType = mimeType;
      attachment.Title = title;
      attachment.MediaType = mediaType;
      attachment.FileName = fileName;
      attachment.Extension = ext;
      this.Add(attachment);
      return attachment;
    }

    public ZALRELIN.Device.IAttachment Find(object id)
    {
      // Linear search with object.Equals, so an int id matches the boxed RecordId. It returns null
      // when nothing matches and the first match when ids repeat, as with new items whose RecordId
      // is still 0.
      foreach (ZALRELIN.Device.IAttachment attachment in this)
      {
        if (object.Equals(attachment.Id, id))
        {
          return attachment;
        }
      }
      return null;
    }

    public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
    {
      return Save(callback, null, userState);
    }

    public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState)
    {
      var mtask = new ZALRELIN.Device.MultiAsyncTask(allCompleted, userState);
      // SaveItem returns each item's cached upload task, so this groups uploads already started by
      // Put rather than starting new ones. allCompleted is attached to the combined task.
      foreach (AttachmentItem attachment in this)
      {
        mtask.Add(attachment.SaveItem(itemCompleted, userState));
      }

      mtask.Start();
      return mtask;
    }

    /// <summary>
    /// The attachments come with their message, so there is nothing to load.
    /// </summary>
    public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler completed, object userState)
    {
      // Returns a dummy task constructed with true, passing the caller's handler and state.
      return new ZALRELIN.Device.DummyAsyncTask(true, completed, userState);
    }

    public SmsMessage Session
    {
      get { return message; }
    }

    public ZALRELIN.Device.MobileSyncMethods SupportSyncMethods
    {
      // Reported as read-only, even though Add and the removal members change the list locally.
      get { return ZALRELIN.Device.MobileSyncMethods.ReadOnly; }
    }

    public ZALRELIN.Device.SyncState SyncState
    {
      get { return syncState; }
      internal set { syncState = value; }
    }

    public ZALRELIN.Device.MobileSyncSupports SyncSupports
    {
      get { return ZALRELIN.Device.MobileSyncSupports.SyncObject | ZALRELIN.Device.MobileSyncSupports.Change; }
    }

    #region IAttachmentList Members

    void ZALRELIN.Device.IAttachmentList.Clear()
    {
      base.Clear();
    }

    bool ZALRELIN.Device.IAttachmentList.Remove(ZALRELIN.Device.IAttachment item)
    {
      return base.Remove(item);
    }

    void ZALRELIN.Device.IAttachmentList.RemoveAt(int index)
    {
      base.RemoveAt(index);
    }

    ZALRELIN.Device.IAttachment ZALRELIN.Device.IAttachmentList.this[int index]
    {
      get { return base[index]; }
    }
    #endregion


    int ZALRELIN.Device.IMobileReadSync.SyncVersion
    {
      get { return base.SyncVersion; }
    }
  }
}
