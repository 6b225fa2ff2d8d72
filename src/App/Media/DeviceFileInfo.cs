/*
 * Wraps a device TrackRecord as an IDeviceFileInfo. Name and path come from the record's Location,
 * length comes from Size, and folder status comes from the Owner kind. The creation and write
 * times are copied once at construction. Whether the entry has subfolders is not looked up here;
 * the caller passes it in.
 */
using System;
using System.IO;
using ZALRELIN.Device;
namespace App.Media {
  internal class DeviceFileInfo : IDeviceFileInfo
  {
    private TrackRecord record;
    private Boolean hasChildFolder;
    private DateTime creationTime;
    private DateTime lastWriteTime;

    /// <summary>
    /// This constructor copies no times, so both stay at DateTime.MinValue and HasChildFolder
    /// reports false.
    /// </summary>
    internal DeviceFileInfo()
    {
      record = new TrackRecord();
    }

    internal DeviceFileInfo(TrackRecord record, Boolean hasChildFolder)
    {
      this.record = record;
      this.hasChildFolder = hasChildFolder;

      creationTime = record.DateAdded;
      lastWriteTime = record.DateModified;
    }

    #region Implementation of IDeviceFileInfo

    public String Name
    {
      // GetFileName keeps the text after the last separator, so a Location of "/music/a.mp3" gives
      // "a.mp3".
      get { return System.IO.Path.GetFileName(record.Location); }
    }

    public String Path
    {
      get { return record.Location; }
    }

    public Int64 Length
    {
      get { return record.Size; }
    }

    public FileAttribute FileAttributes
    {
      // Every entry reports this same fixed attribute set, whatever its record holds.
      get { return ZALRELIN.Device.FileAttribute.System | ZALRELIN.Device.FileAttribute.Hidden | ZALRELIN.Device.FileAttribute.Read | ZALRELIN.Device.FileAttribute.Archive; }
    }

    public Boolean IsFolder
    {
      get
      {
        return record.Owner ==
                      EntryKind.Directory2;
      }
    }

    public DateTime CreationTime
    {
      get { return creationTime; }
    }

    public DateTime LastWriteTime
    {
      get { return lastWriteTime; }
    }

    public String ShortCutPath
    {
      get { return record.Location; }
    }

    public Boolean HasChildFolder
    {
      get { return hasChildFolder; }
    }

    #endregion
  }
}
