/*
 * Lazily creates a contact record and a group list on first access, so callers always get non-null
 * objects. The contact's IM, SIP, note and nickname arrays start empty rather than null.
 */
using System.Collections.Generic;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync {
    class ContactStore
    {
        ContactRecord _con;
        public ContactRecord Contact {
            get {
                if (_con == null)
                {
                    _con = new ContactRecord();
                    _con.IMAddresses = new ContactRecord.IMAddressPropertyRecord[0];
                    _con.Sips = new ContactRecord.NormalPropertyRecord[0];
                    _con.Notes = new ContactRecord.StringPropertyRecord[0];
                    _con.NickNames = new ContactRecord.StringPropertyRecord[0];
                }
                return _con;
            }
        }
        List<ContactGroupRecord> _cons;
        public List<ContactGroupRecord> ContactGroups {
            get {
                if (_cons == null)
                {
                    // Created once and then reused, so groups added through this property stay
                    // across reads.
                    _cons = new List<ContactGroupRecord>();
                }
                return _cons;
            }
        }
    }
}
