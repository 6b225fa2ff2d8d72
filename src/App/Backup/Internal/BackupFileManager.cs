/*
 * Reads records out of a zip backup archive and serves them through the device file-manager
 * interface. The constructor opens the archive, keeps its entry list and parses the backup-info
 * XML and, off Windows, the import-data profile, filling the per-type summaries, the field-name
 * list and the shared byte buffer. ReadRecords then runs one of two readers by platform under a
 * single lock: the Windows reader finds a zip entry per record type from the summaries and parses
 * it record after record, while the other reader walks the buffer loaded at open time as
 * type-tagged, length-prefixed items. Contact groups found while reading are numbered, kept across
 * calls and pushed into the device's contact manager, and messages are folded into threads by
 * session. File operations are limited to opening, copying and path joining on the local file
 * system; the rest throw NotSupportedException.
 */
namespace App.Backup.Internal {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Drawing;
  using System.IO;
  using System.Net;
  using System.Text;
  using ZALRELIN.Device;
  using ZALRELIN.Device.BlackBerry;
  using ZALRELIN.Device.BlackBerry.Serialization;
  using ZALRELIN.Common;
  using ICSharpCode.SharpZipLib.Zip;
  using System.Xml;
  using System.Linq;
  using UtilityTool;

  /// <summary>
  /// One instance holds one open archive for its lifetime; the read cursor, buffer, field names and
  /// group list are shared by every reader, which is why reads are serialized in ReadRecords.
  /// </summary>
  internal class BackupFileManager : IFileManager {
    #region members

    private string m_FilePath;
    /// <summary>
    /// Read cursor into m_fileBuffer; ReadProfile sets it just past the header, the Windows reader
    /// advances it record by record, and the other reader copies it as its starting offset without
    /// moving it.
    /// </summary>
    private int m_Pos;
    /// <summary>
    /// Whole content of the entry most recently read by ReadProfile; each later ReadProfile call
    /// replaces it.
    /// </summary>
    private byte[] m_fileBuffer;
    /// <summary>
    /// Null when the constructor could not open the file or after CloseArchive, and in both cases
    /// ReadRecords returns an empty array.
    /// </summary>
    private ZipFile m_ZipFile;
    private BackupDevice _device;
    /// <summary>
    /// Set by ReadProfile to the last field name in an entry header, and by the non-Windows reader
    /// to the type being parsed; passed to every record parser.
    /// </summary>
    private string phoneType = string.Empty;
    /// <summary>
    /// Field names from every profile header read, appended in header order and never cleared; the
    /// non-Windows reader matches an item's 2-byte type tag against the index of a name in this
    /// list.
    /// </summary>
    private IList<string> types = new List<string>();

    /// <summary>
    /// Per-type summaries (UID, record count, description) taken from the backup-info content
    /// element; GetBackupZipContactFile searches them by description.
    /// </summary>
    IList<DataSummary> lstSMSAttr = new List<DataSummary>();

    /// <summary>
    /// Every archive entry in iteration order, collected once at open time so entries can later be
    /// found by name.
    /// </summary>
    private IList<ZipEntry> lstEntry = new List<ZipEntry>();

    /// <summary>
    /// Contact groups met so far, unique by exact name and numbered from maxGroupId; kept for the
    /// object's lifetime so repeated contact reads reuse the same ids.
    /// </summary>
    private List<ContactGroupRecord> GroupRecordList = new List<ContactGroupRecord>();

    /// <summary>
    /// True once the backup-info XML carries a backup element (off Windows, only when its first
    /// child has text); while true, ReadRecords yields nothing.
    /// </summary>
    public bool HasExtendedData {
      get { return _HasExtendedData; }
    }

    private bool _HasExtendedData = false;

    /// <summary>
    /// Highest group id handed out so far; the first new group gets 1.
    /// </summary>
    private int maxGroupId = 0;


    /// <summary>
    /// Serializes ReadRecords, since both readers share the cursor, buffer, field names and group
    /// list.
    /// </summary>
    private object thisLock = new object();

    #endregion
    #region constructor
    /// <summary>
    /// A failure inside InitByPath is only traced; if the archive could not be opened at all, every
    /// read returns an empty array.
    /// </summary>
    public BackupFileManager(BackupDevice device, string path) {
      this._device = device;
      this.m_FilePath = path;
      InitByPath();
    }
    #endregion
    #region IFileManager implementation

    /// <summary>
    /// Walks every entry once, adding each to lstEntry and parsing those with the known info names
    /// as they come, so the summaries exist before any ReadRecords call. Windows and other
    /// platforms look for different info file names; off Windows the import-data entry is loaded
    /// into the shared buffer here, and that buffer is what ReadNonWindowsRecords later scans.
    /// </summary>
    private void InitByPath() {

      try {
        m_ZipFile = new ZipFile(m_FilePath);
        
        foreach (ZipEntry ze in m_ZipFile) {
          lstEntry.Add(ze);

          if (OSUtils.IsWindows) {
            switch (ze.Name) {
              case Util.BACKUPINFO_FILE:
                ReadBackupInfo(m_ZipFile.GetInputStream(ze));

                break;
              case Util.DEVICEINFO_FILE:
                ReadDeviceInfo(m_ZipFile.GetInputStream(ze));

                break;
              default:
                break;
            }
          }
          else {
            switch (ze.Name) {
              case Util.BACKUPINFO_FILE_MAC:
                ReadBackupInfo(m_ZipFile.GetInputStream(ze));

                break;

              case Util.UCSIMPORTDATA_FILE:
                ReadProfile(m_ZipFile.GetInputStream(ze));

                break;

              default:
                break;
            }
          }
        }

      }
      catch (Exception e) {

        // Any exception stops the walk and is only traced: entries after the failing one are not
        // added to lstEntry, and m_ZipFile keeps whatever was opened.
        Trace.WriteLine(e.Message);

      }
    }

    /// <summary>
    /// Loads a whole entry into m_fileBuffer, parses its fixed header and field-name list, and
    /// leaves m_Pos at the first record. Header layout as read: bytes 0–36 and byte 37 as text,
    /// byte 38 a split sign, bytes 39–40 the field count in network byte order, byte 41 an
    /// end-of-line sign, then the field entries.
    /// </summary>
    private void ReadProfile(Stream stream) {

      // An inflating entry stream has no length and may return less than asked: read it to its end.
      MemoryStream content = new MemoryStream();
      stream.CopyTo(content);
      m_fileBuffer = content.ToArray();

      string strfileHeader1 = Encoding.UTF8.GetString(m_fileBuffer, 0, 37);

      string strfileHeader2 = Encoding.UTF8.GetString(m_fileBuffer, 37, 1);

      byte fileSplitSign = m_fileBuffer[38];


      //字段数 2个字节的长度
      short filedsNumber = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(m_fileBuffer, 39));

      string endLineSign = Encoding.UTF8.GetString(m_fileBuffer, 41, 1);

      // Field entries start right after the 42-byte header.
      m_Pos = 42;
      for (int i = 0; i < filedsNumber; i++) {
        // Each field entry is a 2-byte length read by BitConverter in host order, unlike the
        // big-endian count, followed by that many bytes, and the name takes all but the last byte.
        // Example: length 5 at offset 42 gives a 4-byte name from 44 and moves m_Pos to 49.
        short columnLength = BitConverter.ToInt16(m_fileBuffer, m_Pos); ;
        m_Pos += 2;
        phoneType = Encoding.UTF8.GetString(m_fileBuffer, m_Pos, columnLength - 1);
        // phoneType ends up holding the last name in the list, while types keeps all of them.
        types.Add(phoneType);
        m_Pos += columnLength;
      }



      // The method closes the stream it was given, so callers pass a fresh entry stream each time.
      stream.Flush();
      stream.Close();
    }

    /// <summary>
    /// Parses the backup-info XML by dispatching on the name of each child of the root. On Windows
    /// the version, owner and backup values are read through attribute indexers, so a missing
    /// attribute throws, and InitByPath then catches it and ends the archive walk; the content
    /// element fills the summaries through ProcessBackupInfoContent.
    /// </summary>
    private void ReadBackupInfo(Stream stream) {
      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.Load(stream);
      XmlElement appRootElement = xmlDoc.DocumentElement;
      string Date = string.Empty;
      string Type = string.Empty;
      string Model = string.Empty;
      string Owner = string.Empty;
      string Email = string.Empty;
      string OwnerSize = string.Empty;
      string OwnerStatus = string.Empty;
      string Version = string.Empty;
      string MoudleName = string.Empty;

      string BackupSize = string.Empty;
      string BackupStatus = string.Empty;

      foreach (XmlElement element in appRootElement.ChildNodes) {
        if (OSUtils.IsWindows) {
          switch (element.Name) {
            case Util.BACKUPINFO_DATE:
              Date = element.InnerText;

              break;
            case Util.DEVICE_SOFT_VERSION:
              Version = element.Attributes[Util.VERSION].Value;
              Type = element.Attributes[Util.TYPE].Value;

              Model = element.Attributes[Util.MODEL].Value;

              break;
            case Util.BACKUPINFO_OWNERINFO:
              Owner = element.Attributes[Util.OWNER].Value;
              Email = element.Attributes[Util.EMAIL].Value;

              // Size and status come from the first child of the owner element, not from the
              // element itself.
              OwnerSize = element.FirstChild.Attributes[Util.SIZE].Value;
              OwnerStatus = element.FirstChild.Attributes[Util.STATUS].Value;

              break;
            case Util.BACKUPINFO_CONTENT:
              ProcessBackupInfoContent(element);

              break;
            case Util.BACKUPINFO_BACKUP:
              // A backup element marks the archive as holding extended data, which turns every
              // later ReadRecords call into an empty result.
              _HasExtendedData = true;

              BackupSize = element.Attributes[Util.SIZE].Value;
              BackupStatus = element.Attributes[Util.STATUS].Value;
              MoudleName = element.Attributes[Util.DEVICE_MODEL].Value;

              break;
            default:

              break;
          }
        }
        else {
          // Off Windows the element names for version and content come from the embedded string
          // table, and only element text is read, never attributes.
          string elementName = element.Name;

          if (elementName == Util.BACKUPINFO_DATE) {
            Date = element.InnerText;
          }
          else if (elementName == EmbeddedStringTable.ReadLengthPrefixedString(1092)) {
            Version = element.InnerText;
          }
          else if (elementName == EmbeddedStringTable.ReadLengthPrefixedString(1109)) {
            ProcessBackupInfoContent(element);
          }
          else if (elementName == Util.BACKUPINFO_BACKUP) {
            // Extended data is flagged only when the backup element's first child has non-empty
            // text; an empty backup element leaves the flag false.
            XmlNode node = element.FirstChild;

            if (node != null) {
              BackupSize = node.InnerText;

              if (!string.IsNullOrEmpty(BackupSize)) {
                _HasExtendedData = true;
              }
            }
          }
        }
      }

      stream.Flush();
      stream.Close();
    }

    /// <summary>
    /// Rebuilds the summaries list from scratch on each call. On Windows the entries are the
    /// children of the content element's first child and carry UID and count attributes; elsewhere
    /// they are direct children with a count attribute and an empty UID. The inner text becomes the
    /// description that GetBackupZipContactFile matches.
    /// </summary>
    private void ProcessBackupInfoContent(XmlElement rootElement) {
      lstSMSAttr.Clear();

      if (OSUtils.IsWindows) {
        XmlNode node = rootElement.FirstChild;

        foreach (XmlElement element in node.ChildNodes) {
          var smsAttr = new DataSummary {
            UID = element.Attributes[Util.ATTR_UID].Value,
            DataCount = element.Attributes[Util.ATTR_DATACOUNT].Value,
            Description = element.InnerText
          };

          lstSMSAttr.Add(smsAttr);
        }
      }
      else {
        foreach (XmlElement element in rootElement.ChildNodes) {
          var smsAttr = new DataSummary {
            UID = string.Empty,
            DataCount = element.Attributes[EmbeddedStringTable.ReadLengthPrefixedString(1158)].Value,
            Description = element.InnerText
          };

          lstSMSAttr.Add(smsAttr);
        }
      }
    }



    /// <summary>
    /// Maps a record-type description to its zip entry. The first summary whose description equals
    /// itemId supplies the UID and record count, and the entry name is the backup-item prefix, the
    /// UID parsed as an integer, then a dash. Example: UID "007" gives prefix + "7-". With no
    /// matching summary the count is 0 and the name is the bare prefix, and a non-numeric UID makes
    /// int.Parse throw. Returns null when no entry has that name.
    /// </summary>
    private ZipEntry GetBackupZipContactFile(string itemId, out int countContact) {
      string contactItemDescription = string.Empty;
      countContact = 0;
      foreach (DataSummary content in lstSMSAttr) {
        if (content.Description == itemId) {
          contactItemDescription = int.Parse(content.UID) + "-";
          countContact = int.Parse(content.DataCount);
          break;
        }
      }

      ZipEntry contactEntry = null;
      contactItemDescription = Util.BACKUPITEM_PREFIX + contactItemDescription;
      foreach (ZipEntry ze in lstEntry) {
        if (ze.Name == contactItemDescription) {
          contactEntry = ze;
          break;
        }
      }

      return contactEntry;
    }



    /// <summary>
    /// Dispatches on the simple name of T. Each case finds its entry, loads it with ReadProfile and
    /// parses records from m_Pos, with each parser returning the position of the next record. A
    /// type with no case yields an empty array, and results are cast with as, so a record that is
    /// not a T is added as null.
    /// </summary>
    public T[] ReadWindowsRecords<T>() where T : class {      
      List<T> lstData = new List<T>();
      string typeName = typeof(T).Name;
      Trace.WriteLine("begin read data from backup");

      if (typeName != null) {
        int countCalllog = 0;

        switch (typeName) {
          case "CalllogRecord":
            ZipEntry calllogEntry = GetBackupZipContactFile(Util.CALLLOG_PIM_ENTRY, out countCalllog);
            // Both lookups write to the same count, which this case does not use.
            ZipEntry calllogExchEntry = GetBackupZipContactFile(Util.CALLLOG_EXCH_ENTRY, out countCalllog);
            if (calllogEntry != null) {
              ReadProfile(m_ZipFile.GetInputStream(calllogEntry));

              // The loop runs while at least 15 bytes remain from m_Pos, because the tail of a
              // segment can be only a few bytes. Example: in a 100-byte buffer it parses at m_Pos
              // 85 (100-85-1 = 14 > 13) but stops at 86. Every record loop below uses the same
              // guard.
              while (m_Pos < m_fileBuffer.Length - 1 && m_fileBuffer.Length - m_Pos - 1 > 13) {
                CallLogParserBase<CalllogRecord> call = new ClassicCallLogParser<CalllogRecord>(phoneType);
                m_Pos = call.ReadRecord(m_fileBuffer, m_Pos);

                // Records without a number are skipped.
                if (!string.IsNullOrEmpty(call.Record.Number))
                  lstData.Add(call.Record as T);
              }
            }

            if (calllogExchEntry != null) {
              ReadProfile(m_ZipFile.GetInputStream(calllogExchEntry));

              while (m_Pos < m_fileBuffer.Length - 1 && m_fileBuffer.Length - m_Pos - 1 > 13) {
                // Parse errors in this format are swallowed, and a record is kept only if one was
                // built and has a number.
                CallLogParserBase<CalllogRecord> call = new AlternateCallLogParser<CalllogRecord>(phoneType);
                int startPos = m_Pos;
                try {
                  m_Pos = call.ReadRecord(m_fileBuffer, m_Pos);
                }
                catch {

                }

                if (call.Record != null && !string.IsNullOrEmpty(call.Record.Number))
                  lstData.Add(call.Record as T);

                // Stops when a failed parse left the cursor where it was, which would otherwise
                // make the loop retry the same bytes forever.
                if (m_Pos <= startPos)
                  break;
              }
            }

            break;
          case "ContactRecord":
            int countContact = 0;
            ZipEntry contactEntry = GetBackupZipContactFile(Util.CONTACT_ITEM_INFO, out countContact);
            if (contactEntry != null) {
              ReadProfile(m_ZipFile.GetInputStream(contactEntry));

              // 截取部分有数据段剩余长度可能只有几个Byte
              while (m_Pos < m_fileBuffer.Length - 1 && m_fileBuffer.Length - m_Pos - 1 > 13) {
                CallLogParserBase<ContactData> contact = new ContactCardParser<ContactData>(phoneType);
                m_Pos = contact.ReadRecord(m_fileBuffer, m_Pos);

                if (contact.Record != null) {
                  List<ContactRecord.GroupPropertyRecord> lstGroupProperty = new List<ContactRecord.GroupPropertyRecord>();
                  int groupID = 0;
                  // Each group on the contact is matched to a known group by exact name, or else
                  // given the next id, so the contact stores only group ids. Example: a contact in
                  // A and B, then one in B, gives A=1 and B=2, and the second contact gets [2].
                  // Ids keep counting across calls because the list lives on the object.
                  foreach (ContactGroupRecord groupRecord in contact.Record.ContactGroups) {
                    bool exists = false;
                    foreach (ContactGroupRecord local in GroupRecordList) {
                      if (local.Name == groupRecord.Name) {
                        exists = true;
                        groupID = local.Id;
                        break;
                      }
                    }
                    if (!exists) {
                      groupRecord.Id = ++maxGroupId;
                      GroupRecordList.Add(groupRecord);
                      groupID = groupRecord.Id;
                    }
                    lstGroupProperty.Add(new ContactRecord.GroupPropertyRecord { GroupId = groupID });
                  }
                  contact.Record.Contact.Groups = lstGroupProperty.ToArray();

                  lstData.Add(contact.Record.Contact as T);
                }
              }
            }


            // The device's group list is replaced by every group collected so far, including
            // groups from earlier reads.
            _device.ContactManager.Groups.Clear();
            foreach (ContactGroupRecord local in GroupRecordList) {
              ContactGroup cg = new ContactGroup(_device.ContactManager as MobileContactManager, local);
              _device.ContactManager.Groups.Add(cg);
              cg.AcceptChanges();
            }

            // When fewer contacts came back than the summary's count, the list is rebuilt from a
            // fresh ReadRecords call. That call takes the same lock again, which Monitor allows on
            // the owning thread.
            while (lstData.Count < countContact) {
              lstData.Clear();

              foreach (ContactRecord record in ReadRecords<ContactRecord>()) {
                lstData.Add(record as T);
              }
            }
            
            break;

          case "ContactGroupRecord":
            // Returns the groups gathered by earlier contact reads and parses nothing, so the
            // result is empty until contacts have been read.
            foreach (ContactGroupRecord record in GroupRecordList) {
              lstData.Add(record as T);
            }
            break;


          case "MsgThreadRecord":

            int countMessageNew = 0;
            IList<MessageItemHolder> messageItems = new List<MessageItemHolder>();
            ZipEntry messagesPimEntryNew = GetBackupZipContactFile(Util.MESSAGE_PIM_ENTRY, out countMessageNew);

            if (messagesPimEntryNew != null) {
              ReadProfile(m_ZipFile.GetInputStream(messagesPimEntryNew));

              while (m_Pos < m_fileBuffer.Length - 1 && m_fileBuffer.Length - m_Pos - 1 > 13) {
                CallLogParserBase<MessageItemHolder> message = new SmsMessageParser<MessageItemHolder>(phoneType);
                m_Pos = message.ReadRecord(m_fileBuffer, m_Pos);

                if (message.Record != null) {
                  // Content is empty, continue
                  if (string.IsNullOrEmpty(message.Record.Message.Content))
                    continue;

                  messageItems.Add(message.Record);
                }
              }

              if (messageItems.Count > 0) {
                // Messages are grouped by session id: the first message of a session creates its
                // thread, and later ones are appended to that thread's list.
                Dictionary<long, MsgThreadRecord> msgThreadHash = new Dictionary<long, MsgThreadRecord>();

                Dictionary<MsgThreadRecord, List<MsgItemRecord>> lstsms = new Dictionary<MsgThreadRecord, List<MsgItemRecord>>();

                foreach (MessageItemHolder message in messageItems) {
                  if (msgThreadHash.ContainsKey(message.SessionId)) {
                    lstsms[msgThreadHash[message.SessionId]].Add(message.Message);
                  }
                  else {
                    MsgThreadRecord msgThreadRecord = new MsgThreadRecord();
                    msgThreadHash.Add(message.SessionId, msgThreadRecord);
                    lstsms.Add(msgThreadRecord, new List<MsgItemRecord>() { message.Message });
                  }

                }

                int id = 1;
                try {
                  // Each thread gets a sequential id from 1, its numbers, and one item per
                  // recipient, so a number field "1,2" is split into two items. Example: messages
                  // to "1,2" and "3" in one session give MessageCount 2, Numbers [1,2,3] and three
                  // items. Every thread is marked as read.
                  foreach (KeyValuePair<MsgThreadRecord, List<MsgItemRecord>> thread in lstsms) {
                    List<string> lstNumber = new List<string>();
                    List<MsgItemRecord> lstMsgItem = new List<MsgItemRecord>();
                    foreach (MsgItemRecord record in thread.Value) {
                      if (!string.IsNullOrEmpty(record.Number)) {
                        string[] numbers = record.Number.Split(',');
                        foreach (string number in numbers) {
                          if (!lstNumber.Contains(number)) {
                            lstNumber.Add(number);
                          }
                          lstMsgItem.Add(CopyMsgItemRecord(record, number));
                        }
                      }
                      else {
                        // A message with no number is kept, with a single space as its number.
                        string defaultnumber = " ";
                        lstNumber.Add(defaultnumber);
                        lstMsgItem.Add(CopyMsgItemRecord(record, defaultnumber));
                      }
                    }

                    thread.Key.MessageCount = thread.Value.Count;
                    thread.Key.Numbers = lstNumber.ToArray();
                    thread.Key.Id = id++;
                    thread.Key.Items = lstMsgItem.ToArray();
                    thread.Key.AllRead = true;
                    thread.Key.UnReadCount = 0;

                    lstData.Add(thread.Key as T);
                  }
                }
                catch (Exception e) {
                  // An exception ends thread building; threads added before it stay in the result.
                  Trace.WriteLine(e);
                }
              }
            }

            break;
          case "FileAttachmentRecord":
            int countOwner = 0;
            // Attachments are read from the exchange message entry, with one FileItemParser record
            // per step and each result added as it is parsed.
            ZipEntry ownerEntry = GetBackupZipContactFile(Util.MESSAGE_EXCH_ENTRY, out countOwner);

            if (ownerEntry != null) {
              ReadProfile(m_ZipFile.GetInputStream(ownerEntry));

              // 截取部分有数据段剩余长度可能只有几个Byte
              while (m_Pos < m_fileBuffer.Length - 1 && m_fileBuffer.Length - m_Pos - 1 > 13) {
                CallLogParserBase<FileAttachmentRecord> owner = new FileItemParser<FileAttachmentRecord>(phoneType);
                m_Pos = owner.ReadRecord(m_fileBuffer, m_Pos);

                lstData.Add(owner.Record as T);
              }
            }
            break;
          default:
            break;
        }
      }
      
      Trace.WriteLine("finish read data from backup");
      return lstData.ToArray();
    }

    /// <summary>
    /// Scans the buffer loaded at open time from the import-data entry, starting at m_Pos without
    /// moving it, so each call rescans every item. Each item is a 2-byte type tag that indexes
    /// types, a 4-byte length and a payload. Matching items are copied together with their header
    /// into a fresh array and parsed from offset 0; all other items are skipped.
    /// </summary>
    public T[] ReadNonWindowsRecords<T>() where T : class {
      List<T> lstData = new List<T>();
      string typeName = typeof(T).Name;
      Trace.WriteLine("begin read data from backup");

      if (typeName != null) {
        int offset = m_Pos;
        switch (typeName) {
          case "CalllogRecord":
            while (offset < m_fileBuffer.Length - 1 && m_fileBuffer.Length - offset - 1 > 13) {
              int nPtrInc = 0;
              bool handled = false;

              // Item Header: 2 byte        
              int typeIndex = (int)BitConverter.ToInt16(m_fileBuffer, offset);

              nPtrInc += 2;

              string CallPIM_GUID = Util.CALLLOG_PIM_ENTRY;
              string CallExch_GUID = Util.CALLLOG_EXCH_ENTRY;
              // A non-negative tag is handled when either call-log name is listed. The tag then
              // selects the classic or the alternate parser by its index in types, and a tag
              // matching neither is still consumed by its length.
              if (typeIndex >= 0) {
                if (types.IndexOf(CallPIM_GUID) >= 0 || types.IndexOf(CallExch_GUID) >= 0) {
                  handled = true;
                  
                  // A length that runs past the buffer ends the scan instead of reading out of
                  // range.
                  int lenCalllogItem = ReadItemLength(offset + nPtrInc);
                  if (lenCalllogItem < 0)
                    break;
                  nPtrInc += 4;
                  // The copy keeps the 6 header bytes in front of the payload. Example: length 20
                  // copies 26 bytes and advances the offset by 26.
                  byte[] itembuf = new byte[nPtrInc + lenCalllogItem];
                  Buffer.BlockCopy(m_fileBuffer, offset, itembuf, 0, nPtrInc + lenCalllogItem);
                  nPtrInc += lenCalllogItem;
                  if (types.IndexOf(CallPIM_GUID) == typeIndex) {
                    phoneType = CallPIM_GUID;
                    CallLogParserBase<CalllogRecord> classicParser = new ClassicCallLogParser<CalllogRecord>(phoneType);
                    classicParser.ReadRecord(itembuf, 0);

                    if (classicParser.Record != null && !string.IsNullOrEmpty(classicParser.Record.Number))
                      lstData.Add(classicParser.Record as T);
                  }
                  else if (types.IndexOf(CallExch_GUID) == typeIndex) {
                    phoneType = CallExch_GUID;
                    CallLogParserBase<CalllogRecord> alternateParser = new AlternateCallLogParser<CalllogRecord>(phoneType);
                    try {
                      alternateParser.ReadRecord(itembuf, 0);
                    }
                    catch {

                    }

                    if (alternateParser.Record != null && !string.IsNullOrEmpty(alternateParser.Record.Number))
                      lstData.Add(alternateParser.Record as T);
                  }
                }                
              }


              // Unhandled items are skipped: a negative tag advances a fixed 6 bytes, and any
              // other tag advances by the header plus the declared length. Example: tag 3 with
              // length 10 moves the offset by 16.
              if (!handled) {
                if (typeIndex < 0) {
                  nPtrInc = 6;
                }
                else {
                  int len = ReadItemLength(offset + nPtrInc);
                  if (len < 0)
                    break;
                  nPtrInc += 4 + len;
                }
              }

              offset += nPtrInc;
            }

            break;
          case "ContactRecord":
            while (offset < m_fileBuffer.Length - 1 && m_fileBuffer.Length - offset - 1 > 13) {
              int nPtrInc = 0;

              // Item Header: 2 byte
              bool handled = false;

              int typeIndex = (int)BitConverter.ToInt16(m_fileBuffer, offset);

              nPtrInc += 2;

              string Contact_GUID = Util.CONTACT_ITEM_INFO;
              int contactIndex = types.IndexOf(Contact_GUID);
              // Only items whose tag equals the index of the contact type name are parsed;
              // contactIndex is -1 when the name is absent, so then nothing matches.
              if (contactIndex >= 0 && contactIndex == typeIndex) {
                handled = true;
                  
                int lenContactItem = ReadItemLength(offset + nPtrInc);
                if (lenContactItem < 0)
                  break;
                nPtrInc += 4;
                byte[] itembufContact = new byte[nPtrInc + lenContactItem];
                Buffer.BlockCopy(m_fileBuffer, offset, itembufContact, 0, nPtrInc + lenContactItem);
                nPtrInc += lenContactItem;

                phoneType = Contact_GUID;
                CallLogParserBase<ContactData> contactParser = new ContactCardParser<ContactData>(phoneType);
                contactParser.ReadRecord(itembufContact, 0);

                if (contactParser.Record != null) {
                  List<ContactRecord.GroupPropertyRecord> groups = new List<ContactRecord.GroupPropertyRecord>();
                  int groupID = 0;
                  foreach (ContactGroupRecord groupRecord in contactParser.Record.ContactGroups) {
                    bool exists = false;
                    foreach (ContactGroupRecord local in GroupRecordList) {
                      if (local.Name == groupRecord.Name) {
                        exists = true;
                        groupID = local.Id;
                        break;
                      }
                    }
                    if (!exists) {
                      groupRecord.Id = ++maxGroupId;
                      GroupRecordList.Add(groupRecord);
                      groupID = groupRecord.Id;
                    }
                    groups.Add(new ContactRecord.GroupPropertyRecord { GroupId = groupID });
                  }
                  contactParser.Record.Contact.Groups = groups.ToArray();

                  lstData.Add(contactParser.Record.Contact as T);
                }
              }

              if (!handled) {
                if (typeIndex < 0) {
                  nPtrInc = 6;
                }
                else {
                  int len = ReadItemLength(offset + nPtrInc);
                  if (len < 0)
                    break;
                  nPtrInc += 4 + len;
                }
              }

              offset += nPtrInc;
            }

            // As on Windows, the device's groups are replaced with every group collected so far.
            _device.ContactManager.Groups.Clear();
            foreach (ContactGroupRecord record in GroupRecordList) {
              ContactGroup cg = new ContactGroup(_device.ContactManager as MobileContactManager, record);
              _device.ContactManager.Groups.Add(cg);
              cg.AcceptChanges();
            }

            break;
          case "OwnerInfoRecord":
            int countOwner = 0;
            // Unlike the other cases here, this one reads a zip entry the way the Windows reader
            // does, reloading m_fileBuffer and m_Pos and appending to types through ReadProfile.
            ZipEntry ownerEntry = GetBackupZipContactFile(Util.MESSAGE_EXCH_ENTRY, out countOwner);

            if (ownerEntry != null) {
              ReadProfile(m_ZipFile.GetInputStream(ownerEntry));

              while (m_Pos < m_fileBuffer.Length - 1 && m_fileBuffer.Length - m_Pos - 1 > 13) {
                CallLogParserBase<FileAttachmentRecord> owner = new FileItemParser<FileAttachmentRecord>(phoneType);
                m_Pos = owner.ReadRecord(m_fileBuffer, m_Pos);

                lstData.Add(owner.Record as T);
              }
            }

            break;
          case "MsgThreadRecord":
            // The messages of all records are gathered first, so that those of one session form one thread.
            IList<MessageItemHolder> messageItems = new List<MessageItemHolder>();

            while (offset < m_fileBuffer.Length - 1 && m_fileBuffer.Length - offset - 1 > 13) {
              int nPtrInc = 0;

              // Item Header: 2 byte
              bool handled = false;

              int typeIndex = (int)BitConverter.ToInt16(m_fileBuffer, offset);

              nPtrInc += 2;

              string MsgPIM_GUID = Util.MESSAGE_PIM_ENTRY;
              int messageIndex = types.IndexOf(MsgPIM_GUID);
              if (messageIndex >= 0 && messageIndex == typeIndex) {
                handled = true;

                int lenMessageItem = ReadItemLength(offset + nPtrInc);
                if (lenMessageItem < 0)
                  break;
                nPtrInc += 4;
                byte[] itembufMessage = new byte[nPtrInc + lenMessageItem];
                Buffer.BlockCopy(m_fileBuffer, offset, itembufMessage, 0, nPtrInc + lenMessageItem);
                nPtrInc += lenMessageItem;

                phoneType = MsgPIM_GUID;
                CallLogParserBase<MessageItemHolder> messageParser = new SmsMessageParser<MessageItemHolder>(phoneType);

                messageParser.ReadRecord(itembufMessage, 0);

                // Messages with empty content are dropped before threading.
                if (messageParser.Record != null && !string.IsNullOrEmpty(messageParser.Record.Message.Content)) {
                  messageItems.Add(messageParser.Record);
                }
              }

              if (!handled) {
                if (typeIndex < 0) {
                  nPtrInc = 6;
                }
                else {
                  int len = ReadItemLength(offset + nPtrInc);
                  if (len < 0)
                    break;
                  nPtrInc += 4 + len;
                }
              }

              offset += nPtrInc;
            }

            // Threads are built the same way as in the Windows reader.
            if (messageItems.Count > 0) {
              Dictionary<long, MsgThreadRecord> msgThreadHash = new Dictionary<long, MsgThreadRecord>();

              Dictionary<MsgThreadRecord, List<MsgItemRecord>> lstsms = new Dictionary<MsgThreadRecord, List<MsgItemRecord>>();

              foreach (MessageItemHolder message in messageItems) {
                if (msgThreadHash.ContainsKey(message.SessionId)) {
                  lstsms[msgThreadHash[message.SessionId]].Add(message.Message);
                }
                else {
                  MsgThreadRecord msgThreadRecord = new MsgThreadRecord();
                  msgThreadHash.Add(message.SessionId, msgThreadRecord);
                  lstsms.Add(msgThreadRecord, new List<MsgItemRecord>() { message.Message });
                }
              }

              int id = 1;
              try {
                foreach (KeyValuePair<MsgThreadRecord, List<MsgItemRecord>> thread in lstsms) {
                  List<string> lstNumber = new List<string>();
                  List<MsgItemRecord> lstMsgItem = new List<MsgItemRecord>();
                  foreach (MsgItemRecord record in thread.Value) {
                    if (!string.IsNullOrEmpty(record.Number)) {
                      string[] numbers = record.Number.Split(',');
                      foreach (string number in numbers) {
                        if (!lstNumber.Contains(number)) {
                          lstNumber.Add(number);
                        }
                        lstMsgItem.Add(CopyMsgItemRecord(record, number));
                      }
                    }
                    else {
                      string defaultnumber = " ";
                      lstNumber.Add(defaultnumber);
                      lstMsgItem.Add(CopyMsgItemRecord(record, defaultnumber));
                    }
                  }

                  thread.Key.MessageCount = thread.Value.Count;
                  thread.Key.Numbers = lstNumber.ToArray();
                  thread.Key.Id = id++;
                  thread.Key.Items = lstMsgItem.ToArray();
                  thread.Key.AllRead = true;
                  thread.Key.UnReadCount = 0;

                  lstData.Add(thread.Key as T);
                }
              }
              catch (Exception e) {
                Trace.WriteLine(e);
              }
            }

            break;
          default:
            break;
        }
      }

      Trace.WriteLine("finish read data from backup");
      return lstData.ToArray();
    }

    /// <summary>
    /// Entry point for every record type. Returns an empty array when the archive has extended data
    /// or was not opened; otherwise it runs the platform's reader under thisLock.
    /// </summary>
    public T[] ReadRecords<T>() where T : class {
      if (_HasExtendedData || m_ZipFile == null)
        return new T[0];

      lock (thisLock) {
        if (OSUtils.IsWindows)
          return ReadWindowsRecords<T>();
        else
          return ReadNonWindowsRecords<T>();
      }

    }

    /// <summary>
    /// Reads a 4-byte item length at position and returns -1 when that length is negative or longer
    /// than the bytes left after the length field. Example: in a 100-byte buffer at position 50,
    /// lengths up to 46 are accepted and 47 gives -1. Callers stop scanning on -1.
    /// </summary>
    private int ReadItemLength(int position) {
      int length = BitConverter.ToInt32(m_fileBuffer, position);
      if (length < 0 || length > m_fileBuffer.Length - position - 4)
        return -1;
      return length;
    }

    /// <summary>
    /// Builds a separate item for each recipient, so splitting a message's numbers leaves the
    /// parsed record unchanged; the listed fields are carried over and only Number is replaced.
    /// </summary>
    private MsgItemRecord CopyMsgItemRecord(MsgItemRecord record, string number) {
      MsgItemRecord newRecord = new MsgItemRecord();
      newRecord.Time = record.Time;
      newRecord.Number = number;
      newRecord.SendState = record.SendState;
      newRecord.Content = record.Content;
      newRecord.ContactId = record.ContactId;
      newRecord.ThreadId = record.ThreadId;
      newRecord.SmsType = record.SmsType;
      return newRecord;
    }

    /// <summary>
    /// Reads the device-info entry with one Read call sized by the stream length and decodes it as
    /// UTF-8 into a local.
    /// </summary>
    private void ReadDeviceInfo(Stream stream) {
      byte[] deviceBuffer = new byte[stream.Length];
      int streamLength = stream.Read(deviceBuffer, 0, deviceBuffer.Length);

      string cType = Encoding.UTF8.GetString(deviceBuffer);

      stream.Flush();
      stream.Close();
    }


    /// <summary>
    /// Closes the archive and clears the field, after which ReadRecords returns empty arrays;
    /// calling it again does nothing.
    /// </summary>
    public void CloseArchive() {
      if (m_ZipFile != null) {
        m_ZipFile.Close();
        m_ZipFile = null;
      }
    }
    #endregion

    #region IFileManager 成员

    /// <summary>
    /// Directory and metadata operations are not available on a backup archive and throw
    /// NotSupportedException.
    /// </summary>
    public bool CreateDirectory(string path) {
      throw new NotSupportedException();
    }

    public bool Delete(string path) {
      throw new NotSupportedException();
    }

    public bool DeleteDirectory(string path, bool recursive) {
      throw new NotSupportedException();
    }

    public bool Exists(string path) {
      throw new NotSupportedException();
    }

    public long FileSize(string path) {
      throw new NotSupportedException();
    }

    public IDeviceFileInfo[] GetDirectories(string path) {
      throw new NotSupportedException();
    }

    public IDeviceFileInfo[] GetFileAndDirectories(string path) {
      throw new NotSupportedException();
    }

    public IDeviceFileInfo GetFileInfo(string path) {
      throw new NotSupportedException();
    }

    public string GetFileMd5(string path) {
      throw new NotSupportedException();
    }

    public IDeviceFileInfo[] GetFiles(string path) {
      throw new NotSupportedException();
    }

    public IAsyncTask GetThumbnail(IStreamStorage storage, string path, Size resolution, SyncCompletedHandler completed, object userState) {
      throw new NotSupportedException();
    }

    public bool IsDirectory(string path) {
      throw new NotSupportedException();
    }

    public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Opens a path on the local file system, not inside the archive. Read opens an existing file,
    /// ReadWrite creates or truncates it, and Write creates or truncates it with read/write access
    /// while letting others read; any other value returns null.
    /// </summary>
    public System.IO.Stream Open(string deviceFile, ZALRELIN.Device.FileStreamAccess access, System.IO.FileOptions options) {
      switch (access) {
        case FileStreamAccess.Read:
          return File.OpenRead(deviceFile);
        case FileStreamAccess.ReadWrite:
          return File.Create(deviceFile);
        case FileStreamAccess.Write:
          return File.Open(deviceFile, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
        default:
          return null;
      }
    }

    /// <summary>
    /// Returns a new PathHelper on each access, joining paths by the host's System.IO.Path rules.
    /// </summary>
    public IDevicePath Path {
      get {
        return new PathHelper();
      }
    }

    private class PathHelper : IDevicePath {
      public PathHelper() { }

      public string Combine(string path1, string path2) {
        return System.IO.Path.Combine(path1, path2);
      }

      public char DirectorySeparatorChar {
        get { return System.IO.Path.DirectorySeparatorChar; }
      }
    }

    /// <summary>
    /// The copy task is started before it is returned, so callers get a running task and learn of
    /// completion through the handler.
    /// </summary>
    public IAsyncTask GetFile(string deviceFile, IStreamStorage storage, SyncCompletedHandler completed, object userState) {
      AsyncTask task = new FileSource(deviceFile).CopyToAsync(storage, completed, userState);
      task.Start();       
      return task;
    }

    /// <summary>
    /// Writes the source into a local file at deviceFile; as in GetFile, the task is already
    /// running when returned.
    /// </summary>
    public IAsyncTask PutFile(string deviceFile, IStreamSource source, SyncCompletedHandler completed, object userState) {
      AsyncTask task = source.CopyToAsync(new FileStorage(deviceFile), completed, userState);
      task.Start();
      return task;
    }

    public bool Rename(string ExistingFileName, string newFileName) {
      throw new NotSupportedException();
    }

    public IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState) {
      throw new NotSupportedException();
    }

    #endregion


  }
}
