/*
 * Wraps a contact record so it can be edited as a contact whose multi-valued parts (groups,
 * emails, phone numbers, IM addresses, SIP entries, addresses, organizations, websites, nicknames,
 * notes and dates) each live in their own property list of wrapped sub-records. The constructor
 * that takes a record fills every list from the record's arrays, and the Record getter writes the
 * lists back into the base record each time it is read. Change events from every list are
 * forwarded to one handler that marks the contact modified. AcceptChanges clears the contact first
 * and then each list. Nested classes supply the property wrappers and the lists that add items by
 * label, label id or value and reassign ids.
 */
using System;
using ZALRELIN.Device.BlackBerry.Serialization;
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    partial class ContactItem : DummyAsyncDataItem<ContactRecord>, IContact
    {
        /// <summary>
        /// Used only by GroupProperty.Name, through the contact back-reference, to look up group
        /// names by id.
        /// </summary>
        MobileContactManager m_contactMgr;
        /// <summary>
        /// The only list built with a reference to this contact, so its items can reach
        /// m_contactMgr.
        /// </summary>
        GroupPropertyList m_groups;
        NormalPropertyList m_emails;
        NormalPropertyList m_phoneNumbers;
        IMPropertyList m_imAddresses;
        NormalPropertyList m_sips;
        AddressPropertyList m_addresses;
        OrganizationPropertyList m_organizations;
        NormalPropertyList m_websites;
        StringPropertyList m_nickNames;
        StringPropertyList m_notes;
        DatePropertyList m_dates;

        /// <summary>
        /// Builds empty lists and attaches the change handler to each one. Because the record
        /// constructor chains here first, the handlers are already attached when that constructor
        /// fills the lists.
        /// </summary>
        public ContactItem(MobileContactManager contactMgr)
        {
            m_contactMgr = contactMgr;
            // GroupPropertyList receives this contact and hands it to each group item it stores;
            // the other lists need no back-reference.
            m_groups = new GroupPropertyList(this);
            m_emails = new NormalPropertyList();
            m_phoneNumbers = new NormalPropertyList();
            m_imAddresses = new IMPropertyList();
            m_addresses = new AddressPropertyList();
            m_sips = new NormalPropertyList();
            m_organizations = new OrganizationPropertyList();
            m_websites = new NormalPropertyList();
            m_nickNames = new StringPropertyList();
            m_dates = new DatePropertyList();
            m_notes = new StringPropertyList();

            // pass the notifications of sub-records up
            ((DataItemListInternal)m_groups).ItemChanged += OnPropertyChanged;
            ((DataItemListInternal)m_emails).ItemChanged += OnPropertyChanged;
            ((DataItemListInternal)m_phoneNumbers).ItemChanged += OnPropertyChanged;
            ((DataItemListInternal)m_imAddresses).ItemChanged += OnPropertyChanged;
            ((DataItemListInternal)m_sips).ItemChanged += OnPropertyChanged;
            ((DataItemListInternal)m_addresses).ItemChanged += OnPropertyChanged;
            ((DataItemListInternal)m_organizations).ItemChanged += OnPropertyChanged;
            ((DataItemListInternal)m_websites).ItemChanged += OnPropertyChanged;
            ((DataItemListInternal)m_nickNames).ItemChanged += OnPropertyChanged;
            ((DataItemListInternal)m_dates).ItemChanged += OnPropertyChanged;
            ((DataItemListInternal)m_notes).ItemChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Loads an existing record: each sub-record array is copied into its list as wrapped
        /// items, in array order. The lists start empty, so no item is duplicated.
        /// </summary>
        public ContactItem(MobileContactManager contactMgr, ContactRecord record)
            : this(contactMgr)
        {
            // Record has only a getter in this class, so this assignment uses the base class
            // setter and stores the record as the contact's own.
            Record = record;
            foreach (ContactRecord.GroupPropertyRecord group in record.Groups)
            {
                // Add() creates an empty GroupProperty and passes it to the overridden
                // Add(GroupProperty), which sets the contact back-reference; the next line then
                // replaces the empty sub-record with the loaded one.
                GroupProperty item = m_groups.Add();
                item.Record = group;
            }
            foreach (ContactRecord.NormalPropertyRecord email in record.Emails)
            {
                NormalProperty item = m_emails.Add();
                item.Record = email;
            }
            foreach (ContactRecord.NormalPropertyRecord phone in record.PhoneNumbers)
            {
                NormalProperty item = m_phoneNumbers.Add();
                item.Record = phone;
            }

            foreach (ContactRecord.IMAddressPropertyRecord im in record.IMAddresses)
            {
                IMProperty item = m_imAddresses.Add();
                item.Record = im;
            }
            foreach (ContactRecord.NormalPropertyRecord sip in record.Sips)
            {
                NormalProperty item = m_sips.Add();
                item.Record = sip;
            }
            foreach (ContactRecord.AddressPropertyRecord address in record.Addresses)
            {
                AddressProperty item = m_addresses.Add();
                item.Record = address;
            }
            foreach (ContactRecord.OrganizationPropertyRecord org in record.Organizations)
            {
                OrganizationProperty item = m_organizations.Add();
                item.Record = org;
            }
            foreach (ContactRecord.NormalPropertyRecord website in record.Websites)
            {
                NormalProperty item = m_websites.Add();
                item.Record = website;
            }
            foreach (ContactRecord.StringPropertyRecord nick in record.NickNames)
            {
                StringProperty item = m_nickNames.Add();
                item.Record = nick;
            }
            foreach (ContactRecord.StringPropertyRecord note in record.Notes)
            {
                StringProperty item = m_notes.Add();
                item.Record = note;
            }
            foreach (ContactRecord.DatePropertyRecord date in record.Dates)
            {
                DateProperty item = m_dates.Add();
                item.Record = date;
            }
        }

        /// <summary>
        /// Raises the contact's state only when it is Unchanged. A contact already in another state
        /// keeps it, so repeated sub-item edits never call SetModified twice.
        /// </summary>
        void OnPropertyChanged(object sender, DataItemChangeEventArgs e)
        {
            // Add, Delete and Change on any list item count as a change to the contact; any other
            // action is ignored.
            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Delete:
                case DataItemAction.Change:
                    {
                        if (ItemState == DataItemState.Unchanged)
                            SetModified();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each read copies the current contents of all eleven lists into the base record's arrays
        /// with GetRecords and returns that same record object. Edits made through the lists
        /// therefore show up in the result. Every scalar property below goes through this getter,
        /// so each of their reads and writes also rebuilds all eleven arrays.
        /// </summary>
        public override ContactRecord Record
        {
            get
            {
                ContactRecord record = base.Record;
                record.Groups = m_groups.GetRecords<ContactRecord.GroupPropertyRecord>();
                record.Emails = m_emails.GetRecords<ContactRecord.NormalPropertyRecord>();
                record.PhoneNumbers = m_phoneNumbers.GetRecords<ContactRecord.NormalPropertyRecord>();
                record.IMAddresses = m_imAddresses.GetRecords<ContactRecord.IMAddressPropertyRecord>();
                record.Sips = m_sips.GetRecords<ContactRecord.NormalPropertyRecord>();
                record.Addresses = m_addresses.GetRecords<ContactRecord.AddressPropertyRecord>();
                record.Organizations = m_organizations.GetRecords<ContactRecord.OrganizationPropertyRecord>();
                record.Websites = m_websites.GetRecords<ContactRecord.NormalPropertyRecord>();
                record.NickNames = m_nickNames.GetRecords<ContactRecord.StringPropertyRecord>();
                record.Notes = m_notes.GetRecords<ContactRecord.StringPropertyRecord>();
                record.Dates = m_dates.GetRecords<ContactRecord.DatePropertyRecord>();
                return record;
            }
        }

        /// <summary>
        /// Clears the contact's own state first, then each list in turn, so neither the contact nor
        /// any sub-item is left marked changed.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();
            m_groups.AcceptChanges();
            m_emails.AcceptChanges();
            m_phoneNumbers.AcceptChanges();
            m_imAddresses.AcceptChanges();
            m_sips.AcceptChanges();
            m_addresses.AcceptChanges();
            m_organizations.AcceptChanges();
            m_websites.AcceptChanges();
            m_nickNames.AcceptChanges();
            m_notes.AcceptChanges();
            m_dates.AcceptChanges();
        }

        public string GivenName
        {
            get { return Record.GivenName; }
            set { Record.GivenName = value; }
        }

        public string MiddleName
        {
            get { return Record.MiddleName; }
            set { Record.MiddleName = value; }
        }

        public string FamilyName
        {
            get { return Record.FamilyName; }
            set { Record.FamilyName = value; }
        }

        public string FormalName
        {
            get { return Record.FormalName; }
            set { Record.FormalName = value; }
        }

        public byte[] PictureData
        {
            get { return Record.PictureData; }
            set { Record.PictureData = value; }
        }

        public string Picture
        {
            get { return Record.Picture; }
            set { Record.Picture = value; }
        }

        public string RingTone
        {
            get { return Record.RingTone; }
            set { Record.RingTone = value; }
        }

        /// <summary>
        /// The record holds the value after ToUtcIfSet and the getter converts it back with
        /// ToLocalIfSet, so callers see the local form of the stored time.
        /// </summary>
        public DateTime CreateTime
        {
            get { return StorageHelper.ToLocalIfSet(Record.CreateTime); }
            set { Record.CreateTime = StorageHelper.ToUtcIfSet(value); }
        }


        /// <summary>
        /// Converted the same way as CreateTime: ToUtcIfSet on write, ToLocalIfSet on read.
        /// </summary>
        public DateTime ModifiedTime
        {
            get { return StorageHelper.ToLocalIfSet(Record.ModifiedTime); }
            set { Record.ModifiedTime = StorageHelper.ToUtcIfSet(value); }
        }

        public string Prefix
        {
            get { return Record.Prefix; }
            set { Record.Prefix = value; }
        }

        public string Suffix
        {
            get { return Record.Suffix; }
            set { Record.Suffix = value; }
        }

        public string GivenPronunciation
        {
            get { return Record.GivenPronunciation; }
            set { Record.GivenPronunciation = value; }
        }

        public string FamilyPronunciation
        {
            get { return Record.FamilyPronunciation; }
            set { Record.FamilyPronunciation = value; }
        }

        public string MiddlePronunciation
        {
            get { return Record.MiddlePronunciation; }
            set { Record.MiddlePronunciation = value; }
        }

        public bool Favorited
        {
            get { return Record.Favorited; }
            set { Record.Favorited = value; }
        }

        /// <summary>
        /// The lists are returned as their interfaces rather than copied, so changes made through
        /// them reach Record on its next read and also raise the change handler.
        /// </summary>
        public IContactGroupPropertyList Groups
        {
            get { return m_groups; }
        }

        public IContactNormalPropertyList PhoneNumbers
        {
            get { return m_phoneNumbers; }
        }

        public IContactNormalPropertyList Emails
        {
            get { return m_emails; }
        }

        public IContactIMPropertyList IMAddresses
        {
            get { return m_imAddresses; }
        }

        public IContactAddressPropertyList Addresses
        {
            get { return m_addresses; }
        }

        public IContactOrganizationPropertyList Organizations
        {
            get { return m_organizations; }
        }

        public IContactNormalPropertyList Websites
        {
            get { return m_websites; }
        }

        public IContactStringPropertyList NickNames
        {
            get { return m_nickNames; }
        }

        public IContactStringPropertyList Notes
        {
            get { return m_notes; }
        }

        public IContactDatePropertyList Dates
        {
            get { return m_dates; }
        }

        public IContactNormalPropertyList Sips
        {
            get { return m_sips; }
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

        /// <summary>
        /// The getter composes the name with ContactName.GetFullName, from the stored FullName, the
        /// name parts, the flag true and FamilyGivenName order. The setter stores only the raw
        /// value that becomes the helper's first argument.
        /// </summary>
        public string FullName
        {
            get { return ContactName.GetFullName(Record.FullName, GivenName, MiddleName, FamilyName, Prefix, Suffix, true, NameOrder.FamilyGivenName); }
            set { Record.FullName = value; }
        }

        /// <summary>
        /// Returns the task from CreateDummyTask with the caller's callback and state; this method
        /// does no other work.
        /// </summary>
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler callback, object userState)
        {
            return CreateDummyTask(callback, userState);
        }

        /// <summary>
        /// Base wrapper for a single sub-record of type T. Id reads and writes the record's id,
        /// which the lists' Find and SetId use. Clone produces a wrapper of the same runtime type
        /// that holds its own cloned record.
        /// </summary>
        internal class ContactPropertyBase<T> : DataItem<T>, IContactProperty, ICloneable
            where T : ContactRecord.PropertyRecord, new()
        {
            public int Id
            {
                get { return Record.Id; }
                set { Record.Id = value; }
            }

            public virtual void CopyFrom(ContactPropertyBase<T> inner)
            {
                // Assigns a clone of the source record, not the source record itself, so later
                // edits to the copy do not reach the original.
                Record = (T)inner.Record.Clone();
            }

            public virtual object Clone()
            {
                // CreateInstance on the runtime type needs a public parameterless constructor,
                // which each concrete property class declares. A GroupProperty made this way has
                // no contact until a group list's Add(GroupProperty) sets it.
                ContactPropertyBase<T> clone = (ContactPropertyBase<T>)Activator.CreateInstance(GetType());
                clone.CopyFrom(this);
                return clone;
            }

        }
        /// <summary>
        /// Adds the label Name shared by every labelled property kind; the named lists search and
        /// create items by it.
        /// </summary>
        internal class NamedPropertyBase<T> : ContactPropertyBase<T>, INamedProperty
            where T : ContactRecord.NamedPropertyRecord, new()
        {
            public string Name
            {
                get { return Record.Name; }
                set { Record.Name = value; }
            }
        }
        /// <summary>
        /// Adds the Value text and the integer Primary on top of the label, for emails, phone
        /// numbers, SIP entries, websites and, through IMProperty, IM addresses.
        /// </summary>
        internal class NormalPropertyBase<T> : NamedPropertyBase<T>, IContactNormalProperty
            where T : ContactRecord.NormalPropertyRecord, new()
        {
            public string Value
            {
                get { return Record.Value; }
                set { Record.Value = value; }
            }

            public int Primary
            {
                get { return Record.Primary; }
                set { Record.Primary = value; }
            }
        }
        internal class NormalProperty : NormalPropertyBase<ContactRecord.NormalPropertyRecord> { }
        /// <summary>
        /// Unlabelled text value, used for nicknames and notes. The value constructor is what
        /// StringPropertyList.Add(string) uses.
        /// </summary>
        internal class StringProperty : ContactPropertyBase<ContactRecord.StringPropertyRecord>, IContactStringProperty
        {
            public StringProperty()
            {
            }

            public StringProperty(string value)
            {
                Record.Value = value;
            }

            public string Value
            {
                get { return Record.Value; }
                set { Record.Value = value; }
            }
        }
        /// <summary>
        /// Stores only the group id. Name is not kept in the record but is looked up in the contact
        /// manager's groups on each read.
        /// </summary>
        internal class GroupProperty : ContactPropertyBase<ContactRecord.GroupPropertyRecord>, IContactGroupProperty
        {
            /// <summary>
            /// Set either by the constructor or by GroupPropertyList.Add(GroupProperty). Name reads
            /// through it, so it must be set before Name is read.
            /// </summary>
            internal ContactItem contact;

            public GroupProperty()
            {
            }

            public GroupProperty(ContactItem contact)
            {
                this.contact = contact;
            }

            public int GroupId
            {
                get { return Record.GroupId; }
                set { Record.GroupId = value; }
            }

            public string Name
            {
                get
                {
                    // Find runs with the current GroupId; when no group matches, Name returns
                    // String.Empty rather than null.
                    IContactGroup group = contact.m_contactMgr.Groups.Find(GroupId);
                    return group == null ? String.Empty : group.Name;
                }
            }
        }
        /// <summary>
        /// Adds ServiceProvider to the labelled value and primary flag of the base.
        /// </summary>
        internal class IMProperty : NormalPropertyBase<ContactRecord.IMAddressPropertyRecord>, IContactIMProperty
        {
            public string ServiceProvider
            {
                get { return Record.ServiceProvider; }
                set { Record.ServiceProvider = value; }
            }
        }
        internal class AddressProperty : NamedPropertyBase<ContactRecord.AddressPropertyRecord>, IAddressProperty
        {
            public AddressProperty()
            {
            }

            public AddressProperty(string name)
            {
                Record.Name = name;
            }

            public string Country
            {
                get { return Record.Country; }
                set { Record.Country = value; }
            }

            public string Province
            {
                get { return Record.Province; }
                set { Record.Province = value; }
            }

            public string City
            {
                get { return Record.City; }
                set { Record.City = value; }
            }

            public string Street
            {
                get { return Record.Street; }
                set { Record.Street = value; }
            }

            public string Address
            {
                get { return Record.Address; }
                set { Record.Address = value; }
            }

            public string PostalCode
            {
                get { return Record.PostalCode; }
                set { Record.PostalCode = value; }
            }

            public string POBox
            {
                get { return Record.POBox; }
                set { Record.POBox = value; }
            }

            public string ExtendedData
            {
				get { return Record.ExtendedData; }
				set { Record.ExtendedData = value; }
            }
        }
        /// <summary>
        /// Labelled company entry. Only Name, Company and Title can be set through a constructor;
        /// the other fields keep their record defaults until assigned.
        /// </summary>
        internal class OrganizationProperty : NamedPropertyBase<ContactRecord.OrganizationPropertyRecord>, IOrganizationProperty
        {
            public OrganizationProperty()
            {
            }

            /// <summary>
            /// Used by OrganizationPropertyList.Add(name, company, title).
            /// </summary>
            public OrganizationProperty(string name, string company, string title)
            {
                Record.Name = name;
                Record.Company = company;
                Record.Title = title;
            }

            public string Company
            {
                get { return Record.Company; }
                set { Record.Company = value; }
            }

            public string Department
            {
				get { return Record.Department; }
				set { Record.Department = value; }
            }

            public string Job
            {
                get { return Record.Job; }
                set { Record.Job = value; }
            }

            public string Title
            {
                get { return Record.Title; }
                set { Record.Title = value; }
            }

            public string Symbol
            {
				get { return Record.Symbol; }
				set { Record.Symbol = value; }
            }

            public string CompanyPronunciation
            {
				get { return Record.CompanyPronunciation; }
				set { Record.CompanyPronunciation = value; }
            }

            public string OfficeLocation
            {
				get { return Record.OfficeLocation; }
				set { Record.OfficeLocation = value; }
            }
        }
        /// <summary>
        /// Labelled date. Like the contact's times, it is stored after ToUtcIfSet and read back
        /// through ToLocalIfSet.
        /// </summary>
        internal class DateProperty : NamedPropertyBase<ContactRecord.DatePropertyRecord>, IContactDateProperty
        {
            public DateProperty()
            {
            }
            public DateProperty(string name, DateTime value)
            {
                Record.Name = name;
                // The constructor converts the value in the same way as the Value setter, so both
                // ways of creating a date store the same form.
                Record.Value = StorageHelper.ToUtcIfSet(value);
            }

            public DateTime Value
            {
                get { return StorageHelper.ToLocalIfSet(Record.Value); }
                set { Record.Value = StorageHelper.ToUtcIfSet(value); }
            }
        }
        internal partial class PropertyListBase<T, U> : DataItemList<T, U>, IContactPropertyList<U>
            where T : class, IDataItem, U, new()
            where U : class, IContactProperty
        {
            /// <summary>
            /// Only set through the constructor that takes a contact. In this class only
            /// GroupPropertyList uses it, so in every other list it stays null.
            /// </summary>
            protected ContactItem contact;

            public PropertyListBase()
            {
            }
            public PropertyListBase(ContactItem contact)
                : this()
            {
                this.contact = contact;
            }
            /// <summary>
            /// Creates an empty item with T's parameterless constructor and passes it to the
            /// virtual Add(T). Subclass overrides such as GroupPropertyList's therefore run before
            /// the item is returned for the caller to fill in.
            /// </summary>
            public virtual T Add()
            {
                T item = new T();
                Add(item);
                return item;
            }
            U IContactPropertyList<U>.Add()
            {
                return Add();
            }
            /// <summary>
            /// Find looks an item up by its record Id through DataItemList.
            /// </summary>
            U IContactPropertyList<U>.Find(int id)
            {
                return Find(id);
            }
            void IContactPropertyList<U>.RejectChanges()
            {
                RejectChanges();
            }
        }
        internal class GroupPropertyList : PropertyListBase<GroupProperty, IContactGroupProperty>, IContactGroupPropertyList
        {
            public GroupPropertyList(ContactItem contact)
                : base(contact)
            {
            }

            /// <summary>
            /// Every group item stored through this path, including those created by the
            /// parameterless Add() and by the record constructor, gets the list's contact so its
            /// Name lookup can reach the manager.
            /// </summary>
            public override void Add(GroupProperty item)
            {
                item.contact = contact;
                base.Add(item);
            }

            /// <summary>
            /// The item is built with the contact already set, so this method calls base.Add
            /// directly and skips the override above. Duplicate group ids are not checked here.
            /// </summary>
            public IContactGroupProperty Add(int groupid)
            {
                GroupProperty item = new GroupProperty(contact);
                item.GroupId = groupid;
                base.Add(item);
                return item;
            }
            /// <summary>
            /// Linear scan that returns true at the first item with a matching GroupId, and false
            /// for an empty list.
            /// </summary>
            public bool Contains(int groupid)
            {
                foreach (GroupProperty item in this)
                {
                    if (item.GroupId == groupid) return true;
                }
                return false;
            }
        }
        internal class NamedPropertyListBase<T, U> : PropertyListBase<T, U>, INamedPropertyList<U> 
            where T : class, U, new()
            where U : class, INamedProperty
        {
            public NamedPropertyListBase()
            {
            }

            /// <summary>
            /// A numeric label id is stored as its decimal string in Name; for example, id 2
            /// becomes the label "2".
            /// </summary>
            public U AddByLabelId(int id)
            {
                return Add(id.ToString());
            }
            /// <summary>
            /// Goes through base.Add() so the virtual Add(T) and any override run, and then sets
            /// the label through the interface.
            /// </summary>
            public U Add(string name)
            {
                T item = base.Add();
                U record = item;
                record.Name = name;
                return record;
            }

            /// <summary>
            /// Returns the first item whose Name equals the given name under case-sensitive string
            /// equality, or null when none matches. The cast to T holds because the list only
            /// stores T items.
            /// </summary>
            public U FindByName(string name)
            {
                foreach (U item in this)
                {
                    T record = (T)item;
                    if (record.Name == name)
                    {
                        return item;
                    }
                }
                return null;
            }
            U INamedPropertyList<U>.Add(string name)
            {
                return Add(name);
            }

            U INamedPropertyList<U>.Add(int id)
            {
                return AddByLabelId(id);
            }
        }
        internal class NormalPropertyListBase<T,U> : NamedPropertyListBase<T, U>
            where T : class, U, new()
            where U : class, IContactNormalProperty
        {
            /// <summary>
            /// Creates the labelled item through Add(name) and then sets its value. The label-id
            /// overload turns the id into its decimal string first, so 3 with "x" adds an item
            /// labelled "3" with value "x".
            /// </summary>
            public U AddWithValue(string name, string value)
            {
                U item = Add(name);
                item.Value = value;
                return item;
            }
            public U AddWithValue(int id, string value)
            {
                return AddWithValue(id.ToString(), value);
            }
        }

        internal class NormalPropertyList : NormalPropertyListBase<NormalProperty, IContactNormalProperty>, IContactNormalPropertyList
        {
            /// <summary>
            /// Explicit interface members forward to AddWithValue, so both the name and the
            /// label-id forms build the item the same way.
            /// </summary>
            IContactNormalProperty IContactNormalPropertyList<IContactNormalProperty>.Add(string name, string value)
            {
                return AddWithValue(name, value);
            }

            IContactNormalProperty IContactNormalPropertyList<IContactNormalProperty>.Add(int id, string value)
            {
                return AddWithValue(id, value);
            }
        }

        internal class IMPropertyList : NormalPropertyListBase<IMProperty, IContactIMProperty>, IContactIMPropertyList
        {
            /// <summary>
            /// Moves the item with currentId to newId. When no item has currentId this does
            /// nothing, and it does not check whether newId is already in use.
            /// </summary>
            public void SetId(int currentId, int newId)
            {
                IMProperty item = Find(currentId);
                if (item != null)
                {
                    item.Id = newId;
                }
            }

            IContactIMProperty IContactNormalPropertyList<IContactIMProperty>.Add(string name, string value)
            {
                return AddWithValue(name, value);
            }

            IContactIMProperty IContactNormalPropertyList<IContactIMProperty>.Add(int id, string value)
            {
                return AddWithValue(id, value);
            }
        }
        internal class AddressPropertyList : NamedPropertyListBase<AddressProperty, IAddressProperty>, IContactAddressPropertyList
        {
            /// <summary>
            /// Same rule as the other SetId methods: an unknown currentId leaves the list
            /// unchanged.
            /// </summary>
            public void SetId(int currentId, int newId)
            {
                AddressProperty item = Find(currentId);
                if (item != null)
                {
                    item.Id = newId;
                }
            }
        }
        internal class StringPropertyList : PropertyListBase<StringProperty, IContactStringProperty>, IContactStringPropertyList
        {
            /// <summary>
            /// The value is set by the StringProperty constructor before the item is stored through
            /// the list's Add(T).
            /// </summary>
            public IContactStringProperty Add(string value)
            {
                StringProperty item = new StringProperty(value);
                Add(item);
                return item;
            }

            /// <summary>
            /// Reassigns an item's id. When currentId is not found, nothing changes.
            /// </summary>
            public void SetId(int currentId, int newId)
            {
                StringProperty item = Find(currentId);
                if (item != null)
                {
                    item.Id = newId;
                }
            }
        }
        internal class OrganizationPropertyList : NamedPropertyListBase<OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList
        {
            /// <summary>
            /// The constructor sets Name, Company and Title before the item is stored. The label-id
            /// overload below passes the id as its decimal string, so 1 becomes "1".
            /// </summary>
            public IOrganizationProperty Add(string name, string company, string title)
            {
                OrganizationProperty item = new OrganizationProperty(name, company, title);
                Add(item);
                return item;
            }
            public IOrganizationProperty Add(int labelId, string company, string title)
            {
                return Add(labelId.ToString(), company, title);
            }

            /// <summary>
            /// Reassigns an item's id. When currentId is not found, nothing changes.
            /// </summary>
            public void SetId(int currentId, int newId)
            {
                OrganizationProperty item = Find(currentId);
                if (item != null)
                {
                    item.Id = newId;
                }
            }
        }

        internal class DatePropertyList : NamedPropertyListBase<DateProperty, IContactDateProperty>, IContactDatePropertyList
        {
            /// <summary>
            /// The DateProperty constructor converts the date before storage. The label-id overload
            /// passes the id as its decimal string, so label 4 becomes "4".
            /// </summary>
            public IContactDateProperty Add(string name, DateTime value)
            {
                IContactDateProperty item = new DateProperty(name, value);
                base.Add(item);
                return item;
            }
            public IContactDateProperty Add(int labelId, DateTime value)
            {
                return Add(labelId.ToString(), value);
            }

            /// <summary>
            /// Reassigns an item's id. When currentId is not found, nothing changes.
            /// </summary>
            public void SetId(int currentId, int newId)
            {
                DateProperty item = Find(currentId);
                if (item != null)
                {
                    item.Id = newId;
                }
            }
        }
    }
}
