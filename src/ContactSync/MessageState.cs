/*
 * Wraps one message item, created on first read with the default SmsType and marked read, plus the
 * session id the SMS parser fills.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync {
    class MessageState {
        MsgItemRecord _item;
        public MsgItemRecord MessageItem {
            get {
                if (_item == null) {
                    _item = new MsgItemRecord();
                    _item.SmsType = default(SmsType);
                    _item.Read = true;
                }
                return _item;
            }
        }
        public long SessionId { get; set; }
    }
}
