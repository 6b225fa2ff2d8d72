/*
 * Event data for an SMS notification. The constructor stores the thread, message item, number,
 * contact name, description text and direction, and each property returns one of them unchanged.
 * Nothing is validated, so any reference argument may be null. No setter exists, so the values are
 * fixed once constructed.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 短信息通知事件参数。
    /// </summary>
    public class SmsNotificationEventArgs : EventArgs
    {
        private ISmsThread _thread;
        private ISmsItem _smsItem;
        private string _number;
        private string _name;
        private string _message;
        private SmsDirection _direction;
        //
        // 摘要:
        //     初始化短信息改变通知事件参数类，使用指定的短信息联系人、联系的电话和联系人名称。
        //
        // 参数:
        //   smsItem:
        //     指定短信息。
        //
        //   number:
        //     指定联系的电话。
        //
        //   name:
        //     指定联系人。
        //
        //   dir:
        //     指定通知方向。
        //
        //   message:
        //     指定短信息的描述。
        public SmsNotificationEventArgs(ISmsThread thread,ISmsItem smsItem, string number, string name, string message, SmsDirection dir)
        {
            _thread = thread;
            _smsItem = smsItem;
            _number = number;
            _name = name;
            _message = message;
            this._direction = dir;
        }

        /// <summary>
        /// Returns the ISmsThread passed as the constructor's first argument, as given.
        /// </summary>
        public ISmsThread Thread
        {
            get { return _thread; }
        }

        public ISmsItem SmsItem
        {
            get { return _smsItem; }
        }

        public string Number
        {
            get { return this._number; }
        }

        public string Name
        {
            get { return this._name; }
        }

        /// <summary>
        /// Descriptive text supplied by the raiser, kept apart from SmsItem.
        /// </summary>
        public string Message
        {
            get { return this._message; }
        }

        public SmsDirection Direction
        {
            get { return this._direction; }
        }
    }
}
