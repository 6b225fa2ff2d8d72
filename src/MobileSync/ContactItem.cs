/*
 * Wraps a Contact record as an editable, syncable contact. Scalar fields such as names, picture,
 * ring tone, times and account data are read and written straight through Record. Each
 * multi-valued part (groups, emails, phone numbers, IM addresses, SIP entries, addresses,
 * organizations, websites, nicknames, notes and dates) lives in its own list of per-entry wrapper
 * items. Building from a record copies each non-null sub-collection into the matching list, and
 * reading Record copies every list back into the record, so the lists are the working copy of
 * those collections. Each list's ItemChanged event is wired to the contact, which marks itself
 * modified on Add, Delete or Change, and AcceptChanges is passed down from the contact to every
 * list.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace MobileSync
{
    partial class ContactItem : SyncableDataItem<Contact>, IContact, IDataItem, IIntIdKeyDataItem, IAccount, IMobileItemSync
    {
        /// <summary>
        /// Owning manager. GroupProperty.Name reaches the manager's Groups collection through this
        /// field to turn a stored group id into a name.
        /// </summary>
        ContactManager manager;

        /// <summary>
        /// Group memberships. This is the only list built with a back-reference to this contact,
        /// which it stamps onto every GroupProperty added to it.
        /// </summary>
        GroupPropertyList groups;
        /// <summary>
        /// Phone numbers, emails, websites and SIP entries all use NormalPropertyList, whose
        /// entries carry a Name label, a Value and an int Primary.
        /// </summary>
        NormalPropertyList phoneNumbers;
        NormalPropertyList emails;
        AddressPropertyList addresses;
        NormalPropertyList websites;
        IMPropertyList imAddresses;
        OrganizationPropertyList organizations;
        DatePropertyList dates;
        StringPropertyList nickNames;
        StringPropertyList notes;
        NormalPropertyList sips;

        /// <summary>
        /// Creates all eleven lists empty before AttachChangeHandlers runs. The handlers subscribe
        /// to an event on each list, so any list still null at that point would throw when the
        /// event is accessed.
        /// </summary>
        public ContactItem(ContactManager manager)
        {
            this.manager = manager;
            // Only the group list receives this contact, so that GroupPropertyList.Add can hand it
            // to each GroupProperty for name lookup.
            groups = new GroupPropertyList(this);
            emails = new NormalPropertyList();
            phoneNumbers = new NormalPropertyList();
            imAddresses = new IMPropertyList();
            sips = new NormalPropertyList();
            addresses = new AddressPropertyList();
            organizations = new OrganizationPropertyList();
            websites = new NormalPropertyList();
            nickNames = new StringPropertyList();
            notes = new StringPropertyList();
            dates = new DatePropertyList();

            AttachChangeHandlers();
        }
        /// <summary>
        /// Builds a contact from an existing record. The chained constructor has already created
        /// the lists and attached the change handlers before any entry is added below, so these
        /// adds go through the same list members that callers use.
        /// </summary>
        public ContactItem(ContactManager manager, Contact record)
            : this(manager)
        {
            // Record is assigned first. Its collection fields are only read in this constructor;
            // the Record getter later overwrites them from the lists.
            Record = record;

            // Each sub-collection is copied only when it is present. A null one leaves its list
            // empty, and the Record getter will later write that empty list's records into the
            // field in its place.
            if (record.Groups != null)
            {
                foreach (Contact.ContactGroupMembership membership in record.Groups)
                {
                    // groups.Add() routes through the overridden Add(GroupProperty), so each new
                    // entry already has its contact set before the membership is attached as its
                    // record.
                    ContactItem.GroupProperty groupProperty = groups.Add();
                    groupProperty.Record = membership;
                }
            }
            if (record.Emails != null)
            {
                foreach (Contact.ContactDetail email in record.Emails)
                {
                    ContactItem.NormalProperty emailProperty = emails.Add();
                    emailProperty.Record = email;
                }
            }
            if (record.PhoneNumbers != null)
            {
                foreach (Contact.ContactDetail phoneNumber in record.PhoneNumbers)
                {
                    ContactItem.NormalProperty phoneProperty = phoneNumbers.Add();
                    phoneProperty.Record = phoneNumber;
                }
            }
            if (record.IMAddresses != null)
            {
                foreach (Contact.ContactImAddress imAddress in record.IMAddresses)
                {
                    ContactItem.IMProperty imProperty = imAddresses.Add();
                    imProperty.Record = imAddress;
                }
            }
            if (record.Sips != null)
            {
                foreach (Contact.ContactDetail sip in record.Sips)
                {
                    ContactItem.NormalProperty sipProperty = sips.Add();
                    sipProperty.Record = sip;
                }
            }
            if (record.Addresses != null)
            {
                foreach (Contact.ContactAddress address in record.Addresses)
                {
                    ContactItem.AddressProperty addressProperty = addresses.Add();
                    addressProperty.Record = address;
                }
            }
            if (record.Organizations != null)
            {
                foreach (Contact.ContactOrganization organization in record.Organizations)
                {
                    ContactItem.OrganizationProperty organizationProperty = organizations.Add();
                    organizationProperty.Record = organization;
                }
            }
            if (record.Websites != null)
            {
                foreach (Contact.ContactDetail website in record.Websites)
                {
                    ContactItem.NormalProperty websiteProperty = websites.Add();
                    websiteProperty.Record = website;
                }
            }
            // Nicknames and notes are unlabeled value entries held in StringPropertyList, unlike
            // the labeled detail lists above.
            if (record.NickNames != null)
            {
                foreach (Contact.ContactValue nickName in record.NickNames)
                {
                    ContactItem.StringProperty nickNameProperty = nickNames.Add();
                    nickNameProperty.Record = nickName;
                }
            }
            if (record.Notes != null)
            {
                foreach (Contact.ContactValue note in record.Notes)
                {
                    ContactItem.StringProperty noteProperty = notes.Add();
                    noteProperty.Record = note;
                }
            }
            if (record.Dates != null)
            {
                foreach (Contact.ContactDate date in record.Dates)
                {
                    ContactItem.DateProperty dateProperty = dates.Add();
                    dateProperty.Record = date;
                }
            }
        }

        /// <summary>
        /// Subscribes the same handler to all eleven lists. A list added to this class must be
        /// wired here, and also created in the constructor, filled from the record, written back in
        /// the Record getter and included in AcceptChanges. Otherwise its edits will not mark the
        /// contact modified or reach the record.
        /// </summary>
        void AttachChangeHandlers()
        {
            ((DataItemListInternal)groups).ItemChanged += new DataItemChangeEventHandler(OnPropertyListChanged);
            ((DataItemListInternal)emails).ItemChanged += new DataItemChangeEventHandler(OnPropertyListChanged);
            ((DataItemListInternal)phoneNumbers).ItemChanged += new DataItemChangeEventHandler(OnPropertyListChanged);
            ((DataItemListInternal)imAddresses).ItemChanged += new DataItemChangeEventHandler(OnPropertyListChanged);
            ((DataItemListInternal)sips).ItemChanged += new DataItemChangeEventHandler(OnPropertyListChanged);
            ((DataItemListInternal)addresses).ItemChanged += new DataItemChangeEventHandler(OnPropertyListChanged);
            ((DataItemListInternal)organizations).ItemChanged += new DataItemChangeEventHandler(OnPropertyListChanged);
            ((DataItemListInternal)websites).ItemChanged += new DataItemChangeEventHandler(OnPropertyListChanged);
            ((DataItemListInternal)nickNames).ItemChanged += new DataItemChangeEventHandler(OnPropertyListChanged);
            ((DataItemListInternal)notes).ItemChanged += new DataItemChangeEventHandler(OnPropertyListChanged);
            ((DataItemListInternal)dates).ItemChanged += new DataItemChangeEventHandler(OnPropertyListChanged);
        }
        /// <summary>
        /// Add, Delete and Change mark the contact modified, and any other action is ignored. The
        /// state check means a contact that is already New or Modified keeps that state instead of
        /// being downgraded.
        /// </summary>
        void OnPropertyListChanged(object sender, DataItemChangeEventArgs e)
        {
            switch (e.Action)
            {
                case DataItemAction.Add:
                case DataItemAction.Delete:
                case DataItemAction.Change:
                    if (ItemState == DataItemState.Unchanged)
                    {
                        SetModified();
                    }
                    break;
            }
        }

        #region

        /// <summary>
        /// Before returning the base record, writes every list's current entries into that record's
        /// eleven collection fields, so callers see list edits. It follows that any read through
        /// Record rebuilds all eleven collections, and that includes the scalar accessors below.
        /// </summary>
        public override Contact Record
        {
            get
            {
                // The base record object is reused and its collection fields are overwritten, so
                // whatever they held before is replaced by what the lists hold now.
                Contact record = base.Record;
                record.Groups = groups.GetRecords<Contact.ContactGroupMembership>();
                record.Emails = emails.GetRecords<Contact.ContactDetail>();
                record.PhoneNumbers = phoneNumbers.GetRecords<Contact.ContactDetail>();
                record.IMAddresses = imAddresses.GetRecords<Contact.ContactImAddress>();
                record.Sips = sips.GetRecords<Contact.ContactDetail>();
                record.Addresses = addresses.GetRecords<Contact.ContactAddress>();
                record.Organizations = organizations.GetRecords<Contact.ContactOrganization>();
                record.Websites = websites.GetRecords<Contact.ContactDetail>();
                record.NickNames = nickNames.GetRecords<Contact.ContactValue>();
                record.Notes = notes.GetRecords<Contact.ContactValue>();
                record.Dates = dates.GetRecords<Contact.ContactDate>();
                return record;
            }
        }

        /// <summary>
        /// Calls the base first and then each of the eleven lists in turn. A list left out here
        /// would keep its own pending state after the contact had accepted its changes.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();

            groups.AcceptChanges();
            emails.AcceptChanges();
            phoneNumbers.AcceptChanges();
            imAddresses.AcceptChanges();
            sips.AcceptChanges();
            addresses.AcceptChanges();
            organizations.AcceptChanges();
            websites.AcceptChanges();
            nickNames.AcceptChanges();
            notes.AcceptChanges();
            dates.AcceptChanges();
        }

        /// <summary>
        /// The name fields pass straight through to Record. No change notification is raised in
        /// these members, so whether a scalar edit marks the contact modified depends on the record
        /// and the base type, not on this class.
        /// </summary>
        public string GivenName
        {
            get
            {
                return Record.GivenName;
            }
            set
            {
                Record.GivenName = value;
            }
        }
        public string MiddleName
        {
            get
            {
                return Record.MiddleName;
            }
            set
            {
                Record.MiddleName = value;
            }
        }
        public string FamilyName
        {
            get
            {
                return Record.FamilyName;
            }
            set
            {
                Record.FamilyName = value;
            }
        }
        public string FormalName
        {
            get
            {
                return Record.FormalName;
            }
            set
            {
                Record.FormalName = value;
            }
        }
        /// <summary>
        /// PictureData and Picture are separate record fields, and setting one here does not touch
        /// the other.
        /// </summary>
        public byte[] PictureData
        {
            get
            {
                return Record.PictureData;
            }
            set
            {
                Record.PictureData = value;
            }
        }
        public string Picture
        {
            get
            {
                return Record.Picture;
            }
            set
            {
                Record.Picture = value;
            }
        }
        public string RingTone
        {
            get
            {
                return Record.RingTone;
            }
            set
            {
                Record.RingTone = value;
            }
        }
        /// <summary>
        /// Read through PathHelper.ToLocal and written through PathHelper.ToUtc. A value written
        /// and then read makes a round trip through both conversions, the same scheme DateProperty
        /// uses for its Value.
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return PathHelper.ToLocal(Record.CreateTime);
            }
            set
            {
                Record.CreateTime = PathHelper.ToUtc(value);
            }
        }
        /// <summary>
        /// Uses the same ToLocal-on-read and ToUtc-on-write conversions as CreateTime.
        /// </summary>
        public DateTime ModifiedTime
        {
            get
            {
                return PathHelper.ToLocal(Record.ModifiedTime);
            }
            set
            {
                Record.ModifiedTime = PathHelper.ToUtc(value);
            }
        }
        public string Prefix
        {
            get
            {
                return Record.Prefix;
            }
            set
            {
                Record.Prefix = value;
            }
        }
        public string Suffix
        {
            get
            {
                return Record.Suffix;
            }
            set
            {
                Record.Suffix = value;
            }
        }
        public string GivenPronunciation
        {
            get
            {
                return Record.GivenPronunciation;
            }
            set
            {
                Record.GivenPronunciation = value;
            }
        }
        public string FamilyPronunciation
        {
            get
            {
                return Record.FamilyPronunciation;
            }
            set
            {
                Record.FamilyPronunciation = value;
            }
        }
        public string MiddlePronunciation
        {
            get
            {
                return Record.MiddlePronunciation;
            }
            set
            {
                Record.MiddlePronunciation = value;
            }
        }
        public bool Favorited
        {
            get
            {
                return Record.Favorited;
            }
            set
            {
                Record.Favorited = value;
            }
        }

        /// <summary>
        /// The list accessors return the internal lists typed as interfaces, so callers edit this
        /// contact's live collections. Those edits reach the record's collection fields only when
        /// Record is next read.
        /// </summary>
        public IContactGroupPropertyList Groups
        {
            get
            {
                return groups;
            }
        }
        public IContactNormalPropertyList PhoneNumbers
        {
            get
            {
                return phoneNumbers;
            }
        }
        public IContactNormalPropertyList Emails
        {
            get
            {
                return emails;
            }
        }
        public IContactIMPropertyList IMAddresses
        {
            get
            {
                return imAddresses;
            }
        }
        public IContactAddressPropertyList Addresses
        {
            get
            {
                return addresses;
            }
        }
        public IContactOrganizationPropertyList Organizations
        {
            get
            {
                return organizations;
            }
        }
        public IContactNormalPropertyList Websites
        {
            get
            {
                return websites;
            }
        }
        public IContactStringPropertyList NickNames
        {
            get
            {
                return nickNames;
            }
        }
        public IContactStringPropertyList Notes
        {
            get
            {
                return notes;
            }
        }
        public IContactDatePropertyList Dates
        {
            get
            {
                return dates;
            }
        }
        public IContactNormalPropertyList Sips
        {
            get
            {
                return sips;
            }
        }

        #endregion

        #region

        /// <summary>
        /// Id and the account fields pass straight through to the record, with no conversion.
        /// </summary>
        public int Id
        {
            get
            {
                return Record.Id;
            }
            set
            {
                Record.Id = value;
            }
        }
        public string AccountName
        {
            get
            {
                return Record.AccountName;
            }
            set
            {
                Record.AccountName = value;
            }
        }
        public string AccountType
        {
            get
            {
                return Record.AccountType;
            }
            set
            {
                Record.AccountType = value;
            }
        }
        /// <summary>
        /// The getter composes a name with ContactName.GetFullName from the stored full name and
        /// the name parts, using NameOrder.Auto and the flag passed as true. The setter only stores
        /// Record.FullName, so a value set here is just one input to that composition and may
        /// differ from what the getter returns.
        /// </summary>
        public string FullName
        {
            get
            {
                return ContactName.GetFullName(Record.FullName, GivenName, MiddleName, FamilyName, Prefix, Suffix, true, NameOrder.Auto);
            }
            set
            {
                Record.FullName = value;
            }
        }

        #endregion

        /// <summary>
        /// Explicit IMobileItemSync.Save starts the sync through BeginSync and returns its task,
        /// passing completed and state through unchanged.
        /// </summary>
        IAsyncTask IMobileItemSync.Save(SyncItemCompletedHandler completed, object state)
        {
            return BeginSync(completed, state);
        }

        #region

        /// <summary>
        /// Base for every per-entry wrapper. It holds one record entry of type TRecord and exposes
        /// its Id; TRecord must derive from Contact.ContactItem and have a parameterless
        /// constructor.
        /// </summary>
        internal class PropertyItemBase<TRecord> : DataItem<TRecord>, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
            where TRecord : Contact.ContactItem, new()
        {
            public PropertyItemBase()
            {
            }

            public int Id
            {
                get
                {
                    return Record.Id;
                }
                set
                {
                    Record.Id = value;
                }
            }

            /// <summary>
            /// Replaces this item's record with a clone of the source's record, so the copy takes
            /// the source's Id as well. Fields kept outside the record, such as
            /// GroupProperty.contact, are not copied.
            /// </summary>
            public virtual void CopyFrom(PropertyItemBase<TRecord> source)
            {
                Record = (TRecord)source.Record.Clone();
            }
            public virtual object Clone()
            {
                // Creates an instance of the runtime type, so cloning an IMProperty yields an
                // IMProperty. This needs a public parameterless constructor on each subclass, and
                // every property class here declares one.
                PropertyItemBase<TRecord> copy = (PropertyItemBase<TRecord>)Activator.CreateInstance(GetType());
                copy.CopyFrom(this);
                return copy;
            }
        }

        /// <summary>
        /// Adds a Name label for record types derived from LabeledItem. List helpers that take a
        /// label id store that id's decimal text here.
        /// </summary>
        internal class NamedPropertyItemBase<TRecord> : PropertyItemBase<TRecord>, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
            where TRecord : Contact.LabeledItem, new()
        {
            public NamedPropertyItemBase()
            {
            }

            public string Name
            {
                get
                {
                    return Record.Name;
                }
                set
                {
                    Record.Name = value;
                }
            }
        }

        /// <summary>
        /// Adds Value and Primary for ContactDetail-based entries. Both plain details and IM
        /// addresses build on it.
        /// </summary>
        internal class NormalPropertyItemBase<TRecord> : NamedPropertyItemBase<TRecord>, IContactNormalProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
            where TRecord : Contact.ContactDetail, new()
        {
            public NormalPropertyItemBase()
            {
            }

            public string Value
            {
                get
                {
                    return Record.Value;
                }
                set
                {
                    Record.Value = value;
                }
            }
            /// <summary>
            /// Primary is an int passed through as stored. Nothing in this class keeps it unique
            /// within a list.
            /// </summary>
            public int Primary
            {
                get
                {
                    return Record.Primary;
                }
                set
                {
                    Record.Primary = value;
                }
            }
        }
        /// <summary>
        /// Concrete entry used by the phone number, email, website and SIP lists.
        /// </summary>
        internal class NormalProperty : NormalPropertyItemBase<Contact.ContactDetail>
        {
            public NormalProperty()
            {
            }
        }

        /// <summary>
        /// Unlabeled single-value entry used for nicknames and notes.
        /// </summary>
        internal class StringProperty : PropertyItemBase<Contact.ContactValue>, IContactStringProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            public StringProperty()
            {
            }

            /// <summary>
            /// Writes into the Record that the base constructor leaves in place.
            /// StringPropertyList.Add(string) builds entries this way.
            /// </summary>
            public StringProperty(string value)
            {
                Record.Value = value;
            }

            public string Value
            {
                get
                {
                    return Record.Value;
                }
                set
                {
                    Record.Value = value;
                }
            }
        }

        /// <summary>
        /// Group membership entry. It stores a group id, and its name is looked up rather than
        /// stored.
        /// </summary>
        internal class GroupProperty : PropertyItemBase<Contact.ContactGroupMembership>, IContactGroupProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            /// <summary>
            /// Back-reference set by the one-argument constructor and by GroupPropertyList.Add.
            /// Name dereferences it, so an entry needs to come through one of those before Name is
            /// read.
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
                get
                {
                    return Record.GroupId;
                }
                set
                {
                    Record.GroupId = value;
                }
            }
            /// <summary>
            /// Resolves the name through the owning contact's manager on every read. For GroupId 7
            /// it returns the name of the group that Groups.Find(7) yields, or an empty string when
            /// Find returns null. There is no setter.
            /// </summary>
            public string Name
            {
                get
                {
                    IContactGroup group = contact.manager.Groups.Find(GroupId);
                    if (group != null)
                    {
                        return group.Name;
                    }
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// IM address entry: the name, value and Primary from the base, plus ServiceProvider.
        /// </summary>
        internal class IMProperty : NormalPropertyItemBase<Contact.ContactImAddress>, IContactIMProperty, IContactNormalProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            public IMProperty()
            {
            }

            public string ServiceProvider
            {
                get
                {
                    return Record.ServiceProvider;
                }
                set
                {
                    Record.ServiceProvider = value;
                }
            }
        }

        /// <summary>
        /// Labeled postal address. The name constructor sets only the label and leaves every
        /// address field as the new record has it.
        /// </summary>
        internal class AddressProperty : NamedPropertyItemBase<Contact.ContactAddress>, IAddressProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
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
                get
                {
                    return Record.Country;
                }
                set
                {
                    Record.Country = value;
                }
            }
            public string Province
            {
                get
                {
                    return Record.Province;
                }
                set
                {
                    Record.Province = value;
                }
            }
            public string City
            {
                get
                {
                    return Record.City;
                }
                set
                {
                    Record.City = value;
                }
            }
            public string Street
            {
                get
                {
                    return Record.Street;
                }
                set
                {
                    Record.Street = value;
                }
            }
            public string Address
            {
                get
                {
                    return Record.Address;
                }
                set
                {
                    Record.Address = value;
                }
            }
            public string PostalCode
            {
                get
                {
                    return Record.PostalCode;
                }
                set
                {
                    Record.PostalCode = value;
                }
            }
            public string POBox
            {
                get
                {
                    return Record.POBox;
                }
                set
                {
                    Record.POBox = value;
                }
            }
            public string ExtendedData
            {
                get
                {
                    return Record.ExtendedData;
                }
                set
                {
                    Record.ExtendedData = value;
                }
            }
        }

        /// <summary>
        /// Labeled organization. The three-argument constructor fills name, company and title and
        /// leaves the other fields as the new record has them.
        /// </summary>
        internal class OrganizationProperty : NamedPropertyItemBase<Contact.ContactOrganization>, IOrganizationProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            public OrganizationProperty()
            {
            }

            public OrganizationProperty(string name, string company, string title)
            {
                Record.Name = name;
                Record.Company = company;
                Record.Title = title;
            }

            public string Company
            {
                get
                {
                    return Record.Company;
                }
                set
                {
                    Record.Company = value;
                }
            }
            public string Department
            {
                get
                {
                    return Record.Department;
                }
                set
                {
                    Record.Department = value;
                }
            }
            public string Job
            {
                get
                {
                    return Record.Job;
                }
                set
                {
                    Record.Job = value;
                }
            }
            public string Title
            {
                get
                {
                    return Record.Title;
                }
                set
                {
                    Record.Title = value;
                }
            }
            public string Symbol
            {
                get
                {
                    return Record.Symbol;
                }
                set
                {
                    Record.Symbol = value;
                }
            }
            public string CompanyPronunciation
            {
                get
                {
                    return Record.CompanyPronunciation;
                }
                set
                {
                    Record.CompanyPronunciation = value;
                }
            }
            public string OfficeLocation
            {
                get
                {
                    return Record.OfficeLocation;
                }
                set
                {
                    Record.OfficeLocation = value;
                }
            }
        }

        /// <summary>
        /// Labeled date. Its value goes through PathHelper.ToUtc on the way in, in both the
        /// constructor and the setter, and through ToLocal on the way out, like CreateTime on the
        /// contact.
        /// </summary>
        internal class DateProperty : NamedPropertyItemBase<Contact.ContactDate>, IContactDateProperty, INamedProperty, IContactProperty, ICloneable, IIntIdKeyDataItem, IDataItem
        {
            public DateProperty()
            {
            }

            public DateProperty(string name, DateTime value)
            {
                Record.Name = name;
                Record.Value = PathHelper.ToUtc(value);
            }

            public DateTime Value
            {
                get
                {
                    return PathHelper.ToLocal(Record.Value);
                }
                set
                {
                    Record.Value = PathHelper.ToUtc(value);
                }
            }
        }

        internal partial class PropertyListBase<TItem, TInterface> : DataItemList<TItem, TInterface>, IContactPropertyList<TInterface>, IList<TInterface>, ICollection<TInterface>, IEnumerable<TInterface>, System.Collections.IEnumerable
            where TItem : class, IDataItem, TInterface, new()
            where TInterface : class, IContactProperty
        {
            /// <summary>
            /// Owning contact, set only by the constructor that takes one. In this class only
            /// GroupPropertyList passes it, so the field stays null in every other list.
            /// </summary>
            protected ContactItem Contact;
            public PropertyListBase()
            {
            }

            public PropertyListBase(ContactItem contact)
                : this()
            {
                this.Contact = contact;
            }
            /// <summary>
            /// The first property with the id, or null when none has it.
            /// </summary>
            public TItem FindById(int id)
            {
                // Scans in enumeration order. For ids [3, 5, 5], FindById(5) returns the entry at
                // position 1 and FindById(9) returns null.
                foreach (TInterface item in (IEnumerable<TInterface>)this)
                {
                    if (item.Id == id)
                    {
                        return (TItem)item;
                    }
                }
                return null;
            }

            /// <summary>
            /// Creates a fresh TItem and adds it through the virtual Add(TItem), so subclass
            /// overrides such as GroupPropertyList's also run for entries made here. The entry is
            /// already in the list when it is returned.
            /// </summary>
            public virtual TItem Add()
            {
                TItem item = Activator.CreateInstance<TItem>();
                Add(item);
                return item;
            }

            /// <summary>
            /// The interface versions of Add, Find and RejectChanges forward to the typed members,
            /// so callers holding only the interface get the same behavior.
            /// </summary>
            TInterface IContactPropertyList<TInterface>.Add()
            {
                return (TInterface)Add();
            }

            TInterface IContactPropertyList<TInterface>.Find(int id)
            {
                return (TInterface)FindById(id);
            }

            void IContactPropertyList<TInterface>.RejectChanges()
            {
                base.RejectChanges();
            }
        }
        /// <summary>
        /// Concrete list of group memberships, with lookup by group id as well as by entry id.
        /// </summary>
        internal class GroupPropertyList : PropertyListBase<ContactItem.GroupProperty, IContactGroupProperty>, IContactGroupPropertyList, IContactPropertyList<IContactGroupProperty>, IList<IContactGroupProperty>, ICollection<IContactGroupProperty>, IEnumerable<IContactGroupProperty>, System.Collections.IEnumerable
        {
            public GroupPropertyList(ContactItem contact)
                : base(contact)
            {
            }

            /// <summary>
            /// Every group entry added through this list gets the list's contact before the base
            /// add, whatever created the entry, so its Name can resolve.
            /// </summary>
            public override void Add(ContactItem.GroupProperty item)
            {
                item.contact = Contact;
                base.Add(item);
            }
            /// <summary>
            /// Adds a membership for the given group id without checking for duplicates. Call
            /// Contains first when a group must appear only once.
            /// </summary>
            public IContactGroupProperty Add(int groupid)
            {
                ContactItem.GroupProperty groupProperty = new ContactItem.GroupProperty(Contact);
                groupProperty.GroupId = groupid;
                Add(groupProperty);
                return groupProperty;
            }
            /// <summary>
            /// Scans by group id, not entry id, and returns false for an empty list.
            /// </summary>
            public bool Contains(int groupid)
            {
                using (IEnumerator<IContactGroupProperty> enumerator = ((IEnumerable<IContactGroupProperty>)this).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        if (((ContactItem.GroupProperty)enumerator.Current).GroupId == groupid)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        internal class NamedPropertyListBase<TItem, TInterface> : PropertyListBase<TItem, TInterface>, INamedPropertyList<TInterface>, IContactPropertyList<TInterface>, IList<TInterface>, ICollection<TInterface>, IEnumerable<TInterface>, System.Collections.IEnumerable
            where TItem : class, TInterface, new()
            where TInterface : class, INamedProperty
        {
            public NamedPropertyListBase()
            {
            }

            /// <summary>
            /// Compares with the string == operator, which is ordinal and case-sensitive, so "Home"
            /// does not find "home". A null name matches an entry whose Name is null, and the
            /// result is null when nothing matches.
            /// </summary>
            public TInterface FindByName(string name)
            {
                using (IEnumerator<TInterface> enumerator = ((IEnumerable<TInterface>)this).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        TItem item = (TItem)enumerator.Current;
                        if (item.Name == name)
                        {
                            return (TInterface)item;
                        }
                    }
                }
                return (TInterface)null;
            }
            /// <summary>
            /// The entry joins the list before its Name is set, so it is present and unlabeled for
            /// a moment between the two steps.
            /// </summary>
            public TInterface AddNamed(string name)
            {
                TInterface property = Add();
                property.Name = name;
                return property;
            }
            /// <summary>
            /// Numeric labels are stored as their ToString text. Label 2 becomes Name "2" and is
            /// later found with FindByName("2").
            /// </summary>
            public TInterface AddNamed(int labelId)
            {
                return AddNamed(labelId.ToString());
            }

            TInterface INamedPropertyList<TInterface>.Add(string name)
            {
                return AddNamed(name);
            }

            TInterface INamedPropertyList<TInterface>.Add(int labelId)
            {
                return AddNamed(labelId);
            }
        }

        /// <summary>
        /// Adds name-plus-value creation for lists whose entries carry a Value.
        /// </summary>
        internal class NormalPropertyListBase<TItem, TInterface> : NamedPropertyListBase<TItem, TInterface>
            where TItem : class, TInterface, new()
            where TInterface : class, IContactNormalProperty
        {
            public NormalPropertyListBase()
            {
            }

            /// <summary>
            /// Builds on AddNamed(name), so the entry is added and labeled before its value is
            /// written.
            /// </summary>
            public TInterface AddNamed(string name, string value)
            {
                TInterface property = AddNamed(name);
                property.Value = value;
                return property;
            }

            public TInterface AddNamed(int labelId, string value)
            {
                return AddNamed(labelId.ToString(), value);
            }
        }
        /// <summary>
        /// Concrete list for phone numbers, emails, websites and SIP entries. Its explicit
        /// Add(name, value) overloads route to AddNamed.
        /// </summary>
        internal class NormalPropertyList : NormalPropertyListBase<ContactItem.NormalProperty, IContactNormalProperty>, IContactNormalPropertyList, IContactNormalPropertyList<IContactNormalProperty>, INamedPropertyList<IContactNormalProperty>, IContactPropertyList<IContactNormalProperty>, IList<IContactNormalProperty>, ICollection<IContactNormalProperty>, IEnumerable<IContactNormalProperty>, System.Collections.IEnumerable
        {
            public NormalPropertyList()
            {
            }

            IContactNormalProperty IContactNormalPropertyList<IContactNormalProperty>.Add(string name, string value)
            {
                return AddNamed(name, value);
            }

            IContactNormalProperty IContactNormalPropertyList<IContactNormalProperty>.Add(int labelId, string value)
            {
                return AddNamed(labelId, value);
            }
        }
        /// <summary>
        /// List of IM entries. It adds SetId on top of the name-and-value helpers it inherits.
        /// </summary>
        internal class IMPropertyList : NormalPropertyListBase<ContactItem.IMProperty, IContactIMProperty>, IContactIMPropertyList, IContactNormalPropertyList<IContactIMProperty>, INamedPropertyList<IContactIMProperty>, IContactPropertyList<IContactIMProperty>, IList<IContactIMProperty>, ICollection<IContactIMProperty>, IEnumerable<IContactIMProperty>, System.Collections.IEnumerable
        {
            public IMPropertyList()
            {
            }

            /// <summary>
            /// Renumbers the first entry with oldId to newId and does nothing when no entry
            /// matches. newId is not checked against ids already in the list. Example: SetId(-1,
            /// 42) turns the entry with Id -1 into Id 42.
            /// </summary>
            public void SetId(int oldId, int newId)
            {
                ContactItem.IMProperty property = FindById(oldId);
                if (property != null)
                {
                    property.Id = newId;
                }
            }
            IContactIMProperty IContactNormalPropertyList<IContactIMProperty>.Add(string name, string value)
            {
                return AddNamed(name, value);
            }

            IContactIMProperty IContactNormalPropertyList<IContactIMProperty>.Add(int labelId, string value)
            {
                return AddNamed(labelId, value);
            }
        }
        internal class AddressPropertyList : NamedPropertyListBase<ContactItem.AddressProperty, IAddressProperty>, IContactAddressPropertyList, INamedPropertyList<IAddressProperty>, IContactPropertyList<IAddressProperty>, IList<IAddressProperty>, ICollection<IAddressProperty>, IEnumerable<IAddressProperty>, System.Collections.IEnumerable
        {
            public AddressPropertyList()
            {
            }

            /// <summary>
            /// Same renumbering rule as IMPropertyList.SetId: first match only, and no effect when
            /// oldId is absent.
            /// </summary>
            public void SetId(int oldId, int newId)
            {
                ContactItem.AddressProperty property = FindById(oldId);
                if (property != null)
                {
                    property.Id = newId;
                }
            }
        }
        /// <summary>
        /// List of unlabeled value entries. Its Add(string) builds the entry with the value already
        /// set and then adds it through the typed Add.
        /// </summary>
        internal class StringPropertyList : PropertyListBase<ContactItem.StringProperty, IContactStringProperty>, IContactStringPropertyList, IContactPropertyList<IContactStringProperty>, IList<IContactStringProperty>, ICollection<IContactStringProperty>, IEnumerable<IContactStringProperty>, System.Collections.IEnumerable
        {
            public StringPropertyList()
            {
            }

            public IContactStringProperty Add(string value)
            {
                ContactItem.StringProperty property = new ContactItem.StringProperty(value);
                Add(property);
                return property;
            }
            public void SetId(int oldId, int newId)
            {
                ContactItem.StringProperty property = FindById(oldId);
                if (property != null)
                {
                    property.Id = newId;
                }
            }
        }
        internal class OrganizationPropertyList : NamedPropertyListBase<ContactItem.OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList, INamedPropertyList<IOrganizationProperty>, IContactPropertyList<IOrganizationProperty>, IList<IOrganizationProperty>, ICollection<IOrganizationProperty>, IEnumerable<IOrganizationProperty>, System.Collections.IEnumerable
        {
            public OrganizationPropertyList()
            {
            }

            /// <summary>
            /// Builds the entry with all three fields set before it joins the list, unlike
            /// AddNamed, which adds first and labels afterwards.
            /// </summary>
            public IOrganizationProperty Add(string name, string company, string title)
            {
                ContactItem.OrganizationProperty property = new ContactItem.OrganizationProperty(name, company, title);
                Add(property);
                return property;
            }
            /// <summary>
            /// The label id becomes its ToString text as the name, as in AddNamed(int), so label 4
            /// is stored as "4".
            /// </summary>
            public IOrganizationProperty Add(int labelId, string company, string title)
            {
                return Add(labelId.ToString(), company, title);
            }

            public void SetId(int oldId, int newId)
            {
                ContactItem.OrganizationProperty property = FindById(oldId);
                if (property != null)
                {
                    property.Id = newId;
                }
            }
        }
        /// <summary>
        /// List of labeled dates, with creation from a name or label id plus a DateTime.
        /// </summary>
        internal class DatePropertyList : NamedPropertyListBase<ContactItem.DateProperty, IContactDateProperty>, IContactDatePropertyList, INamedPropertyList<IContactDateProperty>, IContactPropertyList<IContactDateProperty>, IList<IContactDateProperty>, ICollection<IContactDateProperty>, IEnumerable<IContactDateProperty>, System.Collections.IEnumerable
        {
            public DatePropertyList()
            {
            }

            /// <summary>
            /// The DateProperty constructor converts the DateTime through PathHelper.ToUtc before
            /// the entry is added.
            /// </summary>
            public IContactDateProperty Add(string name, DateTime value)
            {
                IContactDateProperty property = new ContactItem.DateProperty(name, value);
                Add(property);
                return property;
            }
            /// <summary>
            /// Label id 1 becomes Name "1", and then the same conversion and add as Add(string,
            /// DateTime) apply.
            /// </summary>
            public IContactDateProperty Add(int labelId, DateTime value)
            {
                return Add(labelId.ToString(), value);
            }
            /// <summary>
            /// Same first-match renumbering as the other SetId methods, with no effect when oldId
            /// is not found.
            /// </summary>
            public void SetId(int oldId, int newId)
            {
                ContactItem.DateProperty property = FindById(oldId);
                if (property != null)
                {
                    property.Id = newId;
                }
            }
        }

        #endregion

    }
}
