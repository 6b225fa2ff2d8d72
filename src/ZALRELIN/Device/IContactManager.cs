
namespace ZALRELIN.Device
{
    /// <summary>
    /// Supports read sync only, so it has no write sync.
    /// </summary>
    public interface IContactManager : IMobileReadSync
    {
        /// <summary>
        /// 联系人列表
        /// </summary>
        IContactList Contacts { get; }

        /// <summary>
        /// 联系组列表
        /// </summary>
        IContactGroupList Groups { get; }

        /// <summary>
        /// 联系人帐户列表
        /// </summary>
        IContactAccountList Accounts { get; }

        /// <summary>
        /// 联系人属性分类列表
        /// </summary>
        IContactPropertyLabelList Labels { get; }

        /// <summary>
        /// 联系人能力
        /// </summary>
        ContactCapacitabilities Capacitabibities { get; }
    }
}
