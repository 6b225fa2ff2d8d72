/*
 * Thread record carrying chat metadata such as the snippet, room name, and chat, group and account
 * identifiers. Ids starts as a new empty list for each instance.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace Syromex.IOSDatabase.SMS
{
    public class IOSThreadRecord : BaseThreadRecord
    {
        public string snippet;
        public bool ismadrid;
        public string roomName;
        public string chatId;
        public string group_id;
        public string accountId;
        public string accountLogin;
        public List<int> Ids = new List<int>();
    }
}
