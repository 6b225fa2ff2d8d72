/*
 * Reads the SQLite message database in a BlackBerry desktop backup and turns its threads,
 * participants, messages and message parts into ThreadRecord and SmsRecord objects. The
 * constructor works out the backup paths and makes the helper and the attachment folder.
 * GetSimThreadList drives everything: it queries the threads and then, for each thread, its
 * contacts and messages. Each message goes through sms2SmsRecord, which reads its parts and passes
 * non-body parts to handleAttach. handleAttach maps device paths with path2path, falls back to
 * Search, and copies or writes files into the attachment folder through pathInAttDir. SimSmsArray
 * only returns data after GetSimThreadList has filled _smsList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZALRELIN.Common.Data;
using System.Data.SQLite;
using System.IO;
using System.Diagnostics;
using System.Data;
using System.Drawing;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace ZALRELIN.Device.BlackBerry
{
    public class SimSmsDB
    {
        /// <summary>
        /// 手机既拔机路径
        /// </summary>
        private string _rootBackupDir;

        /// <summary>
        /// DataFiles路径[WorkingRoot]
        /// </summary>
        private string _DataFilesDir;

        /// <summary>
        /// 附件媒体库和备份主路径[WorkingRoot/EasyCache]
        /// </summary>
        private string _CacheDir;
        /// <summary>
        /// 数据库连接文件
        /// </summary>
        private string _DBPath;
        /// <summary>
        /// 虚拟机上的已构建记录数据库地址
        /// </summary>
        private string _vDBPath;
        /// <summary>
        /// 数据库连接处理器
        /// </summary>
        private SqliteHelper _helper;

        /// <summary>
        /// 数据库名
        /// </summary>
        private const string DB_NAME = "messages.db";

        /// <summary>
        /// Flat list of every converted message across all threads; GetSimThreadList replaces it on
        /// each call that finds the database.
        /// </summary>
        private List<SmsRecord> _smsList;
        /// <summary>
        /// Folder under the data files directory where renamed attachment copies and written text
        /// parts are stored; the constructor sets it.
        /// </summary>
        private string _attDir;

        /// <summary>
        /// 手机拔机路径
        /// </summary>
        /// <param name="rootBackupDir"></param>
        public SimSmsDB(string rootBackupDir)
        {
            // Null or empty roots are rejected before any path is built, because every later path
            // is combined from this value.
            if (string.IsNullOrEmpty(rootBackupDir))
            {
                throw new ArgumentException(AppStrings.DBSmsROOTPATHInvalied);
            }

            _rootBackupDir = rootBackupDir;

            //老版本 BlackBerry Desktop Software <= 2.2
            _DataFilesDir = Path.Combine(rootBackupDir, "WorkingRoot");
            // Older backups keep their data under WorkingRoot. When that folder is absent the
            // newer DataFiles layout is assumed, without checking that it exists.
            if (!Directory.Exists(_DataFilesDir))//判断数据库目录是否存在
            {   //新版本 BlackBerry Desktop Software >= 7.0
                _DataFilesDir = Path.Combine(rootBackupDir, "DataFiles");//DataFiles
            }

            // The relative part uses backslashes. On non-Windows systems these are turned into
            // forward slashes just below.
            _DBPath = Path.Combine(_DataFilesDir, @"Comms\Messages\SQLite Database\messages.db");

            _vDBPath = Path.Combine(_rootBackupDir, "bb10_messages.db");

            // All four stored paths are normalized together so that later Replace and StartsWith
            // checks work on forward slashes outside Windows.
            if (!OSUtils.IsWindows)
            {
                _rootBackupDir = _rootBackupDir.Replace("\\", "/");
                _DataFilesDir = _DataFilesDir.Replace("\\", "/");
                _DBPath = _DBPath.Replace("\\", "/");
                _vDBPath = _vDBPath.Replace("\\", "/");
            }

            // Only the helper is created here. Whether the database file exists is checked later,
            // in GetSimThreadList.
            _helper = new SqliteHelper(_DBPath);

            // _attDir is still null here, and Directory.Exists returns false for null, so this
            // branch always runs. The attachment folder is always set and created.
            if (!Directory.Exists(_attDir))
            {
                _attDir = Path.Combine(_DataFilesDir, "Attachment");
                Directory.CreateDirectory(_attDir);
            }
        }

        #region   /***********SQLs**************/
        /// <summary>
        /// 查询Thread列表附件
        /// </summary>
        private static string ALLTHREADSQL = @"SELECT threads._id, thread_id, account_id, status, subject, senders_name,max(time_stamp),
                                                (select count(*) from messages where messages.thread_id = threads._id) as sms_count, 
                                                (select sum(case status when 1 then 1 else 0 end) from messages where messages.thread_id = threads._id) as sms_unread_count, 
                                                (select max(subject) from messages where messages.thread_id = threads._id) as snippet 
                                               FROM threads join messages on messages.thread_id = threads._id GROUP BY thread_id ORDER BY messages.time_stamp desc ";

        /// <summary>
        /// 查询Contact
        /// </summary>
        private static string CONTACTSQL = @"SELECT rowid as contact_id, thread_id, name, external_ref as address FROM participants Where thread_id = @thread_id";

        /// <summary>
        /// 查询msgs
        /// </summary>
        private static string MSGSQL = @"SELECT _id as id, account_id , folder_id , thread_id, type, subject , time_stamp , status, transmission_status , inbound, senders_name, senders_address, senders_id
                                               FROM messages WHERE thread_id = @thread_id ORDER BY messages.time_stamp desc";

        /// <summary>
        /// 查询
        /// </summary>
        private static string ATTACHSQL = @"SELECT _id as rowId, name, mimetype as type, local_path as path, service_id_path as iconPath,  message_id as msgId, encoding, body_bytes as bodyBytes, attach_index as attIndex
                                               FROM message_parts WHERE message_id = @msg_id";
        #endregion

        /// <summary>
        /// 获取Sim卡短信会话列表
        /// </summary>
        /// <param name="addNullThread">是否添加空线程</param>
        /// <returns>会话列表</returns>
        public List<ThreadRecord> GetSimThreadList(bool addNullThread)
        {
            // Entry point that builds every thread with its contacts and messages; it also refills
            // _smsList as a side effect.
            Trace.WriteLine("GetBB7SimThreadList with _DBPath = ");
            List<ThreadRecord> list = new List<ThreadRecord>();

            // A missing database gives an empty list and leaves _smsList as it was, so SimSmsArray
            // then still returns the previous result or an empty array.
            if (!File.Exists(_DBPath))
            {
                Trace.WriteLine("File not exist is ");
                return list;
            }
            List<ThreadRow> tlist = getThreads();
            _smsList = new List<SmsRecord>();
            foreach (ThreadRow t in tlist)
            {
                ThreadRecord tr = new ThreadRecord();
                // threadId comes from the thread_id column of the joined messages row, which the
                // join makes equal to threads._id.
                tr.Id = t.threadId;
                tr.Time = handleTime(t.timeStamp);

                List<MessageRow> msgList = getMessagesByThreadId(tr.Id);
                tr.MessageCount = msgList.Count;

                List<ContactRow> contactList = getContactsByThreadId(tr.Id);
                List<SmsContactName> contactNameList = new List<SmsContactName>();
                
                // Numbers and DisplayName are built in the same loop, so their order follows the
                // participant query order.
                tr.Numbers = new string[contactList.Count];
                for (int i = 0; i < contactList.Count; ++i)
                {
                    ContactRow contact = contactList[i];
                    SmsContactName contactName = new SmsContactName
                    {
                        ContactId = contact.contactId,
                        ContactName = contact.name,
                        Number = contact.address,
                    };
                    contactNameList.Add(contactName);

                    tr.Numbers[i] = contact.address;
                    // Names are joined with " , " except after the last one. For participants A
                    // and B, DisplayName becomes "A , " and then "A , B".
                    if (i == contactList.Count - 1)
                    {
                        tr.DisplayName += contact.name;
                    }
                    else
                    {
                        tr.DisplayName = tr.DisplayName + contact.name + " , ";
                    }
                    
                }

                // A non-empty senders_name from the thread row replaces the joined participant
                // names entirely.
                if (!string.IsNullOrEmpty(t.name))
                {
                    tr.DisplayName = t.name;
                }
                tr.NameArray = contactNameList.ToArray();

                List<SmsRecord> srList = new List<SmsRecord>();
                //添加Thread[会话]的 Sms[短信]                
                foreach (MessageRow m in msgList)
                {
                    // sms2SmsRecord returns null on any failure; such messages are skipped and
                    // counted nowhere except MessageCount.
                    SmsRecord smsr = sms2SmsRecord(m);
                    if (smsr != null)
                    {
                        if (!smsr.Read)
                        {
                            // A message counts as unread only when Read is false. Read is set from
                            // status in the inbox case of sms2SmsRecord.
                            tr.UnReadCount++;
                        }
                        // Ids is created lazily, so it stays null for a thread whose messages all
                        // failed to convert.
                        if (tr.Ids == null) tr.Ids = new List<int>();
                        tr.Ids.Add(smsr.Id);
                        if (!string.IsNullOrEmpty(smsr.Content))
                        {
                            // Messages arrive newest first, so the snippet ends up holding the
                            // content of the oldest message that has text. Messages with
                            // attachments have Content emptied and do not count.
                            tr.Snippet = smsr.Content;
                        }
                        srList.Add(smsr);
                        _smsList.Add(smsr);
                    }
                }
                tr.Items = srList.ToArray();
                tr.AllRead = tr.UnReadCount == 0;

                // Threads with no converted messages are kept only when addNullThread is true.
                // With false, a thread whose three messages all failed is dropped.
                if (addNullThread || (!addNullThread && srList.Count > 0))
                {
                    list.Add(tr);
                }
            }
            Trace.WriteLine("GetSimThreadList return count is ");
            return list;
        }

        /// <summary>
        /// 返回MessageDao解析保存起来的SmsRecord[]
        /// </summary>
        public SmsRecord[] SimSmsArray
        {
            get
            {
                // An empty array is returned when GetSimThreadList has not run, or returned early,
                // because _smsList is then still null.
                return _smsList == null ? new SmsRecord[0] : _smsList.ToArray();
            }
        }

        #region  /***********转换Sms相关method**************/
        /// <summary>
        /// Builds one SmsRecord from a message row and its parts. Text body parts go into Content
        /// and every other part goes through handleAttach.
        /// </summary>
        private SmsRecord sms2SmsRecord(MessageRow md)
        {
            try
            {
                SmsRecord sr = new SmsRecord();
                sr.Id = md.id;
                sr.Time = handleTime(md.timeStamp);
                sr.Locked = false;
                if(!string.IsNullOrEmpty(md.sendersAddress))
                {
                    sr.Number = md.sendersAddress;
                }
                sr.ContactId = md.sendersId.ToString();
                // Only these two type strings set SmsType here. A message without attachments is
                // forced to SMS further down anyway.
                switch (md.type)
                {
                    case "message/rfc822":
                        sr.SmsType = SmsType.SMS;
                        break;
                    case "message/sms-delivery-report":
                        sr.SmsType = SmsType.MMS;
                        break;
                    default:
                        break;
                }
                sr.ThreadId = md.threadId;
                List<AttachmentRow> aList = getAttachsByMsgId(md.id);
                List<BB10SmsAttachRecord> arlist = new List<BB10SmsAttachRecord>();
                foreach (AttachmentRow attach in aList)
                {
                    // A plain-text part with no local file and index 0 is treated as body text.
                    // Other text parts, for example with index 1, are handled as attachments.
                    if (attach.type == "text/plain" && string.IsNullOrEmpty(attach.path) && attach.attIndex == 0)
                    {
                        // Several body parts are joined with CRLF. Parts "Hi" and "there" give
                        // "Hi\r\nthere".
                        if (!string.IsNullOrEmpty(sr.Content)) { sr.Content += "\r\n"; }
                        sr.Content += attach.bodyBytes;
                    }
                    else
                    {
                        BB10SmsAttachRecord asr = handleAttach(attach, sr.Time);
                        if (asr != null)
                        {
                            arlist.Add(asr);
                        }
                    }
                }
                sr.Attachments = arlist.ToArray();
                // With attachments present, the body text moves to Subject and Content is cleared.
                // Without attachments the message is marked as SMS whatever the type switch chose.
                if (sr.Attachments.Length != 0)//把text去掉
                {
                    sr.Subject = sr.Content;
                    sr.Content = string.Empty;
                }
                else
                {
                    sr.SmsType = SmsType.SMS;//文本短信
                }
                // Folder ids 1 to 4 map to inbox, draft, outbox and sent. Any other id leaves
                // SendState untouched.
                switch (md.folderId)
                {
                    //收件箱
                    case 1:
                        sr.SendState = SmsSendState.InBox;
                        // Status 1 means unread, which matches the status-1 unread count in
                        // ALLTHREADSQL. Read is only assigned for inbox messages.
                        sr.Read = (md.status != 1);
                        break;
                    //草稿
                    case 2:
                        sr.SendState = SmsSendState.Draft;//发送状态
                        break;
                    //发件箱
                    case 3:
                        sr.SendState = SmsSendState.Pending;
                        break;
                    //已发送
                    case 4:
                        sr.SendState = SmsSendState.Sent;
                        break;
                }
                return sr;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Err in sms2SmsRecord = " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Turns one message part into an attachment record with a usable local file. It returns
        /// null when no file path could be found or written.
        /// </summary>
        private BB10SmsAttachRecord handleAttach(AttachmentRow attach, DateTime smsTime)
        {
            try
            {
                BB10SmsAttachRecord sr = new BB10SmsAttachRecord();
                sr.AddedTime = sr.ModifiedTime = smsTime;
                // The extension is taken from the part name without its dot. "photo.jpg" gives
                // "jpg", and a name without an extension gives an empty string.
                sr.Extension = Path.GetExtension(attach.name).TrimStart(new char[] { '.' });
                sr.FileName = attach.name;
                sr.Id = attach.rowId;
                sr.MediaType = type2MediaType(attach.type);
                // A MIME type looked up from the extension is preferred; the type stored in the
                // database is used only when the lookup gives nothing.
                sr.MimeType = MimeTypes.MimeTypeByExtension(sr.Extension);
                if (string.IsNullOrEmpty(sr.MimeType))
                {
                    sr.MimeType = attach.type;
                }
                sr.StoreMedium = StoreMedium.Local;
                sr.Title = attach.name;
                sr.Type = attach.type;                
                if (!string.IsNullOrEmpty(attach.path))
                {
                    // path2path returns an empty string for unknown device path styles, which
                    // fails the existence check and falls through to Search.
                    string localPath = path2path(attach.path);
                    if (!string.IsNullOrEmpty(localPath) && File.Exists(localPath))
                    {
                        string storedFileName = Path.GetFileName(localPath);
                        // The backup may store the file under a different name than the part name.
                        // The file is then copied under the part name so that it carries the right
                        // extension.
                        if (storedFileName != attach.name)
                        {
                         
                            if (!string.IsNullOrEmpty(sr.Extension))
                            {//attach.name .jpg  //storedFileName .tmp
                                // pathInAttDir throws when the part name resolves outside the
                                // attachment folder. The outer catch then makes this method return
                                // null.
                                string newPath = pathInAttDir(Path.Combine(_attDir, attach.name));
                                // File.Copy with overwrite true replaces any file of the same name
                                // already in the attachment folder.
                                File.Copy(localPath, newPath, true);
                                sr.Path = newPath;   
                            }
                            else  
                            {
                                sr.Path = localPath;
                            }                                
                        }
                        else
                        {
                            sr.Path = localPath;//新方式获取附件路径localPath[DataFiles/Comms/Messages/stream/mms/001/002]
                        }                            
                        FileInfo f = new FileInfo(sr.Path);
                        sr.Size = f.Length;
                    }
                    else
                    {
                        Trace.WriteLine("File not found attach path is " + attach.path);
                        // Search only looks below an mms folder in the mapped path. Other paths
                        // return null here and leave sr.Path empty.
                        FileInfo f = Search(localPath, sr.Title, sr.Extension);
                        if (f != null)
                        {
                            sr.Path = f.FullName;//Search()[DataFiles/Comms/Messages/stream/mms/001/002]
                            sr.Size = f.Length;
                        }
                        else
                        {
                            Trace.WriteLine("Search File not found attach path is " + attach.path);
                        }
                    }
                }
                // Text parts without a file, such as calendar or text bodies at a non-zero index,
                // have their body written out as a file. text/x-vCalendar maps to Calendar, not
                // Text, so it does not enter this branch.
                if (string.IsNullOrEmpty(attach.path) && sr.MediaType == MediaType.Text)//彩信vCalendar text_message
                {
                    //写vCalendar或text_message信息。
                    try
                    {
                        // The body string is encoded with the system default encoding before
                        // writing.
                        Byte[] bytes = System.Text.Encoding.Default.GetBytes(attach.bodyBytes);
                        String newPath = Path.Combine(_attDir, attach.name);
                        // The check is case-sensitive and drops the last four characters.
                        // "note.txt" becomes "note", and the title, file name and now-empty
                        // extension are updated to match.
                        if (attach.name.EndsWith(".vcs")||attach.name.EndsWith(".txt"))
                        {
                            newPath = newPath.Substring(0, newPath.Length - 4);
                            string name = attach.name;
                            attach.name = name.Substring(0, name.Length - 4);
                            sr.Title = attach.name;
                            sr.Extension = Path.GetExtension(attach.name).TrimStart(new char[] { '.' });
                            sr.FileName = attach.name;
                        }
                        newPath = pathInAttDir(newPath);
                        using (FileStream fs = new FileStream(newPath, FileMode.Create, FileAccess.ReadWrite))
                        {
                            fs.Write(bytes, 0, bytes.Length);
                            fs.Close();
                        }
                        FileInfo f = new FileInfo(newPath);
                        sr.Path = f.FullName;
                        sr.Size = f.Length;
                    }
                    catch { }
                }
                // When the name has no extension, one is borrowed from the resolved file. Name
                // "photo" with path ".../002.jpg" gives extension "jpg" and file name "photo.jpg".
                if (string.IsNullOrEmpty(sr.Extension))
                {
                    if (!string.IsNullOrEmpty(sr.Path))
                    {
                        sr.Extension = Path.GetExtension(sr.Path).TrimStart(new char[] { '.' });
                        if (!string.IsNullOrEmpty(sr.Extension))
                        {
                            sr.FileName = sr.Title = attach.name + "." + sr.Extension;
                        }
                    }
                }
                sr.Thumbnail = null;
                // A part without a resolved path is dropped, so sms2SmsRecord does not add it.
                if (string.IsNullOrEmpty(sr.Path))
                {
                    return null;
                }
                return sr;
            }
            catch (Exception e)
            {
                Trace.WriteLine("Err in handleAttach() = " + e.Message);
            }
            return null;
        }

        /// <summary>
        /// Resolves the full path and requires it to sit inside the attachment folder. The trailing
        /// separator on the base stops a sibling such as "Attachment2" from matching. Case is
        /// ignored only on Windows. The method returns the path it was given, not the resolved one.
        /// </summary>
        private string pathInAttDir(string path)
        {
            string baseDir = Path.GetFullPath(_attDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            StringComparison cmp = OSUtils.IsWindows ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if (!full.StartsWith(baseDir, cmp))
            {
                throw new IOException("Attachment path is outside the attachment folder: " + path);
            }
            return path;
        }

        /// <summary>
        /// Fallback used when a mapped attachment file is missing. It searches every file under the
        /// folder just below "mms" for a name containing the title.
        /// </summary>
        private FileInfo Search(string path, string title, string ext)
        {
            path = path.Replace('\\', '/');
            if (!path.Contains(@"/mms"))
            {
                return null;

            }
            // Returns null when no ancestor ends with "/mms". Directory.Exists then returns false
            // and nothing is searched.
            string rootPath = GetRootPath(path);
            FileInfo find = null;
            if (Directory.Exists(rootPath))
            {
                DirectoryInfo di = new DirectoryInfo(rootPath);
                FileInfo[] allFiles = di.GetFiles(@"*.*", SearchOption.AllDirectories);
                // The first pass compares the names as they are. A second pass re-decodes each
                // name before comparing, and runs only when the first pass finds nothing.
                find = Search(allFiles, title, ext, false);
                if (find == null)
                {
                    find = Search(allFiles, title, ext, true);
                }
                
            }
            return find;
        }

        /// <summary>
        /// Walks up parent directories until the parent ends with "/mms" and returns the child at
        /// that level. ".../mms/001/002/a.jpg" gives ".../mms/001". It returns null at the
        /// filesystem root.
        /// </summary>
        private string GetRootPath(string path)
        {//mms文件           
            string dn = Path.GetDirectoryName(path);
            if (dn == null)
            {
                return null;
            }
            dn = dn.Replace('\\', '/');
            if (dn.ToLower().EndsWith(@"/mms"))
            {
                return path;
            }
            return GetRootPath(dn);
        }

        /// <summary>
        /// Picks the largest file whose extension matches and whose name contains the title. Given
        /// two matches of 10 and 40 bytes, the 40-byte file wins. Exceptions stop the scan and
        /// return the best match found so far.
        /// </summary>
        private FileInfo Search(FileInfo[] finfo, string title, string ext, bool redecodeName)
        {
            FileInfo fi = null;
            try
            {
                foreach (FileInfo f in finfo)
                {
                    // An empty extension skips the extension filter, so any file type can match on
                    // the title alone.
                    if (!string.IsNullOrEmpty(ext))
                    {
                        // FileInfo.Extension keeps its leading dot while ext has it trimmed, so
                        // the dot is trimmed before comparing.
                        if (f.Extension.TrimStart('.').ToLower() != ext.ToLower())
                        {
                            continue;
                        }
                    }
                    string nameinfo = f.Name;
                    if (redecodeName)
                    {
                        // Reinterprets the name's default-encoding bytes as UTF-8, so a name
                        // stored with the wrong encoding can still match the title.
                        Byte[] h = System.Text.Encoding.Default.GetBytes(nameinfo);
                        nameinfo = System.Text.Encoding.UTF8.GetString(h);
                    }
                    if(nameinfo.Contains(title))
                    {                        
                        if (fi == null)
                        {
                            fi = f;
                        }
                        else if (fi.Length < f.Length)
                        {
                            fi = f;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Search FileInfo err = " + e.Message);
            }
            return fi;
        }
        /// <summary>
        /// The image, video and audio checks are case-insensitive substring tests, applied in that
        /// order. The text and calendar types must match exactly, including case.
        /// </summary>
        private MediaType type2MediaType(string mimeType)
        {
            if(string.IsNullOrEmpty(mimeType))
            {
                return MediaType.Unknown;
            }
            if (mimeType.ToLower().Contains(MIMEType.IMAGE))
            {
                return MediaType.Image;
            }
            if (mimeType.ToLower().Contains(MIMEType.VIDEO))
            {
                return MediaType.Video;
            }
            if (mimeType.ToLower().Contains(MIMEType.AUDIO))
            {
                return MediaType.Audio;
            }
            switch (mimeType)
            {
                case "text/plain":
                    return MediaType.Text;
                case "text/x-vCalendar":
                    return MediaType.Calendar;
            }
            return MediaType.Unknown;
        }
        #endregion

        /// <summary>
        /// 获取附件路径的映射
        /// </summary>
        /// <param name="attachPath"></param>
        /// <returns></returns> 
        private string path2path(string attachPath)
        {
            // Maps a path on the device to a path inside the backup, returning an empty string for
            // unrecognized styles. Exceptions are logged and whatever was built so far is
            // returned.
            string attFile = string.Empty;
            try
            {
                if (attachPath.StartsWith(@"/accounts/1000/db/./150/mms"))
                {//从数据库里得到的附件的索引路径
                    string fileName = Path.GetFileName(attachPath);
                    // Only the first segment after the database prefix is kept.
                    // "/accounts/1000/db/./150/mms/001/a.jpg" gives "mms", so the lookup starts at
                    // vDbRoot/mms with file name "a.jpg".
                    string mmsFolder = attachPath.Replace(@"/accounts/1000/db/./150/", string.Empty);
                    mmsFolder = mmsFolder.Substring(0, mmsFolder.IndexOf("/"));
                    attFile = Path.Combine(_rootBackupDir, @"vDbRoot");
                    attFile = Path.Combine(attFile, mmsFolder);
                    if (!OSUtils.IsWindows)
                    {
                        attFile = attFile.Replace('\\', '/');
                    }
                    else
                    {
                        attFile = attFile.Replace('/', '\\');
                    }
                    attFile = BlackBerry10Utils.FindFile(attFile, fileName);
                }
                else if (attachPath.StartsWith(@"/accounts/1000/shared"))
                {//此路径下的为打开的共享文件
                    // Shared-storage paths are placed under the data files folder.
                    // "/accounts/1000/shared/camera/x.jpg" becomes "camera/x.jpg" under
                    // _DataFilesDir.
                    attFile = attachPath.Replace(@"/accounts/1000/shared", string.Empty).TrimStart('/');
                    attFile = Path.Combine(_DataFilesDir, attFile);
                }
                else if (attachPath.StartsWith(@"/accounts/1000/removable"))
                {//此路径下的为打开的共享文件
                    attFile = attachPath.Replace(@"/accounts/1000/removable", string.Empty).TrimStart('/');
                    attFile = Path.Combine(_DataFilesDir, attFile);
                }
                else
                {
                    Trace.WriteLine("path2path path is new style attachPath = " + attachPath);
                }
                // Separators are normalized to the running platform so that File.Exists and Path
                // calls in handleAttach see one consistent style.
                if (!OSUtils.IsWindows)
                {
                    attFile = attFile.Replace('\\', '/');
                }
                else
                {
                    attFile = attFile.Replace('/', '\\');
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("path2path err = " + e.Message);
            }
            return attFile;
        }

        /// <summary>
        /// 处理接收的时间
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private DateTime handleTime(long time)
        {
            //从BB7.0后 备份的时间的ticks已经是当前时钟的时间 [无需进行DateTime UTC添8小时 又转本地时间的操作]
            return TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).AddMilliseconds(time);
        }

        #region /***********数据库存 取操作***********/
        /// <summary>
        /// Each query goes through the helper, which returns typed row lists. Message and contact
        /// queries are run once per thread and the attachment query once per message.
        /// </summary>
        private List<ThreadRow> getThreads()
        {
            return _helper.ExecuteDataList<ThreadRow>(ALLTHREADSQL);
        }
        /// <summary>
        /// 获取聊天记录详细信息
        /// </summary>
        /// <param name="msgId"></param>
        /// <returns></returns>
        private List<AttachmentRow> getAttachsByMsgId(int msgId)
        {
            // The message id is bound as a parameter, so the part query runs once for each
            // converted message.
            return _helper.ExecuteDataList<AttachmentRow>(ATTACHSQL, new SQLiteParameter("@msg_id", msgId));

        }
        /// <summary>
        /// 获取短信详细信息
        /// </summary>
        /// <param name="threadId"></param>
        /// <returns></returns>
        private List<MessageRow> getMessagesByThreadId(int threadId)
        {
            return _helper.ExecuteDataList<MessageRow>(MSGSQL, new SQLiteParameter("@thread_id", threadId));
        }
        /// <summary>
        /// 获取会话人信息
        /// </summary>
        /// <param name="threadId"></param>
        /// <returns></returns>
        private List<ContactRow> getContactsByThreadId(int threadId)
        {
            return _helper.ExecuteDataList<ContactRow>(CONTACTSQL, new SQLiteParameter("@thread_id", threadId));
        }
        #endregion


        /**********Data类型************/
        private class AttachmentRow
        {
            /// <summary>
            /// The field names match the column aliases chosen in ATTACHSQL. A -1 or empty value is
            /// what stays when a column gives nothing.
            /// </summary>
            public int rowId = -1;
            public string name = string.Empty;
            public string type = string.Empty;
            public string path = string.Empty;
            public string iconPath = string.Empty;
            public int msgId = -1;
            public string encoding = string.Empty;
            public string bodyBytes = string.Empty;
            public int attIndex = -1;
        }

        private class ContactRow
        {
            /// <summary>
            /// The XmlAttribute names match the column names or aliases selected in CONTACTSQL.
            /// </summary>
            [System.Xml.Serialization.XmlAttribute("contact_id")] public int contactId = -1;
            [System.Xml.Serialization.XmlAttribute("thread_id")] public int threadId = -1;
            public string name = string.Empty;
            public string address = string.Empty;
        }

        private class ThreadRow
        {
            /// <summary>
            /// These attribute names match ALLTHREADSQL's columns, including the unaliased
            /// "max(time_stamp)" column that holds the newest message time.
            /// </summary>
            [System.Xml.Serialization.XmlAttribute("thread_id")] public int threadId = -1;
            [System.Xml.Serialization.XmlAttribute("account_id")] public int accountId = -1;
            public int status = -1;
            public string subject = string.Empty;
            [System.Xml.Serialization.XmlAttribute("senders_name")] public string name = string.Empty;
            /// <summary>
            /// The newest message time in milliseconds. handleTime adds it to the Unix epoch after
            /// turning the epoch into local time, so 1000 gives one second after that point.
            /// </summary>
            [System.Xml.Serialization.XmlAttribute("max(time_stamp)")] public long timeStamp = -1;
        }

        private class MessageRow
        {
            /// <summary>
            /// The field names and attribute names match the columns and aliases selected in
            /// MSGSQL. folderId and status drive the send state and read flag.
            /// </summary>
            public int id = -1;
            public string type = string.Empty;
            [System.Xml.Serialization.XmlAttribute("account_id")] public int accountId = -1;
            [System.Xml.Serialization.XmlAttribute("folder_id")] public int folderId = -1;
            [System.Xml.Serialization.XmlAttribute("thread_id")] public int threadId = -1;
            public string subject = string.Empty;
            [System.Xml.Serialization.XmlAttribute("time_stamp")] public long timeStamp = -1;
            public int status = -1;
            [System.Xml.Serialization.XmlAttribute("transmission_status")] public int transmissionStatus = -1;
            public int inbound = -1;
            [System.Xml.Serialization.XmlAttribute("senders_name")] public string sendersName = string.Empty;
            [System.Xml.Serialization.XmlAttribute("senders_address")] public string sendersAddress = string.Empty;
            [System.Xml.Serialization.XmlAttribute("senders_id")] public int sendersId = -1;
        }


    }

}
