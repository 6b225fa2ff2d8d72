/*
 * Holds one SMS record that is built on first access to Message, with SmsType at its default and
 * marked read, plus a session id set separately.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry.Serialization;

namespace App.Backup.Internal
{
    class MessageItemHolder
    {
        private MsgItemRecord message;

        public MsgItemRecord Message
        {
            get
            {
                if (message == null)
                {
                    message = new MsgItemRecord();
                    message.SmsType = default(SmsType);
                    message.Read = true;
                }
                return message;
            }
        }

        public long SessionId { get; set; }
    }
}
