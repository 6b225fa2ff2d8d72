using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// Holds the record of a labelled contact property.
    /// </summary>
    internal static class LabelSourceHolder
    {
        /// <summary>
        /// A labelled contact property: its label (a preset label's id as text, or a custom
        /// label) and value, with the row id and the key it has in the backup.
        /// </summary>
        public class LabelSource : DataRecord
        {
            public int id;
            public string label;
            public string value;
            public int primary;
            public string ExternalId;
        }
    }

    /// <summary>
    /// A contact group row of the backup's address book.
    /// </summary>
    internal class ContactGroupRecord : DataRecord
    {
        public int ROWID;
        public string name;
        public string groupNote;
        public string account_name;
        public string account_type;
        public string ExternalId;
        public List<string> members;
    }

    /// <summary>
    /// A contact read from the backup's address book, with its numbers, addresses, dates and the
    /// other labelled properties.
    /// </summary>
    internal class ContactItem : DataItem<ContactItem.ContactRecord>, IContact
    {
        public class ContactRecord : DataRecord
        {
            public int id;
            public int accountId;
            public string accountName, accountType;
            public string givenName, middleName, familyName, fullName, formalName;
            public string prefix, suffix;
            public string givenPronunciation, familyPronunciation, middlePronunciation;
            public byte[] pictureData;
            public string picture, ringTone;
            public DateTime createTime, modifiedTime, birthday;
            public bool favorited;
            public string ExternalId;
        }

        #region the labelled properties

        internal abstract class PropertyItem<R> : DataItem<R>, IContactProperty where R : LabelSourceHolder.LabelSource, new()
        {
            protected PropertyItem(string label)
            {
                Record.label = label;
            }

            public int Id { get { return Record.id; } set { Record.id = value; } }
            public string Name { get { return Record.label; } set { Record.label = value; } }

            public object Clone()
            {
                PropertyItem<R> copy = (PropertyItem<R>)MemberwiseClone();
                copy.Record = (R)Record.Clone();
                return copy;
            }
        }

        public class LabeledValueItem : PropertyItem<LabelSourceHolder.LabelSource>, IContactNormalProperty
        {
            public LabeledValueItem(string label, string value) : base(label)
            {
                Record.value = value;
            }

            public string Value { get { return Record.value; } set { Record.value = value; } }
            public int Primary { get { return Record.primary; } set { Record.primary = value; } }
        }

        public class ServiceRecord : LabelSourceHolder.LabelSource
        {
            public string service;
        }

        public class ServiceAccountItem : PropertyItem<ServiceRecord>, IContactIMProperty
        {
            public ServiceAccountItem(string label, string value) : base(label)
            {
                Record.value = value;
            }

            public string Value { get { return Record.value; } set { Record.value = value; } }
            public int Primary { get { return Record.primary; } set { Record.primary = value; } }
            public string ServiceProvider { get { return Record.service; } set { Record.service = value; } }
        }

        public class AddressRecord : LabelSourceHolder.LabelSource
        {
            public string country, province, city, street, address, postalCode, poBox, extendedData;
        }

        public class AddressItem : PropertyItem<AddressRecord>, IAddressProperty
        {
            public AddressItem(string label) : base(label)
            {
            }

            public string Country { get { return Record.country; } set { Record.country = value; } }
            public string Province { get { return Record.province; } set { Record.province = value; } }
            public string City { get { return Record.city; } set { Record.city = value; } }
            public string Street { get { return Record.street; } set { Record.street = value; } }
            public string Address { get { return Record.address; } set { Record.address = value; } }
            public string PostalCode { get { return Record.postalCode; } set { Record.postalCode = value; } }
            public string POBox { get { return Record.poBox; } set { Record.poBox = value; } }
            public string ExtendedData { get { return Record.extendedData; } set { Record.extendedData = value; } }
        }

        public class OrganizationRecord : LabelSourceHolder.LabelSource
        {
            public string company, department, job, title, symbol, companyPronunciation, officeLocation;
        }

        public class OrganizationItem : PropertyItem<OrganizationRecord>, IOrganizationProperty
        {
            public OrganizationItem(string label, string company, string title) : base(label)
            {
                Record.company = company;
                Record.title = title;
            }

            public string Company { get { return Record.company; } set { Record.company = value; } }
            public string Department { get { return Record.department; } set { Record.department = value; } }
            public string Job { get { return Record.job; } set { Record.job = value; } }
            public string Title { get { return Record.title; } set { Record.title = value; } }
            public string Symbol { get { return Record.symbol; } set { Record.symbol = value; } }
            public string CompanyPronunciation { get { return Record.companyPronunciation; } set { Record.companyPronunciation = value; } }
            public string OfficeLocation { get { return Record.officeLocation; } set { Record.officeLocation = value; } }
        }

        public class DateRecord : LabelSourceHolder.LabelSource
        {
            public DateTime date;
        }

        public class ContactDateItem : PropertyItem<DateRecord>, IContactDateProperty
        {
            public ContactDateItem(string label, DateTime date) : base(label)
            {
                Record.date = date;
            }

            public DateTime Value { get { return Record.date; } set { Record.date = value; } }
        }

        public class StringItem : PropertyItem<LabelSourceHolder.LabelSource>, IContactStringProperty
        {
            public StringItem(string value) : base(null)
            {
                Record.value = value;
            }

            public string Value { get { return Record.value; } set { Record.value = value; } }
        }

        public class GroupRecord : LabelSourceHolder.LabelSource
        {
            public int groupId;
        }

        /// <summary>
        /// The contact's place in one group; its name is the group's, found in the provider.
        /// </summary>
        public class GroupMembershipItem : PropertyItem<GroupRecord>, IContactGroupProperty
        {
            private readonly ContactItem contact;

            public GroupMembershipItem(ContactItem contact) : base(null)
            {
                this.contact = contact;
            }

            public int GroupId { get { return Record.groupId; } set { Record.groupId = value; } }

            string IContactGroupProperty.Name
            {
                get
                {
                    IContactGroup group = contact.provider.Groups.Find(GroupId);
                    return group != null ? group.Name : null;
                }
            }
        }

        internal class PropertyList<T, TI> : DataItemList<T, TI>, IContactPropertyList<TI> where T : IDataItem, TI where TI : IContactProperty
        {
            private readonly System.Func<string, T> create;

            public PropertyList(System.Func<string, T> create)
            {
                this.create = create;
            }

            protected T New(string label)
            {
                T item = create(label);
                Add(item);
                return item;
            }

            public TI Add()
            {
                return New(null);
            }

            public TI Add(int labelId)
            {
                return New(labelId.ToString());
            }

            public TI Add(string name)
            {
                return New(name);
            }

            public TI Find(int id)
            {
                foreach (T item in this)
                {
                    if (item.Id == id)
                        return item;
                }
                return default(TI);
            }
        }

        internal class LabeledValueList<T, TI> : PropertyList<T, TI> where T : IDataItem, TI where TI : IContactNormalProperty
        {
            public LabeledValueList(System.Func<string, T> create) : base(create)
            {
            }

            public TI Add(string name, string value)
            {
                TI item = Add(name);
                item.Value = value;
                return item;
            }

            public TI Add(int labelId, string value)
            {
                return Add(labelId.ToString(), value);
            }
        }

        internal class NormalList : LabeledValueList<LabeledValueItem, IContactNormalProperty>, IContactNormalPropertyList
        {
            public NormalList() : base(label => new LabeledValueItem(label, null)) { }
        }

        internal class ServiceList : LabeledValueList<ServiceAccountItem, IContactIMProperty>, IContactIMPropertyList
        {
            public ServiceList() : base(label => new ServiceAccountItem(label, null)) { }
        }

        internal class AddressList : PropertyList<AddressItem, IAddressProperty>, IContactAddressPropertyList
        {
            public AddressList() : base(label => new AddressItem(label)) { }
        }

        internal class OrganizationList : PropertyList<OrganizationItem, IOrganizationProperty>, IContactOrganizationPropertyList
        {
            public OrganizationList() : base(label => new OrganizationItem(label, null, null)) { }

            public IOrganizationProperty Add(string name, string company, string title)
            {
                OrganizationItem item = (OrganizationItem)Add(name);
                item.Company = company;
                item.Title = title;
                return item;
            }

            public IOrganizationProperty Add(int labelId, string company, string title)
            {
                return Add(labelId.ToString(), company, title);
            }
        }

        internal class DateList : PropertyList<ContactDateItem, IContactDateProperty>, IContactDatePropertyList
        {
            public DateList() : base(label => new ContactDateItem(label, DateTime.MinValue)) { }

            public IContactDateProperty Add(string name, DateTime time)
            {
                IContactDateProperty item = Add(name);
                item.Value = time;
                return item;
            }

            public IContactDateProperty Add(int labelId, DateTime time)
            {
                return Add(labelId.ToString(), time);
            }
        }

        internal class StringList : PropertyList<StringItem, IContactStringProperty>, IContactStringPropertyList
        {
            public StringList() : base(value => new StringItem(value)) { }
        }

        internal class GroupList : PropertyList<GroupMembershipItem, IContactGroupProperty>, IContactGroupPropertyList
        {
            public GroupList(ContactItem contact) : base(label => new GroupMembershipItem(contact)) { }

            public IContactGroupProperty Add(int groupid)
            {
                GroupMembershipItem item = (GroupMembershipItem)Add();
                item.GroupId = groupid;
                return item;
            }

            public bool Contains(int groupid)
            {
                foreach (GroupMembershipItem item in this)
                {
                    if (item.GroupId == groupid)
                        return true;
                }
                return false;
            }
        }

        #endregion

        private readonly ContactProvider provider;

        public ContactItem(ContactProvider provider)
        {
            this.provider = provider;
            GroupMemberships = new GroupList(this);
        }

        public readonly NormalList Phones = new NormalList();
        public readonly NormalList Emails = new NormalList();
        public readonly NormalList Websites = new NormalList();
        public readonly NormalList RelatedNames = new NormalList();
        public readonly NormalList Sips = new NormalList();
        public readonly ServiceList InstantMessages = new ServiceList();
        public readonly ServiceList SocialProfiles = new ServiceList();
        public readonly AddressList Addresses = new AddressList();
        public readonly OrganizationList Organizations = new OrganizationList();
        public readonly DateList Dates = new DateList();
        public readonly StringList Nicknames = new StringList();
        public readonly StringList Notes = new StringList();
        public readonly GroupList GroupMemberships;

        public int Id { get { return Record.id; } set { Record.id = value; } }
        public int AccountId { get { return Record.accountId; } set { Record.accountId = value; } }
        public string AccountName { get { return Record.accountName; } set { Record.accountName = value; } }
        public string AccountType { get { return Record.accountType; } set { Record.accountType = value; } }
        public string GivenName { get { return Record.givenName; } set { Record.givenName = value; } }
        public string MiddleName { get { return Record.middleName; } set { Record.middleName = value; } }
        public string FamilyName { get { return Record.familyName; } set { Record.familyName = value; } }

        /// <summary>
        /// The given, middle and family names, unless a full name was set.
        /// </summary>
        public string FullName
        {
            get
            {
                if (!string.IsNullOrEmpty(Record.fullName))
                    return Record.fullName;
                return string.Join(" ", Array.FindAll(new[] { GivenName, MiddleName, FamilyName }, part => !string.IsNullOrEmpty(part)));
            }
            set { Record.fullName = value; }
        }

        public string FormalName { get { return Record.formalName; } set { Record.formalName = value; } }
        public byte[] PictureData { get { return Record.pictureData; } set { Record.pictureData = value; } }
        public string Picture { get { return Record.picture; } set { Record.picture = value; } }
        public string RingTone { get { return Record.ringTone; } set { Record.ringTone = value; } }
        public DateTime CreateTime { get { return Record.createTime; } set { Record.createTime = value; } }
        public DateTime ModifiedTime { get { return Record.modifiedTime; } set { Record.modifiedTime = value; } }
        public string Prefix { get { return Record.prefix; } set { Record.prefix = value; } }
        public string Suffix { get { return Record.suffix; } set { Record.suffix = value; } }
        public string GivenPronunciation { get { return Record.givenPronunciation; } set { Record.givenPronunciation = value; } }
        public string FamilyPronunciation { get { return Record.familyPronunciation; } set { Record.familyPronunciation = value; } }
        public string MiddlePronunciation { get { return Record.middlePronunciation; } set { Record.middlePronunciation = value; } }
        public bool Favorited { get { return Record.favorited; } set { Record.favorited = value; } }

        IContactGroupPropertyList IContact.Groups { get { return GroupMemberships; } }
        IContactNormalPropertyList IContact.PhoneNumbers { get { return Phones; } }
        IContactNormalPropertyList IContact.Emails { get { return Emails; } }
        IContactIMPropertyList IContact.IMAddresses { get { return InstantMessages; } }
        IContactAddressPropertyList IContact.Addresses { get { return Addresses; } }
        IContactOrganizationPropertyList IContact.Organizations { get { return Organizations; } }
        IContactNormalPropertyList IContact.Websites { get { return Websites; } }
        IContactStringPropertyList IContact.NickNames { get { return Nicknames; } }
        IContactStringPropertyList IContact.Notes { get { return Notes; } }
        IContactDatePropertyList IContact.Dates { get { return Dates; } }
        IContactNormalPropertyList IContact.Sips { get { return Sips; } }

        /// <summary>
        /// A backup is read-only.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            return null;
        }
    }
}
