/*
 * Exposes one contact group as an item backed by a ContactGroupRecord, whose name, note, id and
 * account fields read and write straight through to the record. Members are not stored; each read
 * of Members rebuilds them from the ContactManager's contact list. Saving goes through the
 * item-sync interface, which hands back a sync task.
 */
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync
{
    class ContactGroup : SyncDataItem<ContactGroupRecord>, ZALRELIN.Device.IContactGroup
    {
        ContactManager device;
        /// <summary>
        /// Held only here and never updated from Members, so it can differ from the number of
        /// contacts that Members returns.
        /// </summary>
        int memberCount;

        public ContactGroup(ContactManager device)
        {
            this.device = device;
        }

        public ContactGroup(ContactManager device, ContactGroupRecord record)
            : this(device)
        {
            // Set after the chained constructor has stored the device.
            Record = record;
        }

        #region IContactGroup 成员

        public string Name
        {
            get { return Record.Name; }
            set { Record.Name = value; }
        }

        public string Note
        {
            get { return Record.Note; }
            set { Record.Note = value; }
        }

        public int MemberCount
        {
            get { return memberCount; }
            set { memberCount = value; }
        }

        public IContact[] Members
        {
            get
            {
                int _id = Id;
                List<IContact> members = new List<IContact>();
                foreach (Contact _contact in device.Contacts)
                {
                    foreach (IContactGroupProperty _groupProperty in _contact.Groups)
                    {
                        if (_groupProperty.GroupId == (_id))
                        {
                            members.Add(_contact);
                            // Stops at the first matching group property, so a contact listed
                            // under this group more than once is still added only once.
                            break;
                        }
                    }
                }
                return members.ToArray();
            }
        }

        public int Id
        {
            get { return Record.Id; }
            set { Record.Id = value; }
        }

        public string AccountName
        {
            get { return Record.AccountName; }
            set { Record.AccountName = value; }
        }

        public string AccountType
        {
            get { return Record.AccountType; }
            set { Record.AccountType = value; }
        }

        #endregion

        #region IMobileItemSync 成员
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completedHandler, object token)
        {
            return CreateSyncTask(completedHandler, token);
        }
        #endregion
    }
}
