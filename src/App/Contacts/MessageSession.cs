using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Syromex.IOSDatabase.SMS;
using ZALRELIN.Common.Data;
using ZALRELIN.Device;
using ZALRELIN.Device.iTunesBackup;

namespace App.Contacts
{
    /// <summary>
    /// Reads the conversations, messages and attachments of a backup's message database (sms.db:
    /// chat, message, handle and attachment with their join tables). Dates count from 2001, in
    /// seconds, or in nanoseconds from iOS 11 on.
    /// </summary>
    internal class MessageSession : IMessageSession
    {
        private const string MessageQuery = "select m.ROWID as id, m.guid, m.text, m.service, m.date, m.date_read, m.date_delivered, m.is_from_me, m.is_read, m.error, m.handle_id, h.id as number, j.chat_id from message m join chat_message_join j on j.message_id = m.ROWID left join handle h on h.ROWID = m.handle_id";

        private readonly string databasePath;
        private readonly SqliteHelper helper;

        public MessageSession(string databasePath)
        {
            this.databasePath = databasePath;
            helper = new SqliteHelper(databasePath);
        }

        public bool IsOpen
        {
            get { return File.Exists(databasePath); }
        }

        public int CountThreads()
        {
            return helper.ExecuteIntScalar("select count(*) from chat");
        }

        public IList<IOSThreadRecord> GetThreads()
        {
            List<IOSThreadRecord> threads = new List<IOSThreadRecord>();
            foreach (DataRow row in helper.ExecuteDataTable("select ROWID, guid, chat_identifier, service_name, room_name, display_name, group_id, account_id, account_login from chat order by ROWID").Rows)
            {
                IOSThreadRecord thread = new IOSThreadRecord();
                thread.id = Convert.ToInt32(row["ROWID"]);
                thread.Ids.Add(thread.id);
                thread.chatId = row["chat_identifier"] as string;
                thread.ismadrid = (row["service_name"] as string) == "iMessage";
                thread.roomName = row["room_name"] as string;
                thread.displayname = row["display_name"] as string;
                thread.group_id = row["group_id"] as string;
                thread.accountId = row["account_id"] as string;
                thread.accountLogin = row["account_login"] as string;
                thread.numbers = helper.ExecuteList<string>("select h.id from chat_handle_join j join handle h on h.ROWID = j.handle_id where j.chat_id = @chat", new SQLiteParameter("@chat", thread.id)).ToArray();
                if (thread.numbers.Length == 0 && !string.IsNullOrEmpty(thread.chatId))
                    thread.numbers = new string[] { thread.chatId };
                IList<IOSSmsRecord> messages = GetMessages(thread.id);
                thread.msgcount = messages.Count;
                thread.read = true;
                foreach (IOSSmsRecord message in messages)
                {
                    if (!message.read)
                    {
                        thread.unreadcount++;
                        thread.read = false;
                    }
                    if (message.time >= thread.time)
                    {
                        thread.time = message.time;
                        thread.snippet = message.text;
                        thread.laststate = message.sendstate;
                    }
                }
                threads.Add(thread);
            }
            return threads;
        }

        public IList<IOSSmsRecord> GetMessages()
        {
            return ReadMessages(MessageQuery + " order by m.date");
        }

        public IList<IOSSmsRecord> GetMessages(SmsThread thread)
        {
            List<IOSSmsRecord> messages = new List<IOSSmsRecord>();
            foreach (int chat in thread.Record.Ids)
                messages.AddRange(GetMessages(chat));
            return messages;
        }

        private IList<IOSSmsRecord> GetMessages(int chat)
        {
            return ReadMessages(MessageQuery + " where j.chat_id = @chat order by m.date", new SQLiteParameter("@chat", chat));
        }

        private IList<IOSSmsRecord> ReadMessages(string sql, params SQLiteParameter[] parameters)
        {
            List<IOSSmsRecord> messages = new List<IOSSmsRecord>();
            foreach (DataRow row in helper.ExecuteDataTable(sql, parameters).Rows)
            {
                IOSSmsRecord message = new IOSSmsRecord();
                message.id = Convert.ToInt32(row["id"]);
                message.guid = row["guid"] as string;
                message.text = row["text"] as string;
                message.number = row["number"] as string;
                message.smstype = (row["service"] as string) == "iMessage" ? SmsType.iMessage : SmsType.SMS;
                message.time = ToDateTime(row["date"]);
                message.readTime = ToDateTime(row["date_read"]);
                message.deliveredTime = ToDateTime(row["date_delivered"]);
                message.error = ToInt(row["error"]);
                message.handle_id = ToInt(row["handle_id"]);
                message.chat_id = ToInt(row["chat_id"]);
                message.read = ToInt(row["is_read"]) != 0;
                bool fromMe = ToInt(row["is_from_me"]) != 0;
                message.sendstate = !fromMe ? SmsSendState.InBox : (message.error != 0 ? SmsSendState.Fail : SmsSendState.Sent);
                if (fromMe)
                    message.read = true;
                messages.Add(message);
            }
            return messages;
        }

        /// <summary>
        /// The attachments of a conversation's messages. A file kept in the backup is found under
        /// its hashed name in directory, the backup folder.
        /// </summary>
        public IList<IOSAttachmentRecord> GetAttachments(ThreadRef thread, string directory)
        {
            List<IOSAttachmentRecord> attachments = new List<IOSAttachmentRecord>();
            foreach (int chat in thread.Record.Ids)
            {
                DataTable table = helper.ExecuteDataTable("select a.ROWID, a.guid, a.filename, a.mime_type, a.transfer_name, a.total_bytes, a.created_date from attachment a join message_attachment_join ma on ma.attachment_id = a.ROWID join chat_message_join cm on cm.message_id = ma.message_id where cm.chat_id = @chat", new SQLiteParameter("@chat", chat));
                foreach (DataRow row in table.Rows)
                {
                    IOSAttachmentRecord attachment = new IOSAttachmentRecord();
                    attachment.id = Convert.ToInt32(row["ROWID"]);
                    attachment.guid = row["guid"] as string;
                    attachment.path = row["filename"] as string;
                    attachment.fileName = row["transfer_name"] as string;
                    attachment.text = attachment.fileName;
                    attachment.mimeType = row["mime_type"] as string;
                    attachment.extension = Path.GetExtension(attachment.fileName ?? string.Empty).TrimStart('.');
                    attachment.fileSize = ToInt(row["total_bytes"]);
                    attachment.createTime = ToDateTime(row["created_date"]);
                    attachment.localPath = BackupFilePath(directory, attachment.path);
                    attachments.Add(attachment);
                }
            }
            return attachments;
        }

        /// <summary>
        /// The file names of all attachments, as the phone knows them ("~/Library/SMS/...").
        /// </summary>
        public IList<string> GetFileNames()
        {
            return helper.ExecuteList<string>("select filename from attachment where filename is not null");
        }

        /// <summary>
        /// "~/Library/SMS/Attachments/..." is kept in the backup as SHA1("MediaDomain-Library/SMS/...").
        /// </summary>
        private static string BackupFilePath(string directory, string phonePath)
        {
            if (string.IsNullOrEmpty(phonePath))
                return null;
            string relative = phonePath.StartsWith("~/") ? phonePath.Substring(2) : phonePath.TrimStart('/');
            return Path.Combine(directory, Manifest.GetFileSHA1("MediaDomain-" + relative));
        }

        private static int ToInt(object value)
        {
            return value is DBNull || value == null ? 0 : Convert.ToInt32(value);
        }

        private static DateTime ToDateTime(object value)
        {
            if (value is DBNull || value == null)
                return DateTime.MinValue;
            double seconds = Convert.ToDouble(value);
            if (seconds == 0)
                return DateTime.MinValue;
            if (seconds > 1e11)
                seconds /= 1e9;
            return seconds.DateTimeFrom2001();
        }

        public void Dispose()
        {
            helper.Dispose();
        }
    }
}
