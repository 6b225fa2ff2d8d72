using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Account a contact belongs to; CanAdd tells whether new contacts may be put under it.
    /// </summary>
    public interface IContactAccount
    {
        /// <summary>
        /// 名字
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Account的类型，一般为g_app_type:com.google.gmail.readerType
        /// NoteMode_app_type:com.nokia.pim.account.addressbook.type
        /// </summary>
        string Type { get; }

        /// <summary>
        /// 账号类型
        /// </summary>
        AccountKind Kind { get; }

        /// <summary>
        /// 能否添加联系人到此账号
        /// </summary>
        bool CanAdd { get; }
    }
}
