/*
 * Reads a zipped phone backup and serves its contacts, call logs, messages, attachments and
 * contact groups as typed record arrays, behind the device file-manager interface. The constructor
 * opens the archive and scans every entry. The index entry fills the category list, which maps
 * each category description to a numbered data file under "res/". ReadRecords<T> picks a category
 * by the name of T, finds its entry, and has LoadData parse the file header into the shared
 * buffer, offset and headerText fields. A per-type reader then walks the records from that offset.
 * Of the file operations, only Open, Path, GetFile and PutFile do work, and they act on local
 * paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Drawing;
using Newtonsoft.Json;
using ZALRELIN.Device;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml;
using System.Diagnostics;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync
{
    
/// <summary>
/// Apart from the constructor's scan, all archive state is read inside ReadRecords under syncRoot,
/// and CloseArchive releases the zip.
/// </summary>
internal class BackupFileManager : IFileManager
    {
        /// <summary>
        /// Local path of the backup zip, opened once by OpenArchive.
        /// </summary>
        string archivePath;
        /// <summary>
        /// Read position in buffer: LoadData sets it just past the header, and each parser call
        /// returns the next position.
        /// </summary>
        int offset;
        /// <summary>
        /// Bytes of the data file loaded most recently, replaced by each LoadData call.
        /// </summary>
        byte[] buffer;
        /// <summary>
        /// Stays null if the ZipFile constructor throws or after CloseArchive, and ReadRecords then
        /// returns an empty array.
        /// </summary>
        ZipFile zipFile;
        /// <summary>
        /// Holds the text of the last header field read by LoadData, and is passed to every reader
        /// built for that file.
        /// </summary>
        string headerText = string.Empty;
        /// <summary>
        /// One entry per item under the index's categoryStatistics element, giving each category's
        /// UID, data count and description; FindEntry searches it by description.
        /// </summary>
        IList<SyncItemInfo> categories
            = new List<SyncItemInfo>();
        /// <summary>
        /// Every zip entry seen during the constructor's scan, kept so FindEntry can look up a name
        /// without enumerating the zip again.
        /// </summary>
        IList<ZipEntry> entries = new List<ZipEntry>();
        /// <summary>
        /// Its ContactManager's group list is rebuilt after contacts are read.
        /// </summary>
        MtpDevice device;
        /// <summary>
        /// Distinct contact groups found across all contact reads, matched by name; only the
        /// ContactRecord branch adds to it.
        /// </summary>
        List<ContactGroupRecord> groups = new List<ContactGroupRecord>();
        /// <summary>
        /// Last group id handed out; ids start at 1 and keep counting across calls, so a group
        /// keeps the id it first received.
        /// </summary>
        int nextGroupId;
        /// <summary>
        /// Serializes ReadRecords calls, since they all reuse buffer, offset and headerText.
        /// </summary>
        object syncRoot = new object();
        /// <summary>
        /// Set once the index has a "remark" element; while it is true, ReadRecords returns
        /// nothing.
        /// </summary>
        bool hasSettings;

        /// <summary>
        /// Opening happens here, so the category list and entry list are ready as soon as the
        /// object exists; open failures are only traced.
        /// </summary>
        public BackupFileManager(MtpDevice device, string archivePath)
        {
            this.device = device;
            this.archivePath = archivePath;
            OpenArchive();
        }


        public bool HasSettings
        {
            get { return hasSettings; }
        }

        /// <summary>
        /// Any exception ends the scan at that point and is only traced. Entries and categories
        /// then keep whatever was collected before it, and zipFile keeps its value, which is null
        /// only if the constructor itself failed.
        /// </summary>
        private void OpenArchive()
        {
            try
            {
                zipFile
                    = new ZipFile(archivePath);
                // Entries are checked by exact name, so "sms.dat" and "ii_en.dat" are read only at
                // the archive root, while the numbered data files are read later and on demand.
                foreach (ZipEntry entry in zipFile)
                {
                    entries.Add(entry);
                    switch (entry.Name)
                    {
                        case "sms.dat":
                            {
                                ReadMessageFile(zipFile.GetInputStream(entry));
                                break;
                            }
                        case "ii_en.dat":
                            {
                                ReadIndex(zipFile.GetInputStream(entry));
                                break;
                            }
                    }
                }
            }
            catch (Exception xe)
            {
                System.Diagnostics.Trace.WriteLine(xe.Message);
            }

        }

        /// <summary>
        /// Every record branch in ReadRecords calls this before parsing, and the readers then start
        /// at the offset it leaves. The fixed header takes 42 bytes: 37 bytes of text, then single
        /// bytes at 37 and 38, a two-byte field count at 39–40, and one more byte at 41.
        /// </summary>
        private void LoadData(Stream sourceStream)
        {
            // The whole entry is read into the shared buffer, and offset is reset, so each
            // LoadData discards the previous file's bytes and position.
            // A deflated entry's stream has no length and may return less than asked, so the
            // entry is read to its end.
            buffer = ReadToEnd(sourceStream);
            // A shorter file can't hold the fixed header, so it is rejected before any index is
            // read; the exception reaches ReadRecords' caller.
            if (buffer.Length < 42)
            {
                throw new InvalidDataException("Backup data file header is incomplete.");
            }
            string header = Encoding.UTF8.GetString(buffer, 0, 37);
            string version = Encoding.UTF8.GetString(buffer, 37, 1);
            byte ch = buffer[38];
            // The field count is stored big-endian, while each field length read below is taken
            // in the machine's order as BitConverter returns it.
            short fieldCount = System.Net.IPAddress.NetworkToHostOrder(
                BitConverter.ToInt16(buffer, 39));
            string random = Encoding.UTF8.GetString(buffer, 41, 1);
            // Variable-length fields start right after the fixed 42 bytes.
            offset = 42;
            // For example, count bytes 00 03 give 3 fields, each checked against the bytes left; a
            // zero or negative count skips the loop and leaves headerText as it was.
            for (int i = 0; i < fieldCount; i++)
            {
                if (offset + 2 > buffer.Length)
                {
                    throw new InvalidDataException("Backup data file header is incomplete.");
                }
                // Each field is a two-byte length that counts a trailing byte; with a length of 5 the
                // text is 4 bytes and offset moves 5.
                short fieldLength = BitConverter.ToInt16(buffer, offset);
                offset += 2;
                // A length below 1 would give a negative text length, and one past the end would
                // read outside the buffer, so either one stops the load.
                if (fieldLength < 1 || fieldLength > buffer.Length - offset)
                {
                    throw new InvalidDataException("Backup data file header is malformed.");
                }
                headerText = Encoding.UTF8.GetString(buffer, offset, fieldLength - 1);
                offset += fieldLength;
            }
            // The entry stream is closed here, after its bytes are copied to buffer, because each
            // call opens a new stream from the zip.
            sourceStream.Flush();
            sourceStream.Close();
        }

        /// <summary>
        /// The text is decoded and the stream closed, but nothing is stored in any field.
        /// </summary>
        private void ReadMessageFile(Stream sourceStream)
        {
            byte[] data = ReadToEnd(sourceStream);
            string txt = Encoding.UTF8.GetString(data);
            sourceStream.Flush();
            sourceStream.Close();
        }

        /// <summary>
        /// CopyTo reads until the source reports its end, so streams with no known length are read
        /// in full.
        /// </summary>
        private static byte[] ReadToEnd(Stream sourceStream)
        {
            MemoryStream data = new MemoryStream();
            sourceStream.CopyTo(data);
            return data.ToArray();
        }

        /// <summary>
        /// Only two results outlive this method: hasSettings and, through ReadCategories, the
        /// category list. With XmlResolver null, the document's external references are not
        /// fetched.
        /// </summary>
        private void ReadIndex(Stream sourceStream)
        {
            XmlDocument xml = new XmlDocument();
            xml.XmlResolver = null;
            xml.Load(sourceStream);
            XmlElement root = xml.DocumentElement;

            string version = string.Empty;
            string dateTime = string.Empty;
            string tag = string.Empty;
            string keys = string.Empty;

            string storagePath = string.Empty;
            string transferPath = string.Empty;
            string deviceName = string.Empty;

            string photoIndex = string.Empty;
            // Casting each child to XmlElement throws on any other node type, such as a comment,
            // and that aborts the archive scan in OpenArchive.
            foreach (XmlElement ele in root.ChildNodes)
            {
                switch (ele.Name)
                {
                    case "Protocol":
                        version = ele.InnerText;
                        break;
                    case "WPDap":
                        // A missing attribute makes the indexer return null and .Value throw, so
                        // an incomplete element ends the whole scan.
                        dateTime = ele.Attributes["dateTime"].Value;
                        tag = ele.Attributes["tag"].Value;
                        keys = ele.Attributes["keys"].Value;
                        break;
                    case "Pc":
                        storagePath = ele.Attributes["StoragePath"].Value;
                        transferPath = ele.Attributes["TransferPath"].Value;
                        // Device name and info come from the first child of the Pc element, not
                        // from the element itself.
                        deviceName = ele.FirstChild.Attributes["Name"].Value;
                        photoIndex = ele.FirstChild.Attributes["Info"].Value;
                        break;
                    case "categoryStatistics":
                        ReadCategories(ele);
                        break;
                    // This element marks the backup as a settings backup, which makes ReadRecords
                    // return empty arrays.
                    case "remark":
                        hasSettings = true;
                        deviceName = ele.Attributes["Name"].Value;
                        photoIndex = ele.Attributes["Info"].Value;
                        dateTime = ele.Attributes["dateTime"].Value;
                        break;
                    default:
                        break;
                }
            }
            sourceStream.Flush();
            sourceStream.Close();
        }

        /// <summary>
        /// Clearing first means a second statistics element replaces the list rather than adding to
        /// it.
        /// </summary>
        private void ReadCategories(XmlElement ele)
        {
            categories.Clear();
            // Categories are read from the children of the first child only, with the element's
            // text as the description that FindEntry matches.
            XmlNode items = ele.FirstChild;
            foreach (XmlElement item in items.ChildNodes)
            {
                SyncItemInfo record = new SyncItemInfo();
                record.UID = item.Attributes["UID"].Value;
                record.DataCount = item.Attributes["DataCount"].Value;
                record.Description = item.InnerText;
                categories.Add(record);
            }
        }

        /// <summary>
        /// Maps a category description to its data entry. For example, UID "007" gives 7 and so
        /// "res/7.dat". The first category whose description matches wins, and a UID or count that
        /// isn't an integer makes int.Parse throw.
        /// </summary>
        private ZipEntry FindEntry(string description, out int count)
        {
            string filename = string.Empty;
            count = 0;
            SyncItemInfo info;
            foreach (SyncItemInfo record in categories)
            {
                info = record;
                if (info.Description == description)
                {
                    switch (info.UID)
                    {
                        default:
                            filename = int.Parse(info.UID) + ".dat";
                            count = int.Parse(info.DataCount);
                            break;
                    }
                    break;
                }
            }
            ZipEntry zipEntry = null;
            // When no category matches, the name searched is just "res/".
            filename = "res/" + filename;
            foreach (ZipEntry entry in entries)
            {
                if (entry.Name == filename)
                {
                    zipEntry = entry;
                    break;
                }
            }
            return zipEntry;
        }

        /// <summary>
        /// The name of T picks the branch, and an unknown type gives an empty array. Each branch
        /// loops while more than 14 bytes remain after offset. With 100 bytes, offset 84 leaves 15
        /// and parses on, while 85 leaves 14 and stops. Whenever a parse fails to move offset
        /// forward, the branch stops, so a stuck parser can't loop forever.
        /// </summary>
        public T[] ReadRecords<T>() where T : class
        {
            if (hasSettings || zipFile == null)
            {
                return new T[] { };
            }
            lock (syncRoot)
            {
                List<T> list = new List<T>();
                var typeName = typeof(T).Name;
                Trace.WriteLine("GetAll<WindowsPhone.cd0f08f02ddf51a8d0963d8c918f821f>");
                switch (typeName)
                {
                    // Records from both call-log categories go into one list, the first category's
                    // records first.
                    case "CalllogRecord":
                        {
                            int dataCount;
                            ZipEntry entry = FindEntry("通话记录(已拨/已接/未接/拒听)", out dataCount);
                            if (entry != null)
                            {
                                LoadData(zipFile.GetInputStream(entry));
                                while (offset < buffer.Length - 1
                                   && buffer.Length - offset - 1 > 13)
                                {
                                    // A new reader is built for every record, each one given the
                                    // same header text.
                                    CallLogReader<CalllogRecord> reader =
                                        new CallLogReader<CalllogRecord>(headerText);
                                    int recordStart = offset;
                                    offset
                                       = reader.ParseRecord(buffer, offset);
                                    // A record with no number is parsed past but not returned.
                                    if (!string.IsNullOrEmpty(reader.Record.Number))
                                    {
                                        list.Add(reader.Record as T);
                                    }
                                    if (offset <= recordStart)
                                    {
                                        break;
                                    }
                                }
                            }
                            entry = FindEntry("最近通话(已拨/已接/未接)", out dataCount);
                            if (entry != null)
                            {
                                LoadData(zipFile.GetInputStream(entry));
                                while (offset < buffer.Length - 1
                                   && buffer.Length - offset - 1 > 13)
                                {
                                    CallLogFallbackReader<CalllogRecord> reader =
                                        new CallLogFallbackReader<CalllogRecord>(headerText);
                                    int recordStart = offset;
                                    // Parse errors in this category are dropped. When one happens,
                                    // offset stays put and the check below ends the loop.
                                    try
                                    {
                                        offset
                                          = reader.ParseRecord(buffer, offset);
                                    }
                                    catch
                                    {
                                    }
                                    if (!string.IsNullOrEmpty(reader.Record.Number))
                                    {
                                        list.Add(reader.Record as T);
                                    }
                                    if (offset <= recordStart)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    // Lists the groups gathered by earlier contact reads, so this is empty until
                    // ReadRecords<ContactRecord> has run.
                    case "ContactGroupRecord":
                        foreach (ContactGroupRecord groupRecord in groups)
                        {
                            list.Add(groupRecord as T);
                        }
                        break;
                    case "ContactRecord":
                        {
                            int dataCount;
                            ZipEntry entry = FindEntry("联系人(包括所有联系人信息)", out dataCount);
                            if (entry != null)
                            {
                                LoadData(zipFile.GetInputStream(entry));
                                while (offset < buffer.Length - 1
                                   && buffer.Length - offset - 1 > 13)
                                {
                                    VCardContactReader<ContactStore> reader =
                                        new VCardContactReader<ContactStore>(headerText);
                                    int recordStart = offset;
                                    offset
                                       = reader.ParseRecord(buffer, offset);
                                    // A null record is skipped but its bytes still count, since
                                    // offset has already moved.
                                    if (reader.Record != null)
                                    {
                                        List<ContactRecord.GroupPropertyRecord> groupRefs = new List<ContactRecord.GroupPropertyRecord>();
                                        int groupId = 0;
                                        // Groups are matched by name, not by id. For example, if
                                        // contacts name "Work" then "Family" then "Work", the ids
                                        // are 1, 2 and 1 again, counting on from nextGroupId.
                                        foreach (var g in reader.Record.ContactGroups)
                                        {
                                            bool exists = false;
                                            foreach (var knownGroup in groups)
                                            {
                                                if (knownGroup.Name == g.Name)
                                                {
                                                    exists = true;
                                                    groupId = knownGroup.Id;
                                                    break;
                                                }
                                            }
                                            if (!exists)
                                            {
                                                g.Id = ++nextGroupId;
                                                groups.Add(g);
                                                groupId = g.Id;
                                            }
                                            groupRefs.Add(new ContactRecord.GroupPropertyRecord
                                            {
                                                GroupId = groupId
                                            });
                                        }
                                        // The contact holds only group ids, so the group objects
                                        // are kept in groups.
                                        reader.Record.Contact.Groups = groupRefs.ToArray();
                                        list.Add(reader.Record.Contact as T);
                                    }
                                    if (offset <= recordStart)
                                    {
                                        break;
                                    }
                                }
                            }
                            // The device's group list is rebuilt from every group known so far,
                            // including those from earlier calls, and each group is added before
                            // AcceptChanges is called on it.
                            device.ContactManager.Groups.Clear();
                            foreach (var groupRecord in groups)
                            {
                                var contactGroup = new ContactGroup(device.ContactManager as ContactManager, groupRecord);
                                device.ContactManager.Groups.Add(contactGroup);
                                contactGroup.AcceptChanges();
                            }
                        }
                        break;
                    case "MsgThreadRecord":
                        {
                            int dataCount;
                            IList<MessageState> messages = new List<MessageState>();
                            ZipEntry entry = FindEntry("短信(包括所有短信信息)", out dataCount);
                            if (entry != null)
                            {
                                LoadData(zipFile.GetInputStream(entry));
                                while (offset < buffer.Length - 1
                                   && buffer.Length - offset - 1 > 13)
                                {
                                    SmsMessageParser<MessageState> reader =
                                        new SmsMessageParser<MessageState>(headerText);
                                    int recordStart = offset;
                                    offset
                                       = reader.ParseRecord(buffer, offset);
                                    // Only messages with text content are kept for threading.
                                    if (reader.Record != null)
                                    {
                                        if (!string.IsNullOrEmpty(reader.Record.MessageItem.Content))
                                        {
                                            messages.Add(reader.Record);
                                        }
                                    }
                                    if (offset <= recordStart)
                                    {
                                        break;
                                    }
                                }
                                if (messages.Count > 0)
                                {
                                    // Messages are grouped by SessionId: the first message of a
                                    // session creates its thread, and later ones join that
                                    // thread's item list.
                                    Dictionary<long, MsgThreadRecord> threadsBySession = new Dictionary<long, MsgThreadRecord>();
                                    Dictionary<MsgThreadRecord, List<MsgItemRecord>> threadItems = new Dictionary<MsgThreadRecord, List<MsgItemRecord>>();
                                    foreach (var message in messages)
                                    {
                                        if (threadsBySession.ContainsKey(message.SessionId))
                                        {
                                            threadItems[threadsBySession[message.SessionId]].Add(message.MessageItem);
                                        }
                                        else
                                        {
                                            MsgThreadRecord thread = new MsgThreadRecord();
                                            threadsBySession.Add(message.SessionId, thread);
                                            threadItems.Add(thread, new List<MsgItemRecord>
                                            {
                                                message.MessageItem
                                            });
                                        }
                                    }
                                    // Thread ids are assigned from 1, in the order the dictionary
                                    // is enumerated.
                                    int threadId = 1;
                                    try
                                    {
                                        foreach (var threadEntry in threadItems)
                                        {
                                            List<string> numbers = new List<string>();
                                            List<MsgItemRecord> items = new List<MsgItemRecord>();
                                            foreach (var item in threadEntry.Value)
                                            {
                                                if (!string.IsNullOrEmpty(item.Number))
                                                {
                                                    // A comma-separated number splits into one item copy
                                                    // per recipient, while the thread's number list
                                                    // stays free of repeats. For example, messages
                                                    // "100,200" and "100" give numbers 100 and 200,
                                                    // three items, and a MessageCount of 2.
                                                    foreach (string number in item.Number.Split(','))
                                                    {
                                                        if (!numbers.Contains(number))
                                                        {
                                                            numbers.Add(number);
                                                        }
                                                        items.Add(CloneItem(item, number));
                                                    }
                                                }
                                                else
                                                {
                                                    // A message without a number is filed under a fixed
                                                    // placeholder number.
                                                    string unknownNumber = "unknow";
                                                    numbers.Add(unknownNumber);
                                                    items.Add(CloneItem(item, unknownNumber));
                                                }
                                            }
                                            // MessageCount counts the stored messages, before the
                                            // split into per-recipient copies.
                                            threadEntry.Key.MessageCount = threadEntry.Value.Count;
                                            threadEntry.Key.Numbers = numbers.ToArray();
                                            threadEntry.Key.Id = threadId++;
                                            threadEntry.Key.Items = items.ToArray();
                                            // Every thread is returned marked as read, with no
                                            // unread messages.
                                            threadEntry.Key.AllRead = true;
                                            threadEntry.Key.UnReadCount = 0;
                                            list.Add(threadEntry.Key as T);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Trace.WriteLine(ex);
                                    }
                                }
                            }
                        }
                        break;
                    case "AttachmentRecord":
                        {
                            int dataCount;
                            ZipEntry entry = FindEntry("彩信(包括所有彩信信息)", out dataCount);
                            if (entry != null)
                            {
                                LoadData(zipFile.GetInputStream(entry));
                                while (offset < buffer.Length - 1
                                   && buffer.Length - offset - 1 > 13)
                                {
                                    FileAttachmentParser<AttachmentRecord> reader =
                                        new FileAttachmentParser<AttachmentRecord>(headerText);
                                    int recordStart = offset;
                                    offset
                                       = reader.ParseRecord(buffer, offset);
                                    // Each parsed record is added as it is returned, without the
                                    // number or null checks that the other branches use.
                                    list.Add(reader.Record as T);
                                    if (offset <= recordStart)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
                Trace.WriteLine("GetRecords()");
                return list.ToArray();
            }
        }

        /// <summary>
        /// The copy keeps every listed field except Number, which is set to number, the single recipient.
        /// </summary>
        private MsgItemRecord CloneItem(MsgItemRecord item, string number)
        {
            // ThreadId is copied from the source item, not taken from the thread id assigned in
            // ReadRecords.
            MsgItemRecord copy = new MsgItemRecord
            {
                Time = item.Time,
                Number = number,
                SendState = item.SendState,
                Content = item.Content,
                ContactId = item.ContactId,
                ThreadId = item.ThreadId,
                SmsType = item.SmsType
            };
            return copy;
        }

        /// <summary>
        /// Afterwards ReadRecords returns empty arrays, since zipFile is null; calling this again
        /// does nothing.
        /// </summary>
        public void CloseArchive()
        {
            if (zipFile != null)
            {
                zipFile.Close();
                zipFile = null;
            }
        }






        #region IFileManager 成员


        /// <summary>
        /// From here to the end, the operations that throw NotSupportedException are those with no
        /// meaning for a backup archive.
        /// </summary>
        public bool CreateDirectory(string path)
        {
            throw new NotSupportedException();
        }

        public bool Delete(string path)
        {
            throw new NotSupportedException();
        }

        public bool DeleteDirectory(string path, bool recursive)
        {
            throw new NotSupportedException();
        }

        public bool Exists(string path)
        {
            throw new NotSupportedException();
        }

        public long FileSize(string path)
        {
            throw new NotSupportedException();
        }

        public IDeviceFileInfo[] GetDirectories(string path)
        {
            throw new NotSupportedException();
        }

        public IDeviceFileInfo[] GetFileAndDirectories(string path)
        {
            throw new NotSupportedException();
        }

        public IDeviceFileInfo GetFileInfo(string path)
        {
            throw new NotSupportedException();
        }

        public string GetFileMd5(string path)
        {
            throw new NotSupportedException();
        }

        public IDeviceFileInfo[] GetFiles(string path)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask GetThumbnail(IStreamStorage storage, string path, Size resolution, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        public bool IsDirectory(string path)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask MoveFile(string srcFileName, string destFileName, bool copy, SyncCompletedHandler completed, object userState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Paths are local. Write and ReadWrite create or truncate the file, and ReadWrite also
        /// lets other readers share it; any other access value returns null.
        /// </summary>
        public Stream Open(string deviceFile, FileStreamAccess access, FileOptions options)
        {
            switch (access)
            {
                case FileStreamAccess.Read:
                    return System.IO.File.OpenRead(deviceFile);
                case FileStreamAccess.Write:
                    return System.IO.File.Create(deviceFile);
                case FileStreamAccess.ReadWrite:
                    return System.IO.File.Open(deviceFile, FileMode.Create,
                        System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read);
                default:
                    break;
            }
            return null;
        }

        /// <summary>
        /// Each get builds a new DevicePath whose methods use the local file-system rules.
        /// </summary>
        public IDevicePath Path
        {
            get { return new DevicePath(); }
        }

        class DevicePath : IDevicePath
        {
            #region IDevicePath 成员

            public string Combine(string path1, string path2)
            {
                return System.IO.Path.Combine(path1, path2);
            }

            public char DirectorySeparatorChar
            {
                get { return System.IO.Path.DirectorySeparatorChar; }
            }

            #endregion
        }

        /// <summary>
        /// Copies a local file into the storage on a task that is already started when it returns;
        /// completed gets userState.
        /// </summary>
        public IAsyncTask GetFile(string deviceFile, IStreamStorage storage, SyncCompletedHandler completed, object userState)
        {
            FileSource source = new FileSource(deviceFile);
            AsyncTask task = IStreamSourceHelper.CopyToAsync(source, storage, completed, userState);
            task.Start();
            return task;
        }

        /// <summary>
        /// Copies the source into a new local file at deviceFile, on a task that is already started
        /// when it returns.
        /// </summary>
        public IAsyncTask PutFile(string deviceFile, IStreamSource source, SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = IStreamSourceHelper.CopyToAsync(source, new FileStorage(deviceFile), completed, userState);
            task.Start();
            return task;
        }

        public bool Rename(string ExistingFileName, string newFileName)
        {
            throw new NotSupportedException();
        }

        public IAsyncTask Search(string path, string key, SyncCompletedHandler callback, SyncPageReadHandler pageCompleted, object userState)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
