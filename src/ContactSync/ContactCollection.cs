/*
 * Keeps the device's contacts as a list of Contact items, filled from ContactRecord entries read
 * from the host backup when a load runs. A load clears the list first and reads records only when
 * the host holds a non-empty token. A sync does no work and reports success. New contacts take ids
 * above any already in the list, and lookups scan the list in order, by id or by phone number.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync
{
    class ContactCollection : SyncListBase<Contact, IContact>, IContactList
    {
		const string LIST_FILE_NAME = "Contacts.list";

        ContactManager device;
        /// <summary>
        /// Highest id handed out or seen so far. It only grows, so the id of a created contact that
        /// is later removed is not handed out again.
        /// </summary>
        int id;

        public ContactCollection(ContactManager device)
        {
            this.device = device;
        }

        protected override bool ExecuteLoad(AsyncTask task, object userState)
        {
            // Cleared first so that a repeated load replaces the list instead of appending to it.
            base.ListClear();
            try
            {
				// With no token the list stays empty, yet the load still ends as synchronized and
				// returns true.
				if (!string.IsNullOrEmpty(device.Host.Token))
				{
					ContactRecord[] recordArray = device.Host.Backup.ReadRecords<ContactRecord>();

					if (recordArray != null)
					{
						foreach(ContactRecord r in recordArray){
							Contact contact = new Contact(device, r);
							ListAdd(contact);
                    		contact.AcceptChanges();
						}
					}
                }
            }
            catch (Exception ex)
            {
                // Any load error is written to the console and reported as a failed load; the
                // state is not marked synchronized.
                Console.WriteLine("获取通讯录出错:" + ex);
                return false;
            }
            syncState = SyncState.Synchronized;
            return true;
        }


        protected override bool ExecuteSync(AsyncTask task, object userState)
        {
            return true;
        }

        public Contact CreateContact()
        {
            Contact contact = new Contact(device);
            // Ids count up from the field, which is first raised to the highest id already in the
            // list, so a created contact never reuses the id of a loaded contact.
            foreach (IContact _contact in this)
            {
                if (_contact.Id > id)
                {
                    id = _contact.Id;
                }
            }
            // Example: with loaded ids 3 and 7 the field is raised to 7 and the new contact gets
            // 8. If that contact is removed, the next call starts from the field's 8 and gives 9.
            contact.Id = (id = id + 1);
            base.Add(contact);
            return contact;
        }

        #region IContactList 成员

        IContact IContactList.Add()
        {
            return CreateContact();
        }

        public IContact Add(string givenName, string middleName, string familyName)
        {
            Contact contact = CreateContact();
            // The names are set after CreateContact has already added the contact to the list.
            contact.GivenName = givenName;
            contact.MiddleName = middleName;
            contact.FamilyName = familyName;
            return contact;
        }

        public IContact Find(int id)
        {
            foreach (IContact _contact in this)
            {
                if (_contact.Id == id)
                {
                    return _contact;
                }
            }
            return null;
        }

        public IContact FindByNumber(string number)
        {
            foreach (Contact _contact in this)
            {
                foreach (IContactNormalProperty _normalProperty in _contact.PhoneNumbers)
                {
                    // Returns the first contact, in list order, that has any phone number
                    // PhoneNumberUtils.compare matches, or null when none does.
                    if (PhoneNumberUtils.compare(_normalProperty.Value, number, false))
                    {                        
                        return _contact;
                    }                    
                }
            }
            return null;
        }

        #endregion

        public override MobileSyncSupports SyncSupports
        {
            get
            {
                // Clears only the ListFileSave flag from whatever the base class supports.
                return base.SyncSupports & ~MobileSyncSupports.ListFileSave;
            }
        }

        #region IContactList 成员

        void IContactList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IContact IContactList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion
    }

}
