/*
 * Wraps a ContactGroupRecord as a contact group, passing name, note, id and account fields
 * straight through to the record. Members is computed on each access by scanning every contact of
 * the manager, while MemberCount is a separate stored value that Members does not update. Saving
 * through IMobileItemSync returns a dummy task from the base class instead of writing the record.
 */
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device;

using _IClass = ZALRELIN.Device.BlackBerry.Serialization.ContactRecord;

namespace App.Backup.Internal
{
    internal class ContactGroup : DummyAsyncDataItem<ZALRELIN.Device.BlackBerry.Serialization.ContactGroupRecord>, IContactGroup, IDataItem, IIntIdKeyDataItem, IAccount, IMobileItemSync
    {
        private MobileContactManager manager;
        private int memberCount;
        
        public ContactGroup(MobileContactManager manager)
        {
            this.manager = manager;
        }
        public ContactGroup(MobileContactManager manager, ZALRELIN.Device.BlackBerry.Serialization.ContactGroupRecord record) : this(manager) { base.Record = record; }

        public string Name { get { return base.Record.Name; } set { base.Record.Name = value; } }
        public string Note { get { return base.Record.Note; } set { base.Record.Note = value; } }

        public int MemberCount { get { return memberCount; } set { memberCount = value; } }
        /// <summary>
        /// Each contact is added at most once, because the inner loop breaks at its first group
        /// entry with this group's id. Example: a contact listing groups 3, 5 and 3 appears once in
        /// group 3's members and once in group 5's. Members follow the order of manager.Contacts.
        /// </summary>
        public IContact[] Members
        {
            get
            {
                // The id is read once before the loops rather than for every comparison.
                int groupId = Id;
                List<IContact> members = new List<IContact>();
                foreach (ContactItem contact in manager.Contacts)
                {
                    foreach (IContactGroupProperty groupProperty in contact.Groups)
                    {
                        if (groupProperty.GroupId == groupId)
                        {
                            members.Add(contact);
                            break;
                        }
                    }
                }
                
                return members.ToArray();
            }
        }

        public int Id { get { return base.Record.Id; } set { base.Record.Id = value; } }

        public string AccountName { get { return base.Record.AccountName; } set { base.Record.AccountName = value; } }
        public string AccountType { get { return base.Record.AccountType; } set { base.Record.AccountType = value; } }

        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler handler, object state) { return CreateDummyTask(handler, state); }
    }
}
