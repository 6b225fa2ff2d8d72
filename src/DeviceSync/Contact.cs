using System;
using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// A contact read from the backup's contacts database. Its names, times and picture are in its
    /// record; its numbers, addresses and other properties are in its own lists, which are accepted
    /// with it.
    /// </summary>
    internal class Contact : DataItem<ContactRecord>, IContact
    {
        private readonly ContactSyncManager syncManager;
        private readonly GroupPropertyList groups;
        private readonly NormalPropertyList phoneNumbers = new NormalPropertyList();
        private readonly NormalPropertyList emails = new NormalPropertyList();
        private readonly NormalPropertyList websites = new NormalPropertyList();
        private readonly NormalPropertyList sips = new NormalPropertyList();
        private readonly ImPropertyList imAddresses = new ImPropertyList();
        private readonly AddressPropertyList addresses = new AddressPropertyList();
        private readonly OrganizationPropertyList organizations = new OrganizationPropertyList();
        private readonly StringPropertyList nickNames = new StringPropertyList();
        private readonly StringPropertyList notes = new StringPropertyList();
        private readonly DatePropertyList dates = new DatePropertyList();

        public Contact(ContactSyncManager syncManager)
        {
            this.syncManager = syncManager;
            this.groups = new GroupPropertyList(this);
        }

        public override void AcceptChanges()
        {
            base.AcceptChanges();
            groups.AcceptChanges();
            phoneNumbers.AcceptChanges();
            emails.AcceptChanges();
            websites.AcceptChanges();
            sips.AcceptChanges();
            imAddresses.AcceptChanges();
            addresses.AcceptChanges();
            organizations.AcceptChanges();
            nickNames.AcceptChanges();
            notes.AcceptChanges();
            dates.AcceptChanges();
        }

        /// <summary>
        /// A backup is read only: nothing is saved.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }

        #region IContact

        public int Id
        {
            get { return Record.RecordId; }
            set { Record.RecordId = value; }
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

        public string FullName
        {
            get { return Record.DisplayName; }
            set { Record.DisplayName = value; }
        }

        public string GivenName
        {
            get { return Record.FirstName; }
            set { Record.FirstName = value; }
        }

        public string MiddleName
        {
            get { return Record.MiddleName; }
            set { Record.MiddleName = value; }
        }

        public string FamilyName
        {
            get { return Record.LastName; }
            set { Record.LastName = value; }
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

        public string FormalName
        {
            get { return Record.FormalName; }
            set { Record.FormalName = value; }
        }

        public byte[] PictureData
        {
            get { return Record.Photo; }
            set { Record.Photo = value; }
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

        public DateTime CreateTime
        {
            get { return Record.Created; }
            set { Record.Created = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.Modified; }
            set { Record.Modified = value; }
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
            get { return Record.IsFavorite; }
            set { Record.IsFavorite = value; }
        }

        public IContactGroupPropertyList Groups { get { return groups; } }
        public IContactNormalPropertyList PhoneNumbers { get { return phoneNumbers; } }
        public IContactNormalPropertyList Emails { get { return emails; } }
        public IContactNormalPropertyList Websites { get { return websites; } }
        public IContactNormalPropertyList Sips { get { return sips; } }
        public IContactIMPropertyList IMAddresses { get { return imAddresses; } }
        public IContactAddressPropertyList Addresses { get { return addresses; } }
        public IContactOrganizationPropertyList Organizations { get { return organizations; } }
        public IContactStringPropertyList NickNames { get { return nickNames; } }
        public IContactStringPropertyList Notes { get { return notes; } }
        public IContactDatePropertyList Dates { get { return dates; } }

        #endregion

        #region Properties

        /// <summary>
        /// One property of a contact over its record; a clone copies the record.
        /// </summary>
        internal class ContactProperty<T> : DataItem<T>, IContactProperty where T : EntityRecord, new()
        {
            public int Id
            {
                get { return Record.RecordId; }
                set { Record.RecordId = value; }
            }

            public object Clone()
            {
                ContactProperty<T> clone = (ContactProperty<T>)Activator.CreateInstance(GetType());
                clone.Record = (T)Record.Clone();
                return clone;
            }
        }

        internal class NamedProperty<T> : ContactProperty<T>, INamedProperty where T : NamedRecord, new()
        {
            public string Name
            {
                get { return Record.Name; }
                set { Record.Name = value; }
            }
        }

        internal class NormalPropertyBase<T> : NamedProperty<T>, IContactNormalProperty where T : LabeledRecord, new()
        {
            public string Value
            {
                get { return Record.Text; }
                set { Record.Text = value; }
            }

            public int Primary
            {
                get { return Record.Ordinal; }
                set { Record.Ordinal = value; }
            }
        }

        /// <summary>
        /// A labelled text value: a phone number, an e-mail address, a web site.
        /// </summary>
        internal class ContactNormalProperty : NormalPropertyBase<LabeledRecord>
        {
            public ContactNormalProperty()
            {
            }

            public ContactNormalProperty(string label, string value)
            {
                Name = label;
                Value = value;
            }
        }

        internal class ContactImProperty : NormalPropertyBase<ExtendedRecord>, IContactIMProperty
        {
            public ContactImProperty()
            {
            }

            public ContactImProperty(string label, string value)
            {
                Name = label;
                Value = value;
            }

            public string ServiceProvider
            {
                get { return Record.Description; }
                set { Record.Description = value; }
            }
        }

        internal class AddressProperty : NamedProperty<AddressRecord>, IAddressProperty
        {
            public AddressProperty()
            {
            }

            public AddressProperty(string label)
            {
                Name = label;
            }

            public string Country
            {
                get { return Record.CountryName; }
                set { Record.CountryName = value; }
            }

            public string Province
            {
                get { return Record.Region; }
                set { Record.Region = value; }
            }

            public string City
            {
                get { return Record.Locality; }
                set { Record.Locality = value; }
            }

            public string Street
            {
                get { return Record.StreetAddress; }
                set { Record.StreetAddress = value; }
            }

            public string Address
            {
                get { return Record.Text; }
                set { Record.Text = value; }
            }

            public string PostalCode
            {
                get { return Record.PostalCode; }
                set { Record.PostalCode = value; }
            }

            public string POBox
            {
                get { return Record.PoBox; }
                set { Record.PoBox = value; }
            }

            public string ExtendedData
            {
                get { return Record.ExtendedAddress; }
                set { Record.ExtendedAddress = value; }
            }
        }

        internal class OrganizationRecord : NamedRecord
        {
            public string Company;
            public string Department;
            public string Job;
            public string Title;
            public string Symbol;
            public string CompanyPronunciation;
            public string OfficeLocation;
        }

        internal class OrganizationProperty : NamedProperty<OrganizationRecord>, IOrganizationProperty
        {
            public OrganizationProperty()
            {
            }

            public OrganizationProperty(string label, string company, string title)
            {
                Name = label;
                Company = company;
                Title = title;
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

        internal class ContactDateProperty : NamedProperty<DateRecord>, IContactDateProperty
        {
            public ContactDateProperty()
            {
            }

            public ContactDateProperty(string label, DateTime value)
            {
                Name = label;
                Value = value;
            }

            public DateTime Value
            {
                get { return Record.Date; }
                set { Record.Date = value; }
            }
        }

        /// <summary>
        /// A nickname or a note.
        /// </summary>
        internal class StringProperty : ContactProperty<StringValueRecord>, IContactStringProperty
        {
            public StringProperty()
            {
            }

            public StringProperty(string value)
            {
                Value = value;
            }

            public string Value
            {
                get { return Record.StringValue; }
                set { Record.StringValue = value; }
            }
        }

        /// <summary>
        /// A group the contact belongs to; its name is the group's in the manager's group list.
        /// </summary>
        internal class GroupProperty : ContactProperty<IntValueRecord>, IContactGroupProperty
        {
            internal Contact contact;

            public int GroupId
            {
                get { return Record.IntValue; }
                set { Record.IntValue = value; }
            }

            public string Name
            {
                get
                {
                    IContactGroup group = contact.syncManager.GroupList.Find(GroupId);
                    return group == null ? string.Empty : group.Name;
                }
            }
        }

        #endregion

        #region Property lists

        internal class PropertyList<T, U> : DataItemList<T, U>, IContactPropertyList<U>
            where T : class, U, new()
            where U : class, IContactProperty
        {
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

            public U Find(int id)
            {
                foreach (U item in this)
                {
                    if (item.Id == id)
                        return item;
                }
                return null;
            }
        }

        internal class NamedPropertyList<T, U> : PropertyList<T, U>, INamedPropertyList<U>
            where T : class, U, new()
            where U : class, INamedProperty
        {
            public U Add(string name)
            {
                T item = Add();
                item.Name = name;
                return item;
            }

            public U Add(int labelId)
            {
                return Add(labelId.ToString());
            }
        }

        internal class NormalPropertyListBase<T, U> : NamedPropertyList<T, U>, IContactNormalPropertyList<U>
            where T : class, U, new()
            where U : class, IContactNormalProperty
        {
            public U Add(string name, string value)
            {
                U item = Add(name);
                item.Value = value;
                return item;
            }

            public U Add(int labelId, string value)
            {
                return Add(labelId.ToString(), value);
            }
        }

        internal class NormalPropertyList : NormalPropertyListBase<ContactNormalProperty, IContactNormalProperty>, IContactNormalPropertyList
        {
        }

        internal class ImPropertyList : NormalPropertyListBase<ContactImProperty, IContactIMProperty>, IContactIMPropertyList
        {
        }

        internal class AddressPropertyList : NamedPropertyList<AddressProperty, IAddressProperty>, IContactAddressPropertyList
        {
        }

        internal class OrganizationPropertyList : NamedPropertyList<OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList
        {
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
        }

        internal class DatePropertyList : NamedPropertyList<ContactDateProperty, IContactDateProperty>, IContactDatePropertyList
        {
            public IContactDateProperty Add(string name, DateTime time)
            {
                ContactDateProperty item = new ContactDateProperty(name, time);
                Add(item);
                return item;
            }

            public IContactDateProperty Add(int labelId, DateTime time)
            {
                return Add(labelId.ToString(), time);
            }
        }

        internal class StringPropertyList : PropertyList<StringProperty, IContactStringProperty>, IContactStringPropertyList
        {
            public IContactStringProperty Add(string value)
            {
                StringProperty item = new StringProperty(value);
                Add(item);
                return item;
            }
        }

        internal class GroupPropertyList : PropertyList<GroupProperty, IContactGroupProperty>, IContactGroupPropertyList
        {
            private readonly Contact contact;

            public GroupPropertyList(Contact contact)
            {
                this.contact = contact;
            }

            public override void Add(GroupProperty item)
            {
                item.contact = contact;
                base.Add(item);
            }

            public IContactGroupProperty Add(int groupid)
            {
                GroupProperty item = Add();
                item.GroupId = groupid;
                return item;
            }

            public bool Contains(int groupid)
            {
                foreach (GroupProperty item in this)
                {
                    if (item.GroupId == groupid)
                        return true;
                }
                return false;
            }
        }

        #endregion
    }
}
