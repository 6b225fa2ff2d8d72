/*
 * Reads BlackBerry Messenger conversations from two SQLite databases in a device backup and turns
 * them into thread records, message records and attachment records. The constructor chooses the
 * folder that holds BBM.db and BlackBerry.db, opens both, and reads the local user id from the
 * mePin table. GetThreads joins two paths: group threads built from the records table of
 * BlackBerry.db, and conversations built from BBM.db. Most lookups pick between a 10.2.1 and a
 * 10.3.1 form of the SQL by m_kind, with Unknow following the 10.2.1 form. Attachment files are
 * found on disk under the root path, and some are copied to a file carrying the attachment's own
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ZALRELIN.Common.Data;
using System.Diagnostics;
using System.Data.SQLite;
using System.Data;

namespace ZALRELIN.Device.BlackBerry
{
    public class BbmDatabase
    {
        /// <summary>
        /// The order matters: m_photo must be settled before the database paths are built from it,
        /// and both helpers must exist before GetAccountId queries m_dbHelper. When BBXMVID is
        /// missing, or the kind is V10_3_1, the BBXMVID_3_1 folder is used without checking that it
        /// exists.
        /// </summary>
        public BbmDatabase(string rootPath, VersionKind kind)
        {
            m_kind = kind;
            // photos location
            m_photo = Path.Combine(rootPath, "BBXMVID");
            if (!Directory.Exists(m_photo))
                m_photo = Path.Combine(rootPath, "BBXMVID");
            if (!Directory.Exists(m_photo) ||kind == VersionKind.V10_3_1)  //9830 10.3.1,sharefile can be create ,but file not .
                m_photo = Path.Combine(rootPath, "BBXMVID_3_1");        //use imagefile of folder.

            m_rootPath = rootPath;
            string dbPath = Path.Combine(m_photo, "BBM.db");
            string dbPath2 = Path.Combine(m_photo, "BlackBerry.db");
            m_dbHelper = new SqliteHelper(dbPath);
            m_dbHelper2 = new SqliteHelper(dbPath2);
            GetAccountId();
        }

        private string m_rootPath;

        private string m_photo;//photo directory 
        /// <summary>
        /// message sourekey
        /// </summary>
        private int m_AccountId = -1;
        SqliteHelper m_dbHelper;
        /// <summary>
        /// conversation database
        /// </summary>
        SqliteHelper m_dbHelper2;
        /// <summary>
        /// Subfolder of m_photo that GetFilePath searches for group attachments in the 10.2.1 and
        /// Unknow layouts.
        /// </summary>
        private const string mc_photos = "photos";
        VersionKind m_kind;
        /// <summary>
        /// Used only by GetRecods against BlackBerry.db and capped at 1000 rows.
        /// </summary>
        private readonly string Sql_allrecord = @"SELECT * FROM records LIMIT 1000";
        #region Sql
        /// <summary>
        /// The join keeps only the packet row whose ordinal equals its lastOrdinal, so MessageCount
        /// is the conversation's last ordinal. A conversation with no matching packet still
        /// appears, but with no ordinal.
        /// </summary>
        static string Sql_Thread = @"SELECT con.asynchronousPackets AS ConversationId
                                        ,con.uri AS UriId
                                        ,con.externalId AS ExternalId
                                        ,con.ownerId AS OwnerId
                                        ,con.isPrivate AS IsPrivate
                                        ,con.invitorId AS InvitorId
                                        ,con.Subject AS Subject
                                        ,con.isConference AS IsConference
                                        ,con.draftMessage AS DraftMessage
                                        ,con.timestamp AS TimeStamp
                                        ,pac.ordinal AS MessageCount
                                        FROM conversations AS con
                                        LEFT JOIN packets AS pac ON con.asynchronousPackets = pac.packetId AND pac.ordinal = pac.lastOrdinal";

        static string Sql_contact_10_2_1 = @"SELECT con.userId AS UserId
                    ,con.name as name
                    ,con.nickName as nickName
                    ,con.email as email
                    ,con.pin AS pin
                    FROM contacts AS con";
        /// <summary>
        /// Starts from contacts, but the WHERE on part.conversationId drops contacts that have no
        /// participant row in that conversation.
        /// </summary>
        static string Sql_participants_10_2_1 = Sql_contact_10_2_1 + @"
                    LEFT JOIN participants AS part ON con.userId = part.userId
                    WHERE part.conversationId = @id";
        static string Sql_msg_base = @"SELECT otr.message AS msgId
                ,otr.packetIndex AS ordinal
                ,otr.packetId AS packetId
                ,otr.conversationId AS threadId
                ,otr.owner AS participantId
                ,otr.incoming AS isInbound
                ,otr.timestamp AS Timestamp
                ,otr.body AS Content
                ,otr.pAttach AS fileAttachId
                ,otr.iAttach AS imgAttachId
                ,otr.inviteType AS Type
                ,otr.inviteState AS State
                FROM v_otr_messages AS otr";
        /// <summary>
        /// All message rows of one conversation, in the order the view returns them.
        /// </summary>
        static string Sql_msg_10_3_1 = Sql_msg_base + @"
                WHERE otr.conversationId = @id";
        /// <summary>
        /// One contact by user id, used for the sender of each 10.2.1 or Unknow message.
        /// </summary>
        static string Sql_participant_10_2_1 = Sql_contact_10_2_1 + @"
                    WHERE con.userId = @id";

        /// <summary>
        /// get attach of a mesaage.
        ///  </summary>
        static string Sql_AttachBase = @"SELECT atc.attachId AS attachId
                                ,atc.messageId AS threadId
                                ,atc.userId AS UserId
                                ,atc.incoming AS Incoming
                                ,atc.state AS State
                                ,atc.Path AS Path
                                ,atc.name AS name
                                ,att.contentType AS ContentType
                                ,att.totalSize AS TotalSize
                                ,att.Description AS Description
                                FROM attachedDrives_current AS atc
                                LEFT JOIN attachments AS att ON atc.attachId = att.attachId";
        /// <summary>
        /// Translates a message's image attachment id into the attachId used by
        /// attachedDrives_current.
        /// </summary>
        static string Sql_Attach_image = @"SELECT attachId  FROM packetMessages WHERE imageAttachId=@id";
        /// <summary>
        /// Filters on message, user and attach id together. GetAttach uses it only when m_kind is
        /// Unknow, and the threadId column here is atc.messageId.
        /// </summary>
        static string Sql_Attach = Sql_AttachBase + @"
                                WHERE atc.messageId = @threadId AND atc.userId = @userId 
                                and atc.attachId = @id";
        static string Sql_Attach_id = Sql_AttachBase + @"
                                WHERE atc.attachId = @id";

        /// <summary>
        /// Starts from participants, so a participant with no contact row is still returned, with
        /// its userId and empty contact columns.
        /// </summary>
        static string Sql_contact_10_3_1 = @"SELECT part.userId AS UserId
                    ,con.name as name
                    ,con.nickName as nickName
                    ,con.email as email
                    ,con.pin AS pin
                    FROM participants AS part
                    LEFT JOIN contacts AS con ON part.userId = con.userId";
        static string Sql_participants_10_3_1 = Sql_contact_10_3_1 + @"
                    WHERE part.conversationId = @id";
        static string Sql_participant_10_3_1 = Sql_contact_10_3_1 + @"
                    WHERE part.userId = @id";
        #endregion


        #region  MyRegion
        /// <summary>
        /// Participant pins of a group: table 104 rows of that group whose pData has bit 32 set.
        /// </summary>
        static string Sql_participants2 = "SELECT pinAuthor FROM records WHERE groupId = @id AND tableId = 104 AND (pData & 32) != 0";

        static string Sql_Thread2 = @"SELECT gr.conversationId AS Id
                    ,re.value AS DisplayName
                    FROM groupProperties AS gr
                    LEFT JOIN propertyRecords AS re ON re.propertyId = gr.conversationId AND re.keyId = @Id
                    WHERE gr.conversationId IN (SELECT groupId FROM groups WHERE ontology = 'dm.implicit.multiperson')"
                    ; // just select conversation.  not including email.

        /// <summary>
        /// Group message rows: table 106 rows of the group whose key contains "dm.c".
        /// </summary>
        static string Sql_message2 = @"SELECT * FROM records WHERE groupId = @id AND tableId = 106 AND key like '%dm.c%'";
        /// <summary>
        /// Counts every table 106 row of the group, without the key filter that Sql_message2
        /// applies.
        /// </summary>
        static string Sql_messageCount2 = "SELECT count(*) FROM records WHERE groupId = @id AND tableId = 106 ";
        #endregion



        /// <summary>
        /// Both paths run whatever m_kind is. Threads from BlackBerry.db come first in the list,
        /// then those from BBM.db.
        /// </summary>
        public List<ThreadRecord> GetThreads()
        {
            List<ThreadRecord> list = new List<ThreadRecord>();
            list.AddRange(Get10_2_1());
            list.AddRange(Get10_3_1());
            return list;
        }

        /// <summary>
        /// For each BBM.db conversation this builds the display name and the participant list,
        /// converts its messages through GetSmsRecord(MessageRow), and appends a draft record when
        /// one exists.
        /// </summary>
        private List<ThreadRecord> Get10_3_1()
        {
            List<ThreadRecord> ls_threads = new List<ThreadRecord>();
            List<ConversationRow> ls_conversation = GetConversations();
            foreach (ConversationRow convRecord in ls_conversation)
            {
                // Only an exact 0 is skipped. The -1 default of MessageCount, left when no value
                // is mapped, does not skip the conversation.
                if (convRecord.MessageCount == 0)
                {
                    continue;
                }
                ThreadRecord tr = new ThreadRecord();
                tr.AllRead = true;
                tr.UnReadCount = 0;
                // Timestamp is selected by Sql_Thread and holds the conversation time in seconds.
                tr.Time = ConvertTime(convRecord.Timestamp, false);
                tr.Id = convRecord.ConversationId;
                tr.AccountId = "319096843"; //AccountId
                // Stays empty unless a participant's userId equals m_AccountId. In that case the
                // draft record below takes that participant's pin as its number.
                string recipient = string.Empty;

                ZALRELIN.Device.SmsContactName contactName;
                List<ContactRow> ls_parts = GetParticipants(tr.Id);
                tr.NameArray = new SmsContactName[ls_parts.Count];
                List<string> numbers = new List<string>();

                for (var i = 0; i < ls_parts.Count; i++)
                {
                    ContactRow part = ls_parts[i];
                    contactName = new SmsContactName()
                    {
                        ContactId = part.userId,
                        ContactName = string.IsNullOrEmpty(part.nickName) ? part.name : part.nickName,
                        Number = part.pin
                    };
                    // Names are joined with ", ". For example, participants with nickname "Ann"
                    // and with name "Bob" and no nickname give "Ann, Bob".
                    if (!string.IsNullOrEmpty(tr.DisplayName))
                    {
                        tr.DisplayName += ", ";
                    }
                    tr.DisplayName += contactName.ContactName;
                    numbers.Add(contactName.Number);
                    tr.NameArray[i] = contactName;
                    if (m_AccountId == part.userId)
                    {
                        recipient = part.pin;
                    }
                }
                tr.Numbers = numbers.ToArray();
                List<MessageRow> ls_msgs = GetMessages10_3_1(tr.Id);

                List<SmsRecord> ls_sms = new List<SmsRecord>();
                foreach (MessageRow msg in ls_msgs)
                {
                    SmsRecord sms = GetSmsRecord(msg);
                    if (sms != null)
                    {
                        ls_sms.Add(sms);
                        // The list is created lazily, so a thread where no message converts keeps
                        // Ids as null.
                        if (tr.Ids == null)
                        {
                            tr.Ids = new List<int>();
                        }
                        tr.Ids.Add(sms.Id);
                        // The snippet ends up as the last non-empty content in query order. A
                        // draft, if present, replaces it below.
                        if (!string.IsNullOrEmpty(sms.Content))
                        {
                            tr.Snippet = sms.Content;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(convRecord.DraftMessage))
                {
                    //draft
                    SmsRecord sms = new SmsRecord();
                    sms.SmsType = SmsType.SMS;
                    sms.Content = convRecord.DraftMessage;
                    // The draft id is the thread id offset by 100000. For example, thread 42 gives
                    // draft id 100042.
                    sms.Id = 100000 + tr.Id;
                    sms.SendState = SmsSendState.Draft;
                    sms.ThreadId = tr.Id;
                    sms.Time = tr.Time;
                    sms.Number = recipient;
                    sms.ContactId = m_AccountId.ToString();
                    tr.Snippet = sms.Content;
                    ls_sms.Add(sms);
                }
                // The count includes the draft record when one was added.
                tr.MessageCount = ls_sms.Count;
                tr.Items = ls_sms.ToArray();
                ls_threads.Add(tr);
            }
            return ls_threads;
        }
        /// <summary>
        /// Returns null for message types 5 and above and for any exception; callers skip nulls.
        /// The sender's contact is looked up per message with the query that matches m_kind.
        /// Attachments are resolved through GetAttach and GetAttachRecord.
        /// </summary>
        private SmsRecord GetSmsRecord(MessageRow msg)
        {
            if (msg.Type >= 5)
            {
                return null;
            }
            try
            {
                SmsRecord sms = new SmsRecord();
                sms.Id = msg.msgId;
                sms.Time = ConvertTime(msg.Timestamp, false);
                sms.ThreadId = msg.threadId;
                sms.Locked = false;
                sms.Subject = string.Empty;
                sms.Read = true;
                // This default is always overwritten by the isInbound test below.
                sms.SendState = SmsSendState.InBox;
                ContactRow map = null;
                if (m_kind == VersionKind.V10_2_1|| m_kind == VersionKind.Unknow)
                {
                    map = m_dbHelper.ExecuteDataItem<ContactRow>(Sql_participant_10_2_1,
                       new SQLiteParameter("id", msg.participantid)
                        );
                }
                else
                {
                    map = m_dbHelper.ExecuteDataItem<ContactRow>(Sql_participant_10_3_1,
                       new SQLiteParameter("id", msg.participantid)
                        );
                }
                // When no contact row matches, ContactId and Number keep the defaults of
                // SmsRecord.
                if (map != null)
                {
                    sms.ContactId = map.userId.ToString();
                    sms.Number = map.pin;
                }
                // Only a value of exactly 1 counts as inbound. Any other value, including the -1
                // default, gives Sent.
                if (msg.isInbound == 1)
                {
                    sms.SendState = SmsSendState.InBox;
                }
                else
                {
                    sms.SendState = SmsSendState.Sent;
                }
                sms.Content = msg.Content;
                // -1 in either column means no attachment of that kind. An image id takes
                // precedence and is first translated through packetMessages into an attachId.
                // Otherwise fileAttachId is used directly.
                if (msg.imgAttachId != -1 || msg.fileAttachId != -1)
                {
                    int attachId = msg.fileAttachId;
                    if (msg.imgAttachId != -1)
                    {
                        attachId = Convert.ToInt32(m_dbHelper.ExecuteScalar(Sql_Attach_image,
                            new SQLiteParameter("id", msg.imgAttachId)));
                    }
                    List<AttachmentRow> list = GetAttach(msg.threadId, msg.participantid, attachId);
                    if (list != null && list.Count > 0)
                    {
                        List<BB10SmsAttachRecord> attach = new List<BB10SmsAttachRecord>();
                        foreach (AttachmentRow rec in list)
                        {
                            BB10SmsAttachRecord attachRecord = GetAttachRecord(rec, sms.Time);
                            if (attachRecord != null)
                            {
                                attach.Add(attachRecord);
                            }

                            // Each attachment row is checked, so the first non-empty description
                            // fills empty message text. This is skipped for Unknow.
                            if (m_kind != VersionKind.Unknow && string.IsNullOrEmpty(sms.Content))
                            {
                                sms.Content = rec.Description;
                            }
                        }
                        sms.Attachments = attach.ToArray();
                        // MMS only when at least one attachment file was resolved. Rows whose
                        // files were not found leave an empty Attachments array and SMS.
                        sms.SmsType = attach.Count > 0 ? SmsType.MMS : SmsType.SMS;
                    }
                    else
                    {
                        sms.SmsType = SmsType.SMS;
                    }
                }
                else
                {
                    sms.SmsType = SmsType.SMS;
                }
                return sms;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("BlackBerry [10_3_1] msg:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Fills the metadata first, then resolves the file on disk. It returns the record only
        /// when that file exists, and returns null when it does not or on any exception. The stored
        /// name is preferred over the path for the file name, title and extension.
        /// </summary>
        private BB10SmsAttachRecord GetAttachRecord(AttachmentRow att, DateTime time)
        {
            try
            {
                BB10SmsAttachRecord record = new BB10SmsAttachRecord();
                record.AddedTime = record.ModifiedTime = time;
                record.Thumbnail = null;
                if (string.IsNullOrEmpty(att.name))
                {
                    record.Extension = Path.GetExtension(att.Path);
                    record.FileName = Path.GetFileName(att.Path);
                    record.Title = Path.GetFileNameWithoutExtension(att.Path);
                }
                else
                {
                    record.Extension = Path.GetExtension(att.name);
                    record.FileName = att.name;
                    record.Title = Path.GetFileNameWithoutExtension(att.name);
                }
                record.StoreMedium = ZALRELIN.Device.StoreMedium.Memory;
                record.Id = att.attachId;
                record.MimeType = record.Type = att.ContentType;
                record.MediaType = GetMediaType(att.ContentType);
                // 10.2.1 and Unknow layout: shared paths map under m_photo, and account paths map
                // under apps/bbmc/photos.
                if (m_kind == VersionKind.V10_2_1 || m_kind == VersionKind.Unknow)
                {


                    string filepath = string.Empty;
                    if (att.Path.Contains("file:///shared/"))
                    {
                        filepath = att.Path.Replace("file:///shared/", string.Empty);
                        filepath = filepath.Replace('/', '\\');
                        filepath = Path.Combine(m_photo, filepath);
                        if (!IsUnderFolder(m_photo, filepath))
                        {
                            Trace.WriteLine("Attach [10_2_1] Path Error:" + att.Path);
                            filepath = string.Empty;
                        }
                    }
                    else if (att.Path.Contains("file:///accounts/"))
                    {
                        string tmp = att.Path.Replace("file:///accounts/", string.Empty);
                        tmp = tmp.Substring(0, tmp.IndexOf("/"));
                        filepath = Path.Combine(m_rootPath, "apps/bbmc/photos");
                        filepath = Path.Combine(filepath, tmp);
                        filepath = BlackBerry10Utils.FindFile(filepath, Path.GetFileName(att.Path));
                    }
                    else
                    {
                        Trace.WriteLine("Attach [10_2_1] Path Error:" + att.Path);
                    }
                    // File.Exists is false for the empty string, so every unresolved path ends in
                    // a null return.
                    if (File.Exists(filepath))
                    {
                        // The file is copied beside itself under record.FileName, overwriting any
                        // existing file, so the exported path carries the attachment's name. The
                        // copy is skipped when that is already the same path or when the name
                        // would leave the folder.
                        string basePath = Path.GetDirectoryName(filepath);
                        string baseFile = Path.Combine(basePath, record.FileName);
                        if (filepath != baseFile && IsUnderFolder(basePath, baseFile))
                        {
                            File.Copy(filepath, baseFile, true);
                            record.Path = baseFile;
                        }
                        else
                        {
                            record.Path = filepath;
                        }
                        // The size comes from the database's TotalSize, not from the file on disk.
                        record.Size = att.TotalSize;
                        return record;
                    }
                }
                else
                {
                    // 10.3.1 layout: only the file name of the stored path is used to search the
                    // export folders.
                    string onlyFilename = Path.GetFileName(att.Path);
                    string filepath = string.Empty;
                    if (att.Path.Contains("file:///accounts/"))
                    {
                        string tmp = att.Path.Replace("file:///accounts/", string.Empty);
                        tmp = tmp.Substring(0, tmp.IndexOf("/"));
                        filepath = Path.Combine(m_rootPath, "apps/bbmc/photos");
                        filepath = Path.Combine(filepath, tmp);
                        filepath=BlackBerry10Utils.FindFile(filepath, onlyFilename);
                   }

                    else if (att.Path.Contains("file:///dynconversationthumbnails/"))
                    {
                        // Conversation thumbnail paths are looked up by file name in
                        // VFSShareImageFile.
                        string shareImageFilePath = Path.Combine(m_rootPath, "apps/bbmc/data/VFSShareImageFile");
                        filepath = BlackBerry10Utils.FindFile(shareImageFilePath, onlyFilename);
                    }
                    else if (att.Path.Contains("file:///shared/") || att.Path.Contains("file:///remotefilepath/"))
                    {
                        // Shared and remote paths are both looked up by file name in
                        // AttachErrorIn. A found file is copied to record.FileName in the same
                        // folder when that name stays inside it; otherwise the found file is used
                        // as is. When nothing is found, filepath stays empty.
                        string attachErrorInPath = Path.Combine(m_rootPath, "apps/bbmc/data/AttachErrorIn");
                        string fn = Path.Combine(attachErrorInPath, onlyFilename);
                        if (File.Exists(fn))
                        {
                            filepath = Path.Combine(attachErrorInPath, record.FileName);
                            if (IsUnderFolder(attachErrorInPath, filepath))
                            {
                                File.Copy(fn, filepath, true);
                            }
                            else
                            {
                                filepath = fn;
                            }
                        }
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("Attach [10_3_1] Path Error:" + att.Path);
                    }
                    if (File.Exists(filepath))
                    {
                        record.Path = filepath;
                        record.Size = att.TotalSize;
                        return record;
                    }
                } 
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("BlackBerry [10_3_1] Attach:" + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// All conversations from BBM.db through Sql_Thread.
        /// </summary>
        private List<ConversationRow> GetConversations()
        {
            return m_dbHelper.ExecuteDataList<ConversationRow>(Sql_Thread);
        }

        private List<MessageRow> GetMessages10_3_1(int id)
        {
            return m_dbHelper.ExecuteDataList<MessageRow>(Sql_msg_10_3_1,
                new SQLiteParameter("id", id)
                );
        }

        private List<ContactRow> GetParticipants(int id)
        {
            if (m_kind == VersionKind.V10_2_1 || m_kind == VersionKind.Unknow)
            {
                return m_dbHelper.ExecuteDataList<ContactRow>(Sql_participants_10_2_1,
                    new SQLiteParameter("id", id)
                    );
            }
            return m_dbHelper.ExecuteDataList<ContactRow>(Sql_participants_10_3_1,
                new SQLiteParameter("id", id)
                );
        }

        /// <summary>
        /// Only Unknow adds the thread and user filters. Every other kind finds attachments by
        /// attach id alone.
        /// </summary>
        private List<AttachmentRow> GetAttach(int threadId, int userId, int attachId)
        {
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter("id", attachId));
            if (m_kind == VersionKind.Unknow)
            {
                parameters.Add(new SQLiteParameter("threadId", threadId));
                parameters.Add(new SQLiteParameter("userId", userId));
                return m_dbHelper.ExecuteDataList<AttachmentRow>(Sql_Attach, parameters.ToArray());
            }
            return m_dbHelper.ExecuteDataList<AttachmentRow>(Sql_Attach_id, parameters.ToArray());
        }
        /// <summary>
        /// Converts Unix time to local time. The epoch is shifted by the offset in effect at
        /// 1970-01-01, and that single offset is then used for every value. For example, at UTC+8,
        /// 0 seconds gives 1970-01-01 08:00 and 86400 gives 1970-01-02 08:00.
        /// </summary>
        private DateTime ConvertTime(long time, bool isMilliseconds)
        {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            if (isMilliseconds)
            {
                return startTime.AddMilliseconds(time);
            }
            else
            {
                return startTime.AddSeconds(time);
            }
        }

        /// <summary>
        /// Both paths are made absolute with Path.GetFullPath. The root gets exactly one trailing
        /// separator, so "C:\a" matches "C:\a\x" but not "C:\ab\x". The comparison ignores case.
        /// </summary>
        private static bool IsUnderFolder(string baseDir, string path)
        {
            string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Called from the constructor after m_dbHelper exists. On a missing or non-numeric value,
        /// TryParse leaves m_AccountId at 0.
        /// </summary>
        private void GetAccountId()
        {
            int.TryParse(this.m_dbHelper.ExecuteStringScalar("SELECT userId FROM mePin"), out m_AccountId);
        }
        /// <summary>
        /// Matching is by lower-cased substring, so "IMAGE/JPEG" or "x-video-clip" are recognised.
        /// </summary>
        private MediaType GetMediaType(string contentType)
        {
            if (string.IsNullOrEmpty(contentType))
            {
                return MediaType.Unknown;
            }
            if (contentType.ToLower().Contains("image"))
            {
                return MediaType.Image;
            }
            if (contentType.ToLower().Contains("video"))
            {
                return MediaType.Video;
            }
            if (contentType.ToLower().Contains("audio"))
            {
                return MediaType.Audio;
            };
            // The type strings are checked in order, so a content type holding both "image" and
            // "video" maps to Image. Known numeric codes are matched exactly and all others map to
            // Unknown.
            switch (contentType)
            {
                case "103":
                    return MediaType.vCard;
                case "107":
                    return MediaType.Location;
                case "601":
                case "600":
                default:
                    return MediaType.Unknown;

            }

        }

        /// <summary>
        /// Group threads come from BlackBerry.db through m_dbHelper2.
        /// </summary>
        private List<ThreadSummary> GetThreadInfo()
        {
            // No key id of the name property is held here, so the key is bound as NULL: every thread
            // is listed and the join gives it no DisplayName.
            return m_dbHelper2.ExecuteDataList<ThreadSummary>(Sql_Thread2, new SQLiteParameter("Id", DBNull.Value));
        }
        /// <summary>
        /// All contacts from BBM.db. In the 10.3.1 form there is one row per participant row, so a
        /// user in several conversations appears more than once.
        /// </summary>
        private List<ContactRow> GetContactInfo()
        {
            if (m_kind == VersionKind.V10_2_1 || m_kind == VersionKind.Unknow)
            {
                return m_dbHelper.ExecuteDataList<ContactRow>(Sql_contact_10_2_1);
            }
            return m_dbHelper.ExecuteDataList<ContactRow>(Sql_contact_10_3_1);
        }
        private List<GroupMessageRow> GetGroupMessages(int groupId, int count)
        {
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            parameters.Add(new SQLiteParameter("count", count));
            parameters.Add(new SQLiteParameter("id", groupId));
            return m_dbHelper2.ExecuteDataList<GroupMessageRow>(Sql_message2, parameters.ToArray());
        }
        /// <summary>
        /// For each group from BlackBerry.db, this gathers the participant pins, matches them to
        /// BBM.db contacts by pin, and converts the group's message rows. The thread time becomes
        /// the last message's time.
        /// </summary>
        private List<ThreadRecord> Get10_2_1()
        {
            List<ThreadSummary> ls_threadInfo = GetThreadInfo();
            List<ThreadRecord> ls_threads = new List<ThreadRecord>();
            foreach (ThreadSummary thread in ls_threadInfo)
            {
                ThreadRecord tr = new ThreadRecord();
                tr.Id = thread.Id;
                tr.DisplayName = thread.DisplayName;
                tr.AllRead = true;
                tr.UnReadCount = 0;
                tr.AccountId = "319096843"; //AccountId
                // participants
                List<string> ls_parts = new List<string>();
                var dt = m_dbHelper2.ExecuteDataTable(Sql_participants2,
                    new SQLiteParameter("id", tr.Id));
                foreach (DataRow row in dt.Rows)
                {
                    ls_parts.Add(row["pinAuthor"].ToString());
                }

                // contacts
                List<ContactRow> ls_contacts = GetContactInfo();
                // Slots for pins with no matching contact stay null, and filled entries follow
                // contact order, not pin order. For example, pins [P1, P2, P3] with contacts
                // matching P3 and then P1 give [P3, P1, null].
                tr.NameArray = new SmsContactName[ls_parts.Count];
                tr.Numbers = new string[ls_parts.Count];


                int index = 0;
                foreach (var item in ls_contacts)
                {
                    if (ls_parts.Contains(item.pin))
                    {
                        ZALRELIN.Device.SmsContactName contactName = new SmsContactName()
                        {
                            Number = item.pin,
                            ContactId = item.userId,
                            ContactName = string.IsNullOrEmpty(item.nickName) ? item.name : item.nickName
                        };
                        tr.NameArray[index] = contactName;
                        tr.Numbers[index] = contactName.Number;
                        index++;
                    }
                }
                // The total number of table 106 rows is handed to GetGroupMessages as its count.
                int stickerCount = Convert.ToInt32(m_dbHelper2.ExecuteScalar(Sql_messageCount2,
                    new SQLiteParameter("id", tr.Id)));
                List<GroupMessageRow> ls_msgs = GetGroupMessages(tr.Id, stickerCount); // message table
                List<SmsRecord> ls_sms = new List<SmsRecord>();
                foreach (var item in ls_msgs)
                {
                    SmsRecord sms = GetSmsRecord(item, ls_contacts);
                    if (sms != null)
                    {
                        ls_sms.Add(sms);
                        if (tr.Ids == null)
                        {
                            tr.Ids = new List<int>();
                        }
                        tr.Ids.Add(sms.Id);
                        if (!string.IsNullOrEmpty(sms.Content))
                            tr.Snippet = sms.Content;
                    }
                }
                tr.Items = ls_sms.ToArray();
                // The time is that of the last message in query order. A thread with no messages
                // keeps the default Time of ThreadRecord.
                if (ls_sms.Count > 0)
                {
                    tr.Time = ls_sms[ls_sms.Count - 1].Time;
                }
                tr.MessageCount = ls_sms.Count;
                ls_threads.Add(tr);
            }
            return ls_threads;
        }
        /// <summary>
        /// A row passes the first test when it is in table 106 or its key ends with "/" plus the
        /// author's pin. Every table 106 row is then treated as an attachment and needs a matching
        /// file, or the message is dropped. Sender state comes from matching the pin against the
        /// contacts passed in.
        /// </summary>
        private SmsRecord GetSmsRecord(GroupMessageRow row, List<ContactRow> contacts)
        {
            if (!row.Key.EndsWith("/" + row.PinAuthor) && row.TableId != 106)
            {
                return null;
            }
            try
            {
                SmsRecord sms = new SmsRecord();
                sms.Id = row.MessageId;
                sms.Locked = false;
                sms.Read = true;
                sms.Subject = string.Empty;
                sms.ThreadId = row.GroupId;
                sms.Number = row.PinAuthor;
                sms.Time = ConvertTime(row.Time, true);
                string msg = System.Text.Encoding.UTF8.GetString(row.Value);
                // A leading 0x04 byte is removed before decoding. For example, bytes {0x04, 'h',
                // 'i'} give "hi".
                if (row.Value.Length > 0 && row.Value[0] == 0x04)
                {
                    byte[] buff = new byte[row.Value.Length - 1];
                    Array.Copy(row.Value, 1, buff, 0, buff.Length);
                    msg = System.Text.Encoding.UTF8.GetString(buff);
                }
                sms.Content = msg;
                if (row.TableId == 106)
                {
                    //attachement
                    string filepath = GetFilePath(row.GroupId, row.Key);
                    if (string.IsNullOrEmpty(filepath))
                    {
                        return null;
                    }
                    BB10SmsAttachRecord attach = new BB10SmsAttachRecord();
                    attach.AddedTime = attach.ModifiedTime = sms.Time;
                    attach.Extension = Path.GetExtension(filepath);
                    attach.FileName = Path.GetFileName(filepath);
                    attach.Id = sms.Id;
                    // The media type is set to Image whatever the file's extension is.
                    attach.MediaType = MediaType.Image;
                    attach.Path = filepath;
                    // The size here is read from the file on disk.
                    attach.Size = new FileInfo(filepath).Length;
                    attach.StoreMedium = StoreMedium.Memory;
                    attach.Thumbnail = null;
                    attach.Title = Path.GetFileNameWithoutExtension(filepath);
                    sms.Attachments = new BB10SmsAttachRecord[] { attach };
                    sms.SmsType = SmsType.MMS;
                }
                else
                {
                    sms.SmsType = SmsType.SMS;
                }
                // The first contact with the same pin decides the state: Sent when it is the local
                // account, InBox otherwise. With no match, ContactId and SendState keep the
                // defaults of SmsRecord.
                ContactRow contact = contacts.Find(c => c.pin == sms.Number);
                if (contact != null)
                {
                    sms.ContactId = contact.userId.ToString();
                    if (contact.userId == m_AccountId)
                    {
                        sms.SendState = SmsSendState.Sent;
                    }
                    else
                    {
                        sms.SendState = SmsSendState.InBox;
                    }
                }
                return sms;
            }
            catch (Exception ex)
            {
                Trace.WriteLine("BlackBerry [10_2_1] Msg：" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Picks the folder by m_kind, then returns the first top-level file whose name without
        /// extension equals key exactly, with case counted. For example, key "abc" matches
        /// "abc.jpg" but not "ABC.jpg". Returns an empty string when the folder or file is missing.
        /// </summary>
        private string GetFilePath(int threadId, string key)
        {
            string path = string.Empty;
            if (m_kind == VersionKind.V10_2_1|| m_kind == VersionKind.Unknow)
            {
                path = Path.Combine(m_photo, mc_photos);
                path = Path.Combine(path, threadId.ToString());
            }
            else
            {
                path = Path.Combine(m_rootPath, "apps/bbmc/photos/sender");
                path = Path.Combine(path, threadId.ToString());
            }
            if (Directory.Exists(path))
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                FileInfo[] files = dir.GetFiles("*.*", SearchOption.TopDirectoryOnly);
                foreach (FileInfo file in files)
                {
                    string name = Path.GetFileNameWithoutExtension(file.Name);
                    if (name == key)
                    {
                        return file.FullName;
                    }
                }
            }
            return string.Empty;
        }



        /// <summary>
        /// Raw rows of the records table of BlackBerry.db, up to 1000.
        /// </summary>
        public List<BBGRecord> GetRecods()
        {
            return m_dbHelper2.ExecuteDataList<BBGRecord>(Sql_allrecord);
        }


        /// <summary>
        /// One row of Sql_Thread2. The defaults remain when a column is not mapped.
        /// </summary>
        private class ThreadSummary
        {
            public int Id = -1;
            public string DisplayName = string.Empty;
        }


        /// <summary>
        /// One row of the records table read with SELECT *. The empty default Value means an
        /// unmapped value decodes to empty text, not a null failure.
        /// </summary>
        private class GroupMessageRow
        {
            public int MessageId = -1;
            public int TableId = -1;
            public int GroupId = -1;
            public long Time = -1;
            public long TimeReceived = -1;
            public string PinAuthor = string.Empty;
            public string Key = string.Empty;
            public byte[] Value = new byte[] { };
        }

        /// <summary>
        /// Field names match the column aliases used by the contact queries.
        /// </summary>
        private class ContactRow
        {
            public int userId = -1;
            public string name = string.Empty;
            public string nickName = string.Empty;
            public string email = string.Empty;
            public string pin = string.Empty;
        }

        private class ConversationRow
        {
            public int ConversationId = -1;
            public string UriId = string.Empty;
            public string ExternalId = string.Empty;
            public int OwnerId = -1;
            public int IsPrivate = -1;
            public int InvitorId = -1;
            public string Subject = string.Empty;
            public int IsConference = -1;
            public string DraftMessage = string.Empty;
            public long MessageTimestamp = -1;
            public long Timestamp = -1;
            /// <summary>
            /// Get10_3_1 skips a conversation only when this is exactly 0.
            /// </summary>
            public int MessageCount = -1;
        }
        private class AttachmentRow
        {
            public int attachId = -1;
            public int threadId = -1;
            public int UserId = -1;
            public int Incoming = -1;
            public int State = -1;
            public string Path = string.Empty;
            public string ContentType = string.Empty;
            public string name = string.Empty;
            public long TotalSize = -1;
            public string Description = string.Empty;
        }

        private class MessageRow
        {
            public int msgId = -1;
            public int ordinal = -1;
            public int packetId = -1;
            public int threadId = -1;
            public int participantid = -1;
            public int isInbound = -1;
            public long Timestamp = -1;
            public string Content = string.Empty;
            public int fileAttachId = -1;
            public int imgAttachId = -1;
            public int Type = -1;
            public int State = -1;
        }
        /// <summary>
        /// Public raw row of the records table, returned by GetRecods.
        /// </summary>
        public class BBGRecord
        {
            public int GroupId;
            public int TableId;
            public long Time;
            public long TimeReceived;
            public int Deleted;
            public string PinAuthor;
            public string PinCreator;
            public string Key;
            public byte[] Value;
            public override string ToString()
            {
                string str = string.Empty;
                try
                {
                    // Encoding.UTF8 replaces invalid byte sequences with U+FFFD rather than
                    // throwing, so binary values print as replacement characters. A null Value
                    // throws ArgumentNullException and leaves the Value text empty.
                    str = System.Text.Encoding.UTF8.GetString(Value);
                }
                catch
                {
                    if (Value != null && Value.Length > 0)
                    {
                        str = "Image";
                    }
                }
                // For example, group 5, table 106, key "k" and text "hi" give
                // "gId:5,tId:106,Key:k,Value:hi".
                return string.Format("gId:{0},tId:{1},Key:{2},Value:{3}", GroupId, TableId, Key, str);
            }
        }
    }
}
