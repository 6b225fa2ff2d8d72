using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// A contact group read from a backup; its name, note, account and id live in the record, while
    /// member count and account id are held only on this object.
    /// </summary>
    class ContactGroup : DataItem<ContactGroupRecord>, IContactGroup
    {
        private ContactProvider g_device;
        private int g_memberCount; 
        private int g_accounId;

        internal ContactGroup(ContactProvider device)
        {
            g_device = device;

            // New groups take the provider's default account when one exists; otherwise account id
            // stays 0 and account name and type are left unset.
            ContactAccount account = device.m_accounts.m_defaultAccount;

            if (account != null)
            {
                g_accounId = account.Id;
                AccountName = account.Name;
                AccountType = account.Type;
            }
        }

        internal ContactGroup(ContactProvider device, string name)
            : this(device)
        {
            // Relies on the base class having created a record, since this constructor never
            // assigns one.
            base.Record.name = name;
        }

        internal ContactGroup(ContactProvider device, ContactGroupRecord record)
        {
            g_device = device;
            Record = record;
            ContactAccount account = device.m_accounts.m_defaultAccount;

            if (account != null)
            {
                g_accounId = account.Id;
                AccountName = AccountName ?? account.Name;
                AccountType = AccountType ?? account.Type;
            }    
        }

        public object Clone()
        {
            // The copy starts from the default account, so account name and type are copied over
            // afterwards; note, member ids and account id are not copied.
            ContactGroup group = new ContactGroup(g_device, Name);
            group.Id = Id;

            group.MemberCount = g_memberCount;
            group.AccountName = AccountName;
            group.AccountType = AccountType;

            return group;
        }

        #region IDataItem Members


        /// <summary>
        /// Saving is not performed here and always returns null.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }
        #endregion
        public ContactProvider Provider
        {
            get { return g_device; }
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
                List<IContact> Value = new List<IContact>(); ;
                // A group with no member list yields an empty array rather than null.
                if (MemberIds != null)
                {
                    foreach (string member_id in MemberIds)
                    {  
                        
                        // Each member id must parse as an integer or this throws; a lookup that
                        // finds nothing is added as it is returned.
                        Value.Add(g_device.m_db.getContactById(int.Parse(member_id)));
                    }

                }
                return Value.ToArray();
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
        /// Stored separately from the member ids, so it can differ from Members.Length.
        /// </summary>
        public int MemberCount
        {
            get { return g_memberCount; }
            set { g_memberCount = value; }
        }
        #region IMobileItemSync Members

        public int AccountId
        {
            get { return g_accounId; }
            set { g_accounId = value; }
        }
        #endregion
    }
}
