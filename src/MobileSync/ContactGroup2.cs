/*
 * Record of a contact group: an Id, a name, a note, and the account name and type it belongs to.
 */
using System.Xml.Serialization;
using ZALRELIN.Device;

namespace MobileSync
{
    class ContactGroup2 : DataRecord
    {
        public int Id;
        public string Name;
        public string Note;
        public string AccountName;
        public string AccountType;
    }
}
