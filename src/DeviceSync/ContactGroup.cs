/*
 * Wraps a group record as a contact group, with its id, name, note and account properties reading
 * and writing the record directly. The group does not store its membership: Members scans the sync
 * manager's contact list on each call, and MemberCount is a separate stored number. Duplicate
 * makes a separate copy tied to the same manager, and Save does nothing and returns null.
 */
using System.Collections.Generic;
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace DeviceSync
{
    internal class ContactGroup : DataItem<GroupRecord>, IContactGroup
    {
        /// <summary>
        /// Source of the contact list that Members searches; any copy made by Duplicate uses the
        /// same manager.
        /// </summary>
        private readonly ContactSyncManager syncManager;

        private int memberCount = 0;

        internal ContactGroup(ContactSyncManager syncManager)
        {
            this.syncManager = syncManager;
        }

        internal ContactGroup(ContactSyncManager syncManager, string name)
        {
            this.syncManager = syncManager;
            this.Record.name = name;
        }

        public object Duplicate()
        {
            var copy = new ContactGroup(this.syncManager, this.Name);
            copy.Id = this.Id;
            copy.MemberCount = this.memberCount;
            copy.AccountName = this.AccountName;
            copy.AccountType = this.AccountType;
            return copy;
        }

        /// <summary>
        /// A backup is read only: nothing is saved.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        #region Implementation of IContactGroup

        /// <see cref="IContactGroup.Members" />
        public IContact[] Members
        {
            // Checks each contact's group entries against this group's Id, so the result follows
            // the current contact list. The break adds a contact only once even when it lists the
            // same group twice: two entries with GroupId 5 give one member for group 5. Every list
            // item must be a Contact, as the cast requires.
            get
            {
                int id = this.Id;
                var members = new List<IContact>();

                foreach (var item in this.syncManager.ContactList)
                {
                    Contact contact = (Contact)item;
                    foreach (IContactGroupProperty groupProperty in contact.Groups)
                    {
                        if (groupProperty.GroupId == id)
                        {
                            members.Add(contact);
                            break;
                        }
                    }
                }
                return members.ToArray();
            }
        }

        #endregion

        #region Implementation of IIntIdKeyDataItem

        /// <see cref="IIntIdKeyDataItem.Id" />
        public int Id
        {
            // Members matches contacts on this value, so changing it changes which contacts count
            // as members.
            get { return this.Record.id; }
            set { this.Record.id = value; }
        }

        #endregion

        #region Implementation of IDataItem

        /// <see cref="IDataItem.Name" />
        public string Name
        {
            get { return this.Record.name; }
            set { this.Record.name = value; }
        }

        /// <see cref="IDataItem.Note" />
        public string Note
        {
            get { return this.Record.note; }
            set { this.Record.note = value; }
        }

        #endregion

        #region Implementation of IAccount

        /// <see cref="IAccount.AccountName" />
        public string AccountName
        {
            get { return this.Record.accountname; }
            set { this.Record.accountname = value; }
        }

        /// <see cref="IAccount.AccountType" />
        public string AccountType
        {
            get { return this.Record.accounttype; }
            set { this.Record.accounttype = value; }
        }

        #endregion

        #region Implementation of IContactGroup

        /// <see cref="IContactGroup.MemberCount" />
        public int MemberCount
        {
            // Kept apart from the record and not derived from Members, so the two can differ
            // unless callers keep them in step.
            get { return this.memberCount; }
            set { this.memberCount = value; }
        }

        #endregion
    }
}
