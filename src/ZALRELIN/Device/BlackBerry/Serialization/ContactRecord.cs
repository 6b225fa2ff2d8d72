/*
 * Serializable shape of one contact: scalar name, account, picture and timestamp fields, plus one
 * array for each kind of multi-valued property. The nested record types derive from
 * PropertyRecord, which carries only Id, so each array element holds just the fields its kind
 * adds.
 */
using System;
using System.Xml.Serialization;

namespace ZALRELIN.Device.BlackBerry.Serialization {

    internal class ContactRecord : DataRecord {

        /// <summary>
        /// Root of the nested property hierarchy; every property entry inherits this Id.
        /// </summary>
        internal class PropertyRecord : DataRecord {
            public int Id;
        }

        internal class GroupPropertyRecord : PropertyRecord {
           
            public int GroupId;
        }

        internal class StringPropertyRecord : PropertyRecord {
            public string Value;
        }

        internal class NamedPropertyRecord : PropertyRecord {
            
            public string Name;
        }

        /// <summary>
        /// Shared by emails, phone numbers, websites and SIP entries. Each entry has a label name,
        /// a string value and Primary, which is an int rather than a bool.
        /// </summary>
        internal class NormalPropertyRecord : NamedPropertyRecord {
            public string LabelName;

            public string Value;

            public int Primary;
        }

        internal class IMAddressPropertyRecord : NormalPropertyRecord {
            public string ServiceProvider;
        }

        /// <summary>
        /// Adds structured address parts on top of the inherited single Value string.
        /// </summary>
        internal class AddressPropertyRecord : NormalPropertyRecord {
            public string Country;

            public string Province;

            public string City;

            public string Street;

            public string Address;

            public string PostalCode;

            public string POBox;

            public string ExtendedData;
        }

        internal class OrganizationPropertyRecord : NormalPropertyRecord {
            public string Company;

            public string Department;

            public string Job;

            public string Title;

            public string Symbol;

            public string CompanyPronunciation;

            public string OfficeLocation;
        }

        /// <summary>
        /// Derives from NamedPropertyRecord, not NormalPropertyRecord, so a date entry has a name
        /// and a DateTime value but no label name or Primary.
        /// </summary>
        internal class DatePropertyRecord : NamedPropertyRecord {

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
        /// Picture image data as raw bytes, held separately from the string Picture field.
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
        /// Each group entry adds only an int GroupId to the inherited Id.
        /// </summary>
        public GroupPropertyRecord[] Groups;

        public NormalPropertyRecord[] Emails;

        public NormalPropertyRecord[] PhoneNumbers;

        public IMAddressPropertyRecord[] IMAddresses;

        public AddressPropertyRecord[] Addresses;

        public OrganizationPropertyRecord[] Organizations;

        public NormalPropertyRecord[] Websites;

        /// <summary>
        /// Nicknames and notes use StringPropertyRecord: only an Id and a Value, with no name or
        /// label.
        /// </summary>
        public StringPropertyRecord[] NickNames;

        public StringPropertyRecord[] Notes;
        
        public NormalPropertyRecord[] Sips;
        
        public DatePropertyRecord[] Dates;
    }
}
