/*
 * Data shapes for contacts and their lookup lists. Four content classes each wrap a single array
 * of labels, groups, accounts or contacts. ContactRecord nests the property record types used for
 * its multi-valued fields. Every property record carries an Id, and group membership is stored as
 * entries that carry a GroupId.
 */
using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.WinPhone.Serialization
{
    internal class LabelContent
    {
        public ContactPropertyLabelRecord[] Labels;
    }

    internal class GroupContent
    {
        public ContactGroupRecord[] Groups;
    }

    internal class AccountContent
    {
        public ContactAccountRecord[] Accounts;
    }

    internal class ContactContent
    {
        public ContactRecord[] Contacts;
    }

    internal class ContactRecord : DataRecord
    {
        /// <summary>
        /// Base of the nested property records. It carries only an Id.
        /// </summary>
        internal class PropertyRecord : DataRecord
        {
            public int Id;
        }
        internal class GroupPropertyRecord : PropertyRecord
        {
            public int GroupId;
        }

        /// <summary>
        /// Holds a bare value with no name or label; nicknames and notes use it.
        /// </summary>
        internal class StringPropertyRecord : PropertyRecord
        {
            public string Value;
        }

        internal class NamedPropertyRecord : PropertyRecord
        {
            public string Name;
        }

        /// <summary>
        /// Shared by emails, phone numbers, websites and SIP entries. Primary is an int, not a
        /// bool.
        /// </summary>
        internal class NormalPropertyRecord : NamedPropertyRecord
        {
            public string LabelName;
            public string Value;
            public int Primary;
        }

        /// <summary>
        /// Adds a service provider to a normal property.
        /// </summary>
        internal class IMAddressPropertyRecord : NormalPropertyRecord
        {
            public string ServiceProvider;
        }

        /// <summary>
        /// Extends a normal property, so each address also keeps a label, a value and a Primary
        /// flag.
        /// </summary>
        internal class AddressPropertyRecord : NormalPropertyRecord
        {
            public string Country;
            public string Province;
            public string City;
            public string Street;
            public string Address;
            public string PostalCode;
            public string POBox;
            public string ExtendedData;
        }

        /// <summary>
        /// Extends a normal property with company and job details.
        /// </summary>
        internal class OrganizationPropertyRecord : NormalPropertyRecord
        {
            public string Company;
            public string Department;
            public string Job;
            public string Title;
            public string Symbol;
            public string CompanyPronunciation;
            public string OfficeLocation;
        }

        /// <summary>
        /// Derives from NamedPropertyRecord, not NormalPropertyRecord, so dates carry no label or
        /// Primary flag.
        /// </summary>
        internal class DatePropertyRecord : NamedPropertyRecord
        {
            public DateTime Value;
        }

        public int Id;
        public string AccountName;
        public string AccountType;
        public string GivenName;
        public string MiddleName;
        public string FamilyName;
        public string FullName;
        public string FormalName;
        /// <summary>
        /// Keeps the contact picture both as raw bytes and as a string.
        /// </summary>
        public byte[] PictureData;
        public string Picture;
        public string RingTone;
        public DateTime CreateTime;
        public DateTime ModifiedTime;
        public string Prefix;
        public string Suffix;
        public string GivenPronunciation;
        public string FamilyPronunciation;
        public string MiddlePronunciation;
        public bool Favorited;

        /// <summary>
        /// 屬於哪些群組
        /// </summary>
        public GroupPropertyRecord[] Groups;

        /// <summary>
        /// 電子信箱
        /// </summary>
        public NormalPropertyRecord[] Emails;

        /// <summary>
        /// 電話號碼
        /// </summary>
        public NormalPropertyRecord[] PhoneNumbers;

        /// <summary>
        /// IM 資訊
        /// </summary>
        public IMAddressPropertyRecord[] IMAddresses;

        /// <summary>
        /// 住址
        /// </summary>
        public AddressPropertyRecord[] Addresses;

        /// <summary>
        /// 組織
        /// </summary>
        public OrganizationPropertyRecord[] Organizations;

        /// <summary>
        /// 網站
        /// </summary>
        public NormalPropertyRecord[] Websites;

        /// <summary>
        /// 暱稱
        /// </summary>
        public StringPropertyRecord[] NickNames;

        /// <summary>
        /// 筆記
        /// </summary>
        public StringPropertyRecord[] Notes;

        /// <summary>
        /// SIP
        /// </summary>
        public NormalPropertyRecord[] Sips;

        /// <summary>
        /// 日期
        /// </summary>
        public DatePropertyRecord[] Dates;
    }

    /// <summary>
    /// Describes an account that contacts and groups can belong to; CanAdd is a plain flag.
    /// </summary>
    internal class ContactAccountRecord : DataRecord
    {
        public String Name;
        public String Type;
        public AccountKind Kind;
        public Boolean CanAdd;
    }

    /// <summary>
    /// A group is tied to an account through AccountName and AccountType, the same pair of fields
    /// ContactRecord has.
    /// </summary>
    internal class ContactGroupRecord : DataRecord
    {
        public int Id;
        public String Name;
        public String Note;
        public String AccountName;
        public String AccountType;
    }

    /// <summary>
    /// A label definition with its type and kind enums.
    /// </summary>
    internal class ContactPropertyLabelRecord : DataRecord
    {
        public int Id;
        public String Name;
        public String LabelName;
        public PropertyLabelType LabelType;
        public PropertyLabelKind Kind;
    }
}
