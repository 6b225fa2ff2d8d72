/*
 * Declares contact label flags, label kinds and name-order choices. Each label type has its own
 * bit, so types can be combined.
 */
using System;

namespace ZALRELIN.Device
{
    [Flags]
    public enum PropertyLabelType
    {
        None = 0x00,
        Custom = 0x01,
        Number = 0x02,
        Email = 0x04,
        Im = 0x08,
        Address = 0x20,
        Organization = 0x40,
        SipAddress = 0x80,
        WebSites = 0x100,
        IMProviders = 0x200,
        Dates = 0x400,
        NickName = 0x800,
        Note = 0x1000,
        InternetCall = 0x2000,
        Groups = 0x4000,
        /// <summary>
        /// Listed out of order: 0x10 fills the bit between Im (0x08) and Address (0x20).
        /// </summary>
        CompanyContact = 0x10,
        FaxNumber = 0x8000,
        Telephone = 0x10000,
        NormalContact = 0x20000,
        Other = 0x40000,
        Name = 0x80000,
        Relate = 0x100000,

        /// <summary>
        /// 0xFFFF sets bits 0 to 15. It covers Custom through FaxNumber (0x8000), but not
        /// Telephone, NormalContact, Other, Name, Relate, Title or IdentificationName.
        /// </summary>
        All = 0xFFFF,

        // The Android device (App.Sms) uses these.
        Title = 0x200000,
        IdentificationName = 0x400000,
    }

    public enum PropertyLabelKind
    {
        None = 0,
        Preset = 1,
        /// <summary>
        /// Implicitly 2, after Preset; All follows as 3.
        /// </summary>
        User,
        All,
    }

    public enum NameOrder
    {
        Auto = 0,
        GivenFamilyName = 1,
        FamilyGivenName = 2,
    }

}
