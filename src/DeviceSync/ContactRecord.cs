/*
 * Stores one contact's flat fields and gives each new record a random id; Clone returns the copy
 * typed as ContactRecord.
 */
using System;
using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// Flat contact record holding one e-mail, phone and address directly on the contact. Contact
    /// keeps its names, times and picture here, and its properties in its own lists.
    /// </summary>
    internal class ContactRecord : DataRecord
    {
        public int RecordId;
        public string DisplayName;
        public int Category;
        public int SortOrder;
        public int Version;
        public string FirstName;
        public string LastName;
        public string MiddleName;
        public string Nickname;
        public string Company;
        public string Title;
        public bool IsFavorite;
        public string Email;
        public string Phone;
        public byte[] Photo;
        public string Website;
        public DateTime Created;
        public DateTime Modified;
        public string Street;
        public string City;
        public string Region;
        public string PostalCode;
        public string Country;
        public bool IsDeleted;
        public string Prefix;
        public string Suffix;
        public string FormalName;
        public string Picture;
        public string RingTone;
        public string GivenPronunciation;
        public string FamilyPronunciation;
        public string MiddlePronunciation;
        public string AccountName;
        public string AccountType;

        public ContactRecord()
        {
            // Seeding from a fresh Guid's hash gives each record its own random sequence, so
            // records made in the same instant don't share a seed. Random.Next yields a value from
            // zero up to, but not including, int.MaxValue.
            var random = new System.Random(System.Guid.NewGuid().GetHashCode());
            this.RecordId = random.Next();
        }

        #region Overrides of DataRecord

        public override object Clone()
        {
            // The cast checks that the base copy is a ContactRecord before it is returned as
            // object, and it throws if the base returns another type.
            return (ContactRecord)base.Clone();
        }

        #endregion
    }
}
