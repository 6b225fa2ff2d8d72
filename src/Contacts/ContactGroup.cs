/*
 * Represents one contact group. Its id, name, note and account fields are stored in a GroupRecord
 * held by the DataItem base, while the member count lives on the group object itself. Every new
 * record draws a random id. Duplicate therefore copies the id across explicitly, so the copy
 * refers to the same group. Each group keeps the ContactManager that created it and passes it on
 * to copies.
 */
using System;
using ZALRELIN.Device;

namespace Contacts
{
    class ContactGroup : DataItem<ContactGroup.GroupRecord>, IContactGroup
    {
        private ContactManager manager;
        private int memberCount;

        internal ContactGroup(ContactManager manager)
            : base()
        {
            this.manager = manager;
        }

        internal ContactGroup(ContactManager manager, string groupName)
            :base()
        {
            this.manager = manager;
            // This writes straight into the record; the Name property would store into the same
            // RecordName field.
            this.Record.RecordName = groupName;
        }

        public object Duplicate()
        {
            // The new group's record gets its own random id, which the next line overwrites with
            // this group's id. Only the name, id, member count and account name and type are
            // copied.
            ContactGroup group = new ContactGroup(this.manager, this.Name);
            group.Id = this.Id;
            group.MemberCount = this.memberCount;
            group.AccountName = this.AccountName;
            group.AccountType = this.AccountType;
            return group;
        }

        #region IContactGroup Members

        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        public IContact[] Members
        {
            get
            {
                return new ContactItem[0];
            }
        }

        public int Id
        {
            get
            {
                return this.Record.RecordId;
            }
            set
            {
                this.Record.RecordId = value;
            }
        }

        public string Name
        {
            get
            {
                return this.Record.RecordName;
            }
            set
            {
                this.Record.RecordName = value;
            }
        }

        public string Note
        {
            get
            {
                return this.Record.RecordNote;
            }
            set
            {
                this.Record.RecordNote = value;
            }
        }

        public string AccountName
        {
            get
            {
                return this.Record.RecordAccountName;
            }
            set
            {
                this.Record.RecordAccountName = value;
            }
        }

        public string AccountType
        {
            get
            {
                return this.Record.RecordAccountType;
            }
            set
            {
                this.Record.RecordAccountType = value;
            }
        }

        /// <summary>
        /// The count is stored on the group, not in the record, so this setter leaves
        /// RecordMemberCount untouched.
        /// </summary>
        public int MemberCount
        {
            get
            {
                return this.memberCount;
            }
            set
            {
                this.memberCount = value;
            }
        }
        #endregion

        /// <summary>
        /// Holds a group's values as public fields. The group's properties read and write RecordId,
        /// RecordName, RecordNote and the two account fields.
        /// </summary>
        public class GroupRecord : DataRecord
        {
            public int RecordId;
            public string Description;

            public string RecordName;
            public string RecordNote;

            public string RecordAccountName;
            public string RecordAccountType;

            public string Owner;

            public int RecordMemberCount;

            public bool IsDirty;

            public GroupRecord()
            {
                // The seed comes from a new Guid's hash instead of the clock, so records created
                // in quick succession get independent sequences rather than the same first number.
                // Random.Next returns a value from 0 to int.MaxValue - 1, so ids are never
                // negative.
                Random r = new Random(Guid.NewGuid().GetHashCode());
                // Using really random number, avoid Id conflicting
                this.RecordId = r.Next();
            }

            public void Reset()
            {
                // Do nothing
            }
        }
    }
}
