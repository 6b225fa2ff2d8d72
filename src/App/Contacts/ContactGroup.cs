/*
 * Represents a contact group backed by a ContactGroupRecord, reading the name, note, row id,
 * account fields and member id strings straight from that record. Each group is tied to a
 * ContactProvider. The provider's default account supplies the account id and fills in the account
 * name and type where the record lacks them. Members turns the stored member ids into contacts
 * through the provider's contact list on every read. MemberCount and AccountId are kept in fields
 * outside the record.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Contacts
{
    class ContactGroup : DataItem<ContactGroupRecord>, IContactGroup
    {
        private ContactProvider provider;
        private int memberCount; 
        private int accountId;

        internal ContactGroup(ContactProvider provider)
        {
            this.provider = provider;

            // Uses the provider's default account if there is one; otherwise the account fields
            // stay unset.
            ContactAccount account = provider.m_accounts.m_defaultAccount;

            if (account != null)
            {
                accountId = account.Id;
                AccountName = account.Name;
                AccountType = account.Type;
            }
        }

        internal ContactGroup(ContactProvider provider, string name)
            : this(provider)
        {
            // Runs after the chained constructor, so the account defaults are already in place.
            base.Record.name = name;
        }

        internal ContactGroup(ContactProvider provider, ContactGroupRecord record)
        {
            this.provider = provider;
            Record = record;
            ContactAccount account = provider.m_accounts.m_defaultAccount;

            if (account != null)
            {
                accountId = account.Id;
                // Values already in the record are kept; only a null name or type falls back to
                // the default account, while accountId is always taken from it when a default
                // exists.
                AccountName = AccountName ?? account.Name;
                AccountType = AccountType ?? account.Type;
            }    
        }

        public object Clone()
        {
            // Builds through the name constructor, so AccountId comes from the provider's default
            // account rather than this group; Id, member count and account name and type are
            // copied over afterwards.
            ContactGroup group = new ContactGroup(provider, Name);
            group.Id = Id;

            group.MemberCount = memberCount;
            group.AccountName = AccountName;
            group.AccountType = AccountType;

            return group;
        }

        #region IDataItem Members


        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion
        public ContactProvider Provider
        {
            get { return provider; }
        }
        public string ExternalId { get {
            return Record.ExternalId;
        } }
        public List<string> MemberIds
        {
            get
            {
                return Record.members;
            }
        }
        #region IContactGroup Members
        /// <summary>
        /// Members belong to current Group
        /// </summary>
        /// 
        public IContact[] Members
        {
            get
            {
                List<IContact> members = new List<IContact>();
                // A null member list gives an empty array.
                if (MemberIds != null)
                {
                    foreach (string memberId in MemberIds)
                    {  
                        
                        // Each id string must parse as an int, or int.Parse throws and the whole
                        // read fails; for example "12" looks up contact 12. Result order follows
                        // MemberIds.
                        members.Add(provider.m_contacts.getContactById(int.Parse(memberId)));
                    }

                }
                return members.ToArray();
            }
        }

        #endregion
        #region IIntIdKeyDataItem Members

        public int Id
        {
            get { return Record.ROWID; }
            set { Record.ROWID = value; }
        }
        #endregion

        #region IDataItem Members

        public string Name
        {
            get { return Record.name; }
            set { Record.name = value; }
        }

        public string Note
        {
            get { return Record.groupNote; }
            set { Record.groupNote = value; }
        }

        #endregion

        #region IAccount Members

        public string AccountName
        {
            get { return Record.account_name; }
            set { Record.account_name = value; }
        }

        public string AccountType
        {
            get { return Record.account_type; }
            set { Record.account_type = value; }
        }

        #endregion

        /// <summary>
        /// Stored separately and not derived from MemberIds, so it can differ from Members.Length
        /// unless callers keep the two in step.
        /// </summary>
        public int MemberCount
        {
            get { return memberCount; }
            set { memberCount = value; }
        }
        #region IMobileItemSync Members

        public int AccountId
        {
            get { return accountId; }
            set { accountId = value; }
        }
        #endregion
    }
}
