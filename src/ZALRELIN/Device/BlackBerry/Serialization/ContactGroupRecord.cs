/*
 * A contact group with an id, name and note, plus an account name and type stored with it.
 */
namespace ZALRELIN.Device.BlackBerry.Serialization {
    using System.Xml.Serialization;

    internal class ContactGroupRecord : DataRecord {
         
        public int Id;

        public string Name;

        public string Note;

        public string AccountName;

        public string AccountType;
    }
}
