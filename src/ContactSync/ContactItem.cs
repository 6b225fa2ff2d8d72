/*
 * Wraps a ContactRecord as a syncable contact whose multi-valued fields (groups, emails, phones,
 * IM, SIP, addresses, organizations, websites, nicknames, notes and dates) live in eleven property
 * lists rather than in the record's arrays. The constructor that takes a record copies those
 * arrays into the lists. Each read of Record writes the lists back into the record's array fields.
 * Every list reports its edits to OnPropertyListItemChanged, which moves an unchanged contact to
 * the modified state, and AcceptChanges settles the contact and all eleven lists together. Scalar
 * properties such as GivenName and Id read and write the record directly.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone.Serialization;
namespace ContactSync
{
    internal partial class Contact : SyncDataItem<ContactRecord>, IContact, IDataItem, IIntIdKeyDataItem, IAccount, IMobileItemSync
    {
        /// <summary>
        /// Manager this contact belongs to; GroupProperty.Name reaches through it
        /// (Owner.m_owner.Groups) to turn a stored GroupId into a group name.
        /// </summary>
        private ContactManager m_owner;
        /// <summary>
        /// The only list built with a reference to this contact, because group entries need that
        /// reference to resolve their names through m_owner.
        /// </summary>
        private GroupPropertyList m_groups;
        /// <summary>
        /// Exposed as PhoneNumbers; when loading from a record, entries whose Value is null are
        /// left out.
        /// </summary>
        private NormalPropertyList m_phones;
        private NormalPropertyList m_emails;
        /// <summary>
        /// Exposed as Addresses; when loading from a record, entries whose Street is null are left
        /// out.
        /// </summary>
        private AddressPropertyList m_addresses;
        private NormalPropertyList m_websites;
        private IMPropertyList m_im;
        private OrganizationPropertyList m_organization;
        private DatePropertyList m_dates;
        private StringPropertyList m_nicknames;
        private StringPropertyList m_notes;
        private NormalPropertyList m_sips;

        /// <summary>
        /// Every list is created and hooked to OnPropertyListItemChanged here, so a property list
        /// added later must get the same subscription or edits to it will not mark the contact
        /// modified.
        /// </summary>
        public Contact(ContactManager owner)
        {
            // GroupPropertyList is given this contact, not the manager, and reaches the manager
            // through this field whenever a group name is read.
            this.m_owner = owner;
            m_groups = new GroupPropertyList(this);
            m_emails = new NormalPropertyList();
            m_phones = new NormalPropertyList();
            m_im = new IMPropertyList();
            m_sips = new NormalPropertyList();
            m_addresses = new AddressPropertyList();
            m_organization = new OrganizationPropertyList();
            m_websites = new NormalPropertyList();
            m_nicknames = new StringPropertyList();
            m_notes = new StringPropertyList();
            m_dates = new DatePropertyList();
            m_groups.ItemChanged += OnPropertyListItemChanged;
            m_emails.ItemChanged += OnPropertyListItemChanged;
            m_phones.ItemChanged += OnPropertyListItemChanged;
            m_im.ItemChanged += OnPropertyListItemChanged;
            m_sips.ItemChanged += OnPropertyListItemChanged;
            m_addresses.ItemChanged += OnPropertyListItemChanged;
            m_organization.ItemChanged += OnPropertyListItemChanged;
            m_websites.ItemChanged += OnPropertyListItemChanged;
            m_nicknames.ItemChanged += OnPropertyListItemChanged;
            m_notes.ItemChanged += OnPropertyListItemChanged;
            m_dates.ItemChanged += OnPropertyListItemChanged;
        }
        /// <summary>
        /// Chains to the other constructor first, so all lists exist and are subscribed before any
        /// entry from the record is added to them.
        /// </summary>
        public Contact(ContactManager owner, ContactRecord record)
            : this(owner)
        {
            // This class overrides only the Record getter, so this assignment uses the base
            // setter; the loops below then read from the same argument.
            Record = record;
            
            if (record.Groups != null)
            {
                // Adding to a list fires ItemChanged, but the handler only acts in the Unchanged
                // state, so loading does not itself mark the contact modified unless the state is
                // already Unchanged at this point.
                foreach (ContactRecord.GroupPropertyRecord propertyRecord in record.Groups)
                {
                    // m_groups.Add() creates the item and calls Add(item), which dispatches to
                    // GroupPropertyList's override and sets the entry's Owner, so its Name can
                    // later resolve the group.
                    var property = m_groups.Add();
                    property.Record = propertyRecord;
                }
            }
            
            if (record.Emails != null)
            {
                foreach (ContactRecord.NormalPropertyRecord propertyRecord in record.Emails)
                {
                    // Emails with a null Value are never put in m_emails, and the Record getter
                    // rebuilds Emails from that list, so such entries are gone from the record on
                    // its next read.
                    if (propertyRecord.Value != null)
                    {
                        var property = m_emails.Add();
                        property.Record = propertyRecord;
                    }
                }
            }
            
            if (record.PhoneNumbers != null)
            {
                foreach (ContactRecord.NormalPropertyRecord propertyRecord in record.PhoneNumbers)
                {
                    // Same null-Value filter as emails; for example, three stored numbers with one
                    // null Value give two entries in PhoneNumbers.
                    if (propertyRecord.Value != null)
                    {
                        var property = m_phones.Add();
                        property.Record = propertyRecord;
                    }
                }
            }
            
            if (record.IMAddresses != null)
            {
                // IM, SIP, organization, website, nickname, note, date and group entries are
                // loaded without any null check on their fields.
                foreach (ContactRecord.IMAddressPropertyRecord propertyRecord in record.IMAddresses)
                {
                    var property = m_im.Add();
                    property.Record = propertyRecord;
                }
            }
            
            if (record.Sips != null)
            {
                foreach (ContactRecord.NormalPropertyRecord propertyRecord in record.Sips)
                {
                    var property = m_sips.Add();
                    property.Record = propertyRecord;
                }
            }
            
            if (record.Addresses != null)
            {
                foreach (ContactRecord.AddressPropertyRecord propertyRecord in record.Addresses)
                {
                    // An address is kept only when Street is non-null; one with City and
                    // PostalCode set but no Street is dropped.
                    if (propertyRecord.Street != null)
                    {
                        var property = m_addresses.Add();
                        property.Record = propertyRecord;
                    }
                }
            }
            
            if (record.Organizations != null)
            {
                foreach (ContactRecord.OrganizationPropertyRecord propertyRecord in record.Organizations)
                {
                    var property = m_organization.Add();
                    property.Record = propertyRecord;
                }
            }
            
            if (record.Websites != null)
            {
                foreach (ContactRecord.NormalPropertyRecord propertyRecord in record.Websites)
                {
                    var property = m_websites.Add();
                    property.Record = propertyRecord;
                }
            }
            
            if (record.NickNames != null)
            {
                foreach (ContactRecord.StringPropertyRecord propertyRecord in record.NickNames)
                {
                    var property = m_nicknames.Add();
                    property.Record = propertyRecord;
                }
            }
            
            if (record.Notes != null)
            {
                foreach (ContactRecord.StringPropertyRecord propertyRecord in record.Notes)
                {
                    var property = m_notes.Add();
                    property.Record = propertyRecord;
                }
            }
            
            if (record.Dates != null)
            {
                foreach (ContactRecord.DatePropertyRecord propertyRecord in record.Dates)
                {
                    var property = m_dates.Add();
                    property.Record = propertyRecord;
                }
            }
        }
        /// <summary>
        /// Only Add and Change mark the contact; any other action, removal included, leaves
        /// ItemState unchanged.
        /// </summary>
        private void OnPropertyListItemChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Change:
                    {
                        // SetModified is called only from Unchanged, so a contact already in
                        // another state, such as newly added, keeps that state.
                        if (ItemState == DataItemState.Unchanged)
                            SetModified(); // 设置状态为修改
                    }
                    break;
            }
        }
        /// <summary>
        /// Each read copies the current contents of every property list into the base record's
        /// array fields, so list edits reach the record with no separate step; the scalar
        /// properties below also go through this getter, so every one of their reads or writes runs
        /// this refresh too.
        /// </summary>
        public override ContactRecord Record
        {
            get
            {
                ContactRecord record = base.Record;
                record.Groups = m_groups.GetRecords<ContactRecord.GroupPropertyRecord>(); // 记录保持同步
                record.Emails = m_emails.GetRecords<ContactRecord.NormalPropertyRecord>(); // 记录保持同步
                record.PhoneNumbers = m_phones.GetRecords<ContactRecord.NormalPropertyRecord>(); // 记录保持同步
                record.IMAddresses = m_im.GetRecords<ContactRecord.IMAddressPropertyRecord>(); // 记录保持同步
                record.Sips = m_sips.GetRecords<ContactRecord.NormalPropertyRecord>(); // 记录保持同步
                record.Addresses = m_addresses.GetRecords<ContactRecord.AddressPropertyRecord>(); // 记录保持同步
                record.Organizations = m_organization.GetRecords<ContactRecord.OrganizationPropertyRecord>(); // 记录保持同步
                record.Websites = m_websites.GetRecords<ContactRecord.NormalPropertyRecord>(); // 记录保持同步
                record.NickNames = m_nicknames.GetRecords<ContactRecord.StringPropertyRecord>(); // 记录保持同步
                record.Notes = m_notes.GetRecords<ContactRecord.StringPropertyRecord>(); // 记录保持同步
                record.Dates = m_dates.GetRecords<ContactRecord.DatePropertyRecord>(); // 记录保持同步
                return record;
            }
        }
        /// <summary>
        /// A property list added to this class needs a call here as well as its subscription in the
        /// constructor and its assignment in the Record getter.
        /// </summary>
        public override void AcceptChanges()
        {
            // 更新记录保持同步
            base.AcceptChanges();
            // 还有属性列表，也需要更新其属性记录
            m_groups.AcceptChanges();
            m_emails.AcceptChanges();
            m_phones.AcceptChanges();
            m_im.AcceptChanges();
            m_sips.AcceptChanges();
            m_addresses.AcceptChanges();
            m_organization.AcceptChanges();
            m_websites.AcceptChanges();
            m_nicknames.AcceptChanges();
            m_notes.AcceptChanges();
            m_dates.AcceptChanges();
        }
        /// <summary>
        /// Name fields pass through Record, so each access also runs the list refresh in the
        /// getter; these setters do not call SetModified themselves.
        /// </summary>
        public string GivenName { get { return Record.GivenName; } set { Record.GivenName = value; } }
        public string MiddleName { get { return Record.MiddleName; } set { Record.MiddleName = value; } }
        public string FamilyName { get { return Record.FamilyName; } set { Record.FamilyName = value; } }
        public string FormalName { get { return Record.FormalName; } set { Record.FormalName = value; } }
        public byte[] PictureData { get { return Record.PictureData; } set { Record.PictureData = value; } }
        public string Picture { get { return Record.Picture; } set { Record.Picture = value; } }
        public string RingTone { get { return Record.RingTone; } set { Record.RingTone = value; } }
        /// <summary>
        /// Converted with DateTimeConverter in both directions, so the record keeps its stored form
        /// while callers see a DateTime.
        /// </summary>
        public DateTime CreateTime { get { return DateTimeConverter.Unify(Record.CreateTime); } set { Record.CreateTime = DateTimeConverter.UnifyFromDateTime(value); } }
        public DateTime ModifiedTime { get { return DateTimeConverter.Unify(Record.ModifiedTime); } set { Record.ModifiedTime = DateTimeConverter.UnifyFromDateTime(value); } }
        public string Prefix { get { return Record.Prefix; } set { Record.Prefix = value; } }
        public string Suffix { get { return Record.Suffix; } set { Record.Suffix = value; } }
        public string GivenPronunciation { get { return Record.GivenPronunciation; } set { Record.GivenPronunciation = value; } }
        public string FamilyPronunciation { get { return Record.FamilyPronunciation; } set { Record.FamilyPronunciation = value; } }
        public string MiddlePronunciation { get { return Record.MiddlePronunciation; } set { Record.MiddlePronunciation = value; } }
        public bool Favorited { get { return Record.Favorited; } set { Record.Favorited = value; } }
        /// <summary>
        /// These return the contact's own list objects, so edits made by callers raise ItemChanged
        /// and can mark the contact modified.
        /// </summary>
        public IContactGroupPropertyList Groups { get { return m_groups; } }
        public IContactNormalPropertyList PhoneNumbers { get { return m_phones; } }
        public IContactNormalPropertyList Emails { get { return m_emails; } }

        public IContactIMPropertyList IMAddresses { get { return m_im; } }
        public IContactAddressPropertyList Addresses { get { return m_addresses; } }
        public IContactOrganizationPropertyList Organizations { get { return m_organization; } }
        public IContactNormalPropertyList Websites { get { return m_websites; } }
        public IContactStringPropertyList NickNames { get { return m_nicknames; } }
        public IContactStringPropertyList Notes { get { return m_notes; } }

        public IContactDatePropertyList Dates { get { return m_dates; } }
        public IContactNormalPropertyList Sips { get { return m_sips; } }

        /// <summary>
        /// Id, account name and account type are read and written on the record in the same way as
        /// the name fields.
        /// </summary>
        public int Id { get { return Record.Id; } set { Record.Id = value; } }
        public string AccountName { get { return Record.AccountName; } set { Record.AccountName = value; } }
        public string AccountType { get { return Record.AccountType; } set { Record.AccountType = value; } }

        /// <summary>
        /// 联系人名
        /// </summary>
        public string FullName
        {
            get
            {
                // A non-empty stored FullName is returned as is; otherwise ContactName composes
                // the name from the given, middle and family parts, and the null or empty FullName
                // is passed along with them.
                string full = Record.FullName;
                if (!string.IsNullOrEmpty(full))
                    return full;

                ContactName contactName
                    = new ContactName(Record.FullName, Record.GivenName, Record.MiddleName, Record.FamilyName);
                return contactName.Full;
            }
            set { Record.FullName = value; }
        }

        /// <summary>
        /// Explicit implementation, reachable only through an IMobileItemSync reference; it passes
        /// the caller's handler and state to CreateSyncTask and returns that task.
        /// </summary>
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler handler, object state)
        {
            return CreateSyncTask(handler, state);
        }
    }
}
