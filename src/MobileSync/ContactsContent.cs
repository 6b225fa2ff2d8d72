/*
 * Declares the contact data kept for sync: a Contact record with name fields, a picture, dates and
 * one array per kind of detail, plus wrapper classes that each hold a single array of labels,
 * groups, accounts or contacts. The nested classes form a small hierarchy: ContactItem gives every
 * entry an Id, LabeledItem adds a Name, and ContactDetail adds a label name, a string value and a
 * Primary number. IM, address and organization entries extend ContactDetail with their own fields.
 * Group memberships, nicknames and notes build directly on ContactItem and carry only a group Id
 * or a value.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using ZALRELIN.Device;

namespace MobileSync
{
    /// <summary>
    /// Wrapper types like this give each list its own root dictionary in its own property list file.
    /// </summary>
    class LabelList
    {
        public ContactLabel[] Labels;
    }

    class ContactGroupList
    {
        public ContactGroup2[] Groups;
    }

    class AccountInfo : DataRecord
    {
        public string Name;
        public string Type;
        public AccountKind Kind;
        public bool CanAdd;
    }

    class AccountList
    {
        public AccountInfo[] Accounts;
    }

    class ContactList
    {
        public Contact[] Contacts;
    }

    class Contact : DataRecord
    {
        #region BaseType

        /// <summary>
        /// Base of every nested contact entry, so each one, from a phone number to a group
        /// membership, has an int Id.
        /// </summary>
        internal class ContactItem : DataRecord
        {
            public int Id;
        }

        internal class LabeledItem : ContactItem
        {
            public string Name;
        }

        internal class ContactDetail : LabeledItem
        {
            public string LabelName;
            public string Value;
            #region 
            /// <summary>
            /// Primary is an int, not a bool, so it is stored as a number; no range is enforced
            /// here.
            /// </summary>
            public int Primary;

            #endregion
        }

        #endregion

        #region Groups

        /// <summary>
        /// A membership holds only the group's Id, which matches the Id of a ContactGroup2 record
        /// in the group list.
        /// </summary>
        internal class ContactGroupMembership : ContactItem
        {
            public int GroupId;
        }

        /// <summary>
        /// Used for both NickNames and Notes, which hold a bare string with no name or label.
        /// </summary>
        internal class ContactValue : ContactItem
        {
            public string Value;
        }

        #endregion


        #region IMAddresses


        internal class ContactImAddress : ContactDetail
        {
            public string ServiceProvider;
        }

        #endregion

        #region Addresses


        /// <summary>
        /// Keeps each address part as a separate string alongside the inherited Value, so one
        /// address can be stored both whole and split.
        /// </summary>
        internal class ContactAddress : ContactDetail
        {
            #region
            public string Country;
            public string Province;
            public string City;            
            public string Street;            
            public string Address;

            public string PostalCode;
            public string POBox;
            public string ExtendedData;
            #endregion
        }

        #endregion

        #region Organizations


        internal class ContactOrganization : ContactDetail
        {
            #region
            public string Company;
            public string Department;
            public string Job;
            public string Title;
            public string Symbol;
            public string CompanyPronunciation;

            public string OfficeLocation;
            #endregion
        }

        #endregion

        #region Events

        /// <summary>
        /// Derives from LabeledItem rather than ContactDetail, so a date has a Name but no
        /// LabelName or Primary, and its Value is a DateTime instead of a string.
        /// </summary>
        internal class ContactDate : LabeledItem
        {
            public DateTime Value;
        }

        #endregion


        public int Id;
        public string AccountName;
        public string AccountType;
        public string GivenName;
        public string MiddleName;
        public string FamilyName;
        public string FullName;
        public string FormalName;

        /// <summary>
        /// PictureData holds the image bytes, which PListSerializer stores as one data value; Picture
        /// is a separate string.
        /// </summary>
        public Byte[] PictureData;

        public string Picture;

        public string RingTone;

        /// <summary>
        /// These DefaultValue attributes come from System.ComponentModel; PListSerializer leaves out
        /// a field whose value equals its declared default.
        /// </summary>
        [DefaultValue(typeof(DateTime), "")]
        public DateTime CreateTime;

        [DefaultValue(typeof(DateTime), "")]
        public DateTime ModifiedTime;

        public string Prefix;
        public string Suffix;

        public string GivenPronunciation;
        public string FamilyPronunciation;
        public string MiddlePronunciation;

        public bool Favorited;

        /// <summary>
        /// Each array may be null or empty; null means the key is left out of the stored list.
        /// </summary>
        public Contact.ContactGroupMembership[] Groups;

        /// <summary>
        /// Emails, phone numbers, websites and Sips share the plain ContactDetail type, so only the
        /// array holding an entry tells which kind it is.
        /// </summary>
        public Contact.ContactDetail[] Emails;
        public Contact.ContactDetail[] PhoneNumbers;
        public Contact.ContactImAddress[] IMAddresses;
        public Contact.ContactAddress[] Addresses;
        public Contact.ContactOrganization[] Organizations;
        public Contact.ContactDetail[] Websites;
        public Contact.ContactValue[] NickNames;
        public Contact.ContactValue[] Notes;
        public Contact.ContactDetail[] Sips;

        public Contact.ContactDate[] Dates;
    }
}
