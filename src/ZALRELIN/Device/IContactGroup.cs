/*
 * Declares a contact group with an editable name, note and member count, and a get-only array of
 * member contacts.
 */
namespace ZALRELIN.Device
{
    public interface IContactGroup : IDataItem, IIntIdKeyDataItem, IAccount, IMobileItemSync
    {
        string Name { get; set; }
        string Note { get; set; }

        int MemberCount { get; set; }

        IContact[] Members { get; }
    }
}
