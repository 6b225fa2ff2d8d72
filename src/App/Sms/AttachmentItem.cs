/*
 * Wraps one part of an SMS message as an attachment whose values live in a nested
 * AttachmentRecord. A part received from the device is copied into the record by LoadFromPart, and
 * ToPart turns the record back into a part packet, filling its naming fields by media type.
 * Reading goes through MobileFileStream by RecordId, Get downloads by Path through the device file
 * manager, and Put uploads by RecordId. Put also caches the running task so that Save and SaveItem
 * can hand it back until the upload completes. Added and modified times are taken from the owning
 * message.
 */
using System;
using System.IO;
using ZALRELIN.Common;
using ZALRELIN.Device;
using DevicePackets = ZALRELIN.Device.Android.Protocols.Packets.SmsResponse;

namespace App.Sms
{
  internal class AttachmentItem : ZALRELIN.Device.DataItem<AttachmentItem.AttachmentRecord>,
                                                          ZALRELIN.Device.IAttachment
  {
    /// <summary>
    /// Owning message; it supplies the device through Thread.Context and the times reported by
    /// AddedTime and ModifiedTime.
    /// </summary>
    private SmsMessage message;
    /// <summary>
    /// Upload started by Put and cleared by OnUploadCompleted, so Save and SaveItem return null
    /// whenever no upload is running.
    /// </summary>
    private ZALRELIN.Device.IAsyncTask uploadTask;

    public AttachmentItem(SmsMessage message)
    {
      this.message = message;
    }

    public AttachmentItem(SmsMessage message,
                                           DevicePackets.part part)
    {
      this.message = message;
      // Fills the record from the device part, so RecordId, Path and FileName reflect what the
      // device sent.
      Record.LoadFromPart(part);
    }

    public System.Drawing.Image GetThumbnailImage(System.Drawing.Size size)
    {
      return null;
    }
    /// <summary>
    /// Open a file data from different mediums.
    /// </summary>
    /// <param name="mode">File open mode.</param>
    /// <param name="options">File io options.</param>
    /// <returns>An open file stream object</returns>
    public Stream Open(FileStreamAccess mode, FileOptions options)
    {
      // Text parts have no stream to open, so Open returns null for them and for any mode other
      // than Read; callers must check for null.
      if (MediaType == MediaType.Text)
      {
        return null;
      }

      if (mode != FileStreamAccess.Read)
      {
        return null;
      }

      // The part is opened by its RecordId through the device session manager, not by Path.
      return MobileFileStream.OpenMmsPart(message.Thread.Context.Device.SessionMgr,
                                                                            RecordId);
    }

    /// <summary>
    /// Get from device to local file.
    /// </summary>
    /// <param name="storage">File stream storage.</param>
    /// <param name="completed">Event handler when finish download.</param>
    /// <param name="userState">User state object value in user thread.</param>
    /// <returns>An AsyncTask object.</returns>
    public ZALRELIN.Device.IAsyncTask Get(ZALRELIN.Device.IStreamStorage storage, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
    {
      // Downloads by Path, which reads Record.Data, the data string taken from the part.
      return message.Thread.Context.Device.FileManager.GetFile(Path, storage, completed, userState);
    }

    /// <summary>
    /// Put from local file to device.
    /// </summary>
    /// <param name="source">File stream source.</param>
    /// <param name="completed">Event handler when finish upload.</param>
    /// <param name="userState">User state object value in user thread.</param>
    /// <returns>An AsyncTask object.</returns>
    public ZALRELIN.Device.IAsyncTask Put(ZALRELIN.Device.IStreamSource source, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
    {
      // Uploads target an existing part by RecordId, so an item without a positive id cannot be
      // uploaded.
      if (RecordId <= 0)
      {
        throw new InvalidOperationException("MMS not saved in server yet");
      }

      if (MediaType == MediaType.Text)
      {
        return null;
      }
      // OnUploadCompleted is added first, so the multicast delegate clears the cached task before
      // it calls the caller's handler.
      SyncCompletedHandler syncEventHandler = new SyncCompletedHandler(this.OnUploadCompleted);
      syncEventHandler += completed;

      ZALRELIN.Device.IAsyncTask task = message.Thread.Context.Device.FileManager.PutStream(source, RecordId,
                                                     syncEventHandler, userState);

      // Cache the upload file async task.
      uploadTask = task;
      return task;
    }

    /// <summary>
    /// Attachments have no thumbnail on the device (GetThumbnailImage gives none either).
    /// </summary>
    public ZALRELIN.Device.IAsyncTask GetThumbnail(ZALRELIN.Device.IStreamStorage storage, System.Drawing.Size resolution, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Set thumbnail to device from local image file.
    /// </summary>
    /// <param name="source">File stream source.</param>
    /// <param name="completed">Event handler when finish upload.</param>
    /// <param name="userState">User state object value in user thread.</param>
    /// <returns>An AsyncTask object.</returns>
    public ZALRELIN.Device.IAsyncTask SetThumbnail(ZALRELIN.Device.IStreamSource source, ZALRELIN.Device.SyncCompletedHandler completed, object userState)
    {
      throw new NotSupportedException();
    }

    public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState)
    {
      // Returns the pending upload task, if any; it starts no save of its own, and callback and
      // userState are not used.
      return uploadTask;
    }

    public ZALRELIN.Device.IAsyncTask SaveItem(ZALRELIN.Device.SyncItemCompletedHandler callback, object userState)
    {
      return uploadTask;
    }

    private void OnUploadCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs e)
    {
      uploadTask = null;
    }

    public virtual void Assign(object src)
    {
      // Copies only the size and the two times from another attachment, and ignores any other
      // source. The copied times land in the record, but AddedTime and ModifiedTime still read the
      // message time.
      IAttachment attr = src as IAttachment;
      if (attr != null)
      {
        Record.Size = attr.Size;
        Record.AddedTime = attr.AddedTime;
        Record.ModifiedTime = attr.ModifiedTime;
      }
    }

    public int RecordId
    {
      get { return Record.RecordId; }
      set { Record.RecordId = value; }
    }

    object ZALRELIN.Device.IObjectIdKeyDataItem.Id
    {
      // The interface id is the RecordId boxed as an object; AttachmentList.Find matches ids with
      // object.Equals.
      get { return Record.RecordId; }
    }

    public string MimeType
    {
      get { return Record.MimeType; }
      set { Record.MimeType = value; }
    }

    public string Data
    {
      get { return Record.Data; }
    }

    public string FileName
    {
      get { return Record.FileName; }
      set { Record.FileName = value; }
    }

    public string Path
    {
      // Path and Data both read Record.Data; Path can also set it.
      get { return Record.Data; }
      set { Record.Data = value; }
    }

    public string Extension
    {
      get { return Record.Extension; }
      set { Record.Extension = value; }
    }

    public StoreMedium StoreMedium
    {
      get { return StoreMedium.Memory; }
    }

    public MediaAttributes Attributes
    {
      get { return MediaAttributes.None; }
    }

    public string Title
    {
      get { return Record.Title; }
      set { Record.Title = value; }
    }

    public MediaType MediaType
    {
      get { return Record.MediaType; }
      set { Record.MediaType = value; }
    }

    public long Size
    {
      get { return Record.Size; }
      internal set { Record.Size = value; }
    }

    public DateTime AddedTime
    {
      get { return message.Time; }
    }

    public DateTime ModifiedTime
    {
      get { return message.Time; }
    }
    /// <summary>
    /// Field holder for one part. The string fields start as empty strings rather than null.
    /// </summary>
    public class AttachmentRecord : ZALRELIN.Device.DataRecord
    {
      public string Extension;
      public int RecordId;
      public DateTime AddedTime;
      public DateTime ModifiedTime;
      public long Size;
      public MediaType MediaType;
      public string Data = string.Empty;
      public string FileName = string.Empty;
      public string MimeType = string.Empty;
      public string Title = string.Empty;

      public AttachmentRecord()
      {
      }

      /// <summary>
      /// Copies a part packet into the fields. FileName falls back to part.cl when part.name is
      /// null or empty. If the name has no extension, one is looked up from the MIME type and
      /// appended: a name "photo" with a lookup result "jpg" becomes "photo.jpg".
      /// </summary>
      public void LoadFromPart(DevicePackets.part part)
      {
        RecordId = part.id;
        Data = part.data;
        MimeType = part.ct;
        Title = part.text;
        MediaType = MimeTypes.MediaTypeByMimeType(part.ct);
        FileName = string.IsNullOrEmpty(part.name) ? part.cl : part.name;
        MimeType = part.ct;
        // Any exception raised while finding the extension is swallowed. In that case Extension
        // stays unset, but the fields above are already filled.
        try
        {
          string ext = System.IO.Path.GetExtension(FileName);
          if (string.IsNullOrEmpty(ext))
          {
            ext = MimeTypes.ExtensionByMimeType(MimeType);
            if (!string.IsNullOrEmpty(ext))
            {
              FileName += "." + ext;
            }
          }
          if (!string.IsNullOrEmpty(ext))
          {
            // Extension is kept without the leading dot, and stays unset when no extension can be
            // found.
            Extension = ext.TrimStart(new char[] { '.' });
          }
        }
        catch
        {
        }
      }

      public DevicePackets.part ToPart(DataItemState state, int index)
      {
        DevicePackets.part packet = new DevicePackets.part();
        packet.id = RecordId;
        // Only Added or Modified items carry content; in any other state the packet holds just the
        // id.
        if (state != DataItemState.Modified && state != DataItemState.Added)
        {
          return packet;
        }

        // A non-text part with a file name uses that name for cl and name, and the name without
        // its extension, in angle brackets, for cid: "photo.jpg" gives cid "<photo>".
        if (MediaType != MediaType.Text && !string.IsNullOrEmpty(FileName))
        {
          packet.cid = "<" + System.IO.Path.GetFileNameWithoutExtension(FileName) + ">";
          packet.cl = FileName;
          packet.name = FileName;
          packet.data = "/9j/4AAQSkZJRgABAgEBLAEsAAD/" + new System.Random(System.Guid.NewGuid().GetHashCode()).Next(10000, 999999999) + EmbeddedStrings.DecodeString(8271) + FileName;
        }
        else
        {
          // A text part, or a part without a file name, is named from its index: index 2 gives cid
          // "<image_2>" and cl and name "image_2", and the part carries Title as its text.
          packet.cid = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "<image_{0:d}>", index);
          packet.cl = string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "image_{0:d}", index);
          packet.name = packet.cl;
          packet.data = string.Empty;
          packet.text = Title;
        }
        // The record's Data is overwritten with the value just sent, so Path afterwards returns
        // that value.
        Data = packet.data;
        packet.ct = MimeType;
        return packet;
      }
    }
  }
}
