/*
 * Declares a contact made of editable scalar values and typed property lists. The scalar values
 * are name parts with their pronunciations, the picture, ringtone, timestamps and favorite flag.
 * The lists hold multi-valued entries such as phone numbers, emails, addresses, organizations,
 * nicknames, notes and dates.
 */
using System;

namespace ZALRELIN.Device
{
    /// <summary>
    ///  联系人接口
    /// </summary>
    public interface IContact : IDataItem, IIntIdKeyDataItem, IAccount, IMobileItemSync
    {
        string GivenName { get; set; }
        string MiddleName { get; set; }
        string FamilyName { get; set; }
        string FullName { get; set; }

        string FormalName { get; set; }

        /// <summary>
        /// The picture appears both as raw bytes and as a string, and this interface lets each one
        /// be set on its own.
        /// </summary>
        byte[] PictureData { get; set; }
        string Picture { get; set; }

        string RingTone { get; set; }

        DateTime CreateTime { get; set; }
        DateTime ModifiedTime { get; set; }

        string Prefix { get; set; }
        string Suffix { get; set; }

        string GivenPronunciation { get; set; }
        string FamilyPronunciation { get; set; }
        string MiddlePronunciation { get; set; }

        bool Favorited { get; set; }

        /// <summary>
        /// The list properties have only getters, so entries are changed through each list's own
        /// Add and RemoveAt members rather than by replacing the list.
        /// </summary>
        IContactGroupPropertyList Groups { get; }
        IContactNormalPropertyList PhoneNumbers { get; }
        IContactNormalPropertyList Emails { get; }
        IContactIMPropertyList IMAddresses { get; }
        IContactAddressPropertyList Addresses { get; }
        IContactOrganizationPropertyList Organizations { get; }
        IContactNormalPropertyList Websites { get; }
        IContactStringPropertyList NickNames { get; }
        IContactStringPropertyList Notes { get; }
        IContactDatePropertyList Dates { get; }
        IContactNormalPropertyList Sips { get; }
    }
}
