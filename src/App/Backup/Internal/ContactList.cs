/*
 * Loads contacts from the device's stored contact records and, in the same read, also fills the
 * manager's group and account lists. OnRead clears the contacts, wraps each record in a
 * ContactItem and accepts it, then wraps each group record, sets its account name and type from
 * the embedded string table, adds it to manager.Groups, and finally adds one phone account to
 * manager.Accounts. The group and account steps do not clear those lists first. New contacts get
 * ids counting up in lastId, which OnRead does not change.
 */
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device;

using _IClass = ZALRELIN.Device.BlackBerry.Serialization.ContactRecord;

namespace App.Backup.Internal
{
    internal class ContactList : DataItemCollection<ContactItem, IContact>, IContactList, ICollection<IContact>, IEnumerable<IContact>, System.Collections.IEnumerable, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync
    {
        private const string ContactsFileName = "Contacts.list";
        private MobileContactManager manager;
        private int lastId;
        
        public ContactList(MobileContactManager manager)
        {
            this.manager = manager;
        }
        protected override bool OnRead(AsyncTask task, object state)
        {
            // Clearing first means a repeated read replaces the contacts instead of doubling them.
            base.ListClear();
            _IClass[] records = manager.Device.FileManager.ReadRecords<_IClass>();
            // A null record array leaves the contact list empty but still goes on to load groups
            // and the account.
            if (null != records)
            {
                foreach (_IClass record in records)
                {
                    ContactItem contact = new ContactItem(manager, record);
                    base.ListAdd(contact);
                    contact.AcceptChanges();
                }
            }
            {
                ZALRELIN.Device.BlackBerry.Serialization.ContactGroupRecord[] groupRecords = manager.Device.FileManager.ReadRecords<ZALRELIN.Device.BlackBerry.Serialization.ContactGroupRecord>();
                foreach (ZALRELIN.Device.BlackBerry.Serialization.ContactGroupRecord groupRecord in groupRecords)
                {
                    ContactGroup group = new ContactGroup(manager, groupRecord);
                    // The setters write into the group's record, so these string-table values
                    // replace whatever account name and type the stored record held.
                    group.AccountName = EmbeddedStringTable.ReadLengthPrefixedString(191);
                    group.AccountType = EmbeddedStringTable.ReadLengthPrefixedString(191);
                    ((ICollection<IContactGroup>)manager.Groups).Add(group);
                    // Called after the account fields are set and the group is added, so the
                    // accepted state includes those fields.
                    group.AcceptChanges();
                }
                {
                    // One account of kind Phone that allows adding is built from the string table
                    // on each read and added to the manager's account list.
                    IContactAccount account = new ContactAccount(EmbeddedStringTable.ReadLengthPrefixedString(191), EmbeddedStringTable.ReadLengthPrefixedString(212), AccountKind.Phone, true);
                    ((ICollection<IContactAccount>)manager.Accounts).Add(account);

                    return true;
                }
            }
        }
        protected override bool OnWrite(AsyncTask task, object state) { return true; }

        public ContactItem AddContact()
        {
            ContactItem rt = new ContactItem(manager);
            // Example: the first AddContact on a new list gives id 1, the next gives id 2.
            rt.Id = ++lastId;
            base.Add(rt);
            return rt;
        }
        IContact IContactList.Add() { return AddContact(); }
        /// <summary>
        /// Builds on AddContact, so the contact is already in the list with its id before the three
        /// name parts are set.
        /// </summary>
        public IContact Add(string givenName, string middleName, string familyName)
        {
            ContactItem rt = AddContact();
            rt.GivenName = givenName;
            rt.MiddleName = middleName;
            rt.FamilyName = familyName;
            return rt;
        }
        public IContact Find(int id)
        {
            foreach (IContact contact in this)
            {
                if (contact.Id == id)
                {
                    return contact;
                }
            }
            return null;
        }
        /// <summary>
        /// Scans contacts in list order and each phone number in turn, returning the first contact
        /// with a number that PhoneNumberUtils.compare reports as matching, or null when none does.
        /// </summary>
        public IContact FindByNumber(string number)
        {
            foreach (ContactItem contact in this)
            {
                foreach (IContactNormalProperty phone in contact.PhoneNumbers)
                {
                    if (PhoneNumberUtils.compare(phone.Value, number, false))
                    {
                        return contact;
                    }
                }
            }
            return null;
        }

        void IContactList.RemoveAt(int index) { base.RemoveAt(index); }
        IContact IContactList.this[int index] { get { return base[index]; } }
    }
}
