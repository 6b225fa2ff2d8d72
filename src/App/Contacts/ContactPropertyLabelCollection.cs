/*
 * Holds contact property labels in one flat list. The constructor fills it with preset entries
 * grouped by PropertyLabelType, and free-text user labels are added at run time. Each entry pairs
 * a numeric id and an id name with a display name from ML.GetText, plus a type and a kind. Lookups
 * walk the list in insertion order and return the first hit, so the constructor's order decides
 * which entry wins when several match. Id lookups need the exact type, because ids such as 0, 1, 2
 * and 13 recur across groups, while name lookups test type and kind as bit masks and ignore case.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRELIN.Device;

namespace App.Contacts
{
    /// <summary>
    /// Because it inherits List&lt;IContactPropertyLabel&gt;, code holding the concrete type can
    /// also add, remove or reorder entries directly, without going through AddLabel.
    /// </summary>
    internal class ContactPropertyLabelCollection : List<IContactPropertyLabel>, IContactPropertyLabelList
    {
        public ContactPropertyLabelCollection()
        {
            // Each call passes the id, a decoded id name and the display name from ML.GetText,
            // which receives a decoded key and, in most entries, the id name as its second
            // argument. The order of these calls becomes the list order that every lookup scans.
            var _mobilePhone = AddLabel(1, StringDecoder.DecodeString(1444), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1453), StringDecoder.DecodeString(1444)), PropertyLabelType.Number, PropertyLabelKind.Preset);
            var _workNumber = AddLabel(3, StringDecoder.DecodeString(1470), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1483), StringDecoder.DecodeString(1470)), PropertyLabelType.Number, PropertyLabelKind.Preset);
            var _homeNumber = AddLabel(2, StringDecoder.DecodeString(1504), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1513), StringDecoder.DecodeString(1504)), PropertyLabelType.Number, PropertyLabelKind.Preset);
            var _pagerNumber = AddLabel(6, StringDecoder.DecodeString(1530), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1547), StringDecoder.DecodeString(1530)), PropertyLabelType.Number, PropertyLabelKind.Preset);
            var _faxWorkNumer = AddLabel(5, StringDecoder.DecodeString(1570), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1587), StringDecoder.DecodeString(1570)), PropertyLabelType.Number, PropertyLabelKind.Preset);
            var _faxHomeNumber = AddLabel(7, StringDecoder.DecodeString(1610), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1629), StringDecoder.DecodeString(1610)), PropertyLabelType.Number, PropertyLabelKind.Preset);
            var _otherNumber = AddLabel(8, StringDecoder.DecodeString(1654), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1665), StringDecoder.DecodeString(1654)), PropertyLabelType.Number, PropertyLabelKind.Preset);

            // Id 0 appears in the Number, CompanyContact, FaxNumber, Telephone, NormalContact and
            // Address groups. Find(0, type) picks among them only by exact type.
            var _customNumber = AddLabel(0, StringDecoder.DecodeString(1684), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1695), StringDecoder.DecodeString(1684)), PropertyLabelType.Number, PropertyLabelKind.Preset);
            var _phoneCallAfter = AddLabel(4, StringDecoder.DecodeString(1714), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1723), StringDecoder.DecodeString(1714)), PropertyLabelType.Number, PropertyLabelKind.Preset);
            // These three Number entries are created with kind User rather than Preset, so they
            // can match a name lookup whose kind mask includes User.
            var _emialWorkCompany = AddLabel(12, StringDecoder.DecodeString(1740), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1753), StringDecoder.DecodeString(1740)), PropertyLabelType.Number, PropertyLabelKind.User);
            var _emailWorkAddress = AddLabel(14, StringDecoder.DecodeString(1774), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1785), StringDecoder.DecodeString(1774)), PropertyLabelType.Number, PropertyLabelKind.User);
            var _emailHomeAddress = AddLabel(13, StringDecoder.DecodeString(1804), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1833), StringDecoder.DecodeString(1804)), PropertyLabelType.Number, PropertyLabelKind.User);


            // This group reuses the ids and strings of the first Number entries and differs only
            // in type, which is what keeps Find(1, Number) and Find(1, CompanyContact) apart.
            var _isCompanyContact = AddLabel(1, StringDecoder.DecodeString(1444), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1453), StringDecoder.DecodeString(1444)), PropertyLabelType.CompanyContact);
            var _workNumberCompany = AddLabel(2, StringDecoder.DecodeString(1504), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1513), StringDecoder.DecodeString(1504)), PropertyLabelType.CompanyContact);
            var _customLabelCompany = AddLabel(0, StringDecoder.DecodeString(1684), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1695), StringDecoder.DecodeString(1684)), PropertyLabelType.CompanyContact);
            var _emailWorkAddressCompany = AddLabel(13, StringDecoder.DecodeString(1804), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1833), StringDecoder.DecodeString(1804)), PropertyLabelType.CompanyContact, PropertyLabelKind.User);


            var _faxNumberWork = AddLabel(1, StringDecoder.DecodeString(1444), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1453), StringDecoder.DecodeString(1444)), PropertyLabelType.FaxNumber);
            var _faxNumberHome = AddLabel(2, StringDecoder.DecodeString(1504), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1513), StringDecoder.DecodeString(1504)), PropertyLabelType.FaxNumber);
            var _faxNumberOther = AddLabel(9, StringDecoder.DecodeString(1870), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1889), StringDecoder.DecodeString(1870)), PropertyLabelType.FaxNumber);

            var _faxNumberCustom = AddLabel(0, StringDecoder.DecodeString(1684), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1695), StringDecoder.DecodeString(1684)), PropertyLabelType.FaxNumber);
            var _emailWorkAddressFax = AddLabel(13, StringDecoder.DecodeString(1804), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1833), StringDecoder.DecodeString(1804)), PropertyLabelType.FaxNumber, PropertyLabelKind.User);


            var _phoneWork = AddLabel(10, StringDecoder.DecodeString(1914), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1937), StringDecoder.DecodeString(1914)), PropertyLabelType.Telephone);
            var _phoneHome = AddLabel(11, StringDecoder.DecodeString(1968), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1985), StringDecoder.DecodeString(1968)), PropertyLabelType.Telephone);
            var _customLabelPhone = AddLabel(0, StringDecoder.DecodeString(1684), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1695), StringDecoder.DecodeString(1684)), PropertyLabelType.Telephone);
            var _emailWorkAddressPhone = AddLabel(13, StringDecoder.DecodeString(1804), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1833), StringDecoder.DecodeString(1804)), PropertyLabelType.Telephone, PropertyLabelKind.User);


            var _companyInformation = AddLabel(1, StringDecoder.DecodeString(1444), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1453), StringDecoder.DecodeString(1444)), PropertyLabelType.NormalContact);
            var _workNumberInformaion = AddLabel(2, StringDecoder.DecodeString(1504), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1513), StringDecoder.DecodeString(1504)), PropertyLabelType.NormalContact);
            var _customLabelInformation = AddLabel(0, StringDecoder.DecodeString(1684), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1695), StringDecoder.DecodeString(1684)), PropertyLabelType.NormalContact);
            var _emailWorkAddressInformation = AddLabel(13, StringDecoder.DecodeString(1804), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1833), StringDecoder.DecodeString(1804)), PropertyLabelType.NormalContact, PropertyLabelKind.User);


            var _workAddress = AddLabel(1, StringDecoder.DecodeString(1444), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1453), StringDecoder.DecodeString(1444)), PropertyLabelType.Address);
            var _homeAddress = AddLabel(2, StringDecoder.DecodeString(1504), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1513), StringDecoder.DecodeString(1504)), PropertyLabelType.Address);
            var _customLabelAddress = AddLabel(0, StringDecoder.DecodeString(1684), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1695), StringDecoder.DecodeString(1684)), PropertyLabelType.Address);
            // Id 13 in the Address group. Find("13", PropertyLabelType.Address) returns this
            // entry, while the same text with Number returns the earlier User-kind Number entry
            // with id 13.
            var _otherAddress = AddLabel(13, StringDecoder.DecodeString(1804), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1833), StringDecoder.DecodeString(1804)), PropertyLabelType.Address);
            var _stateAddress = AddLabel(25, StringDecoder.DecodeString(2010), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2015), StringDecoder.DecodeString(2010)), PropertyLabelType.Address);
            var _cityAddress = AddLabel(15, StringDecoder.DecodeString(2028), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2035), StringDecoder.DecodeString(2028)), PropertyLabelType.Address);
            var _zipCodeAddress = AddLabel(16, StringDecoder.DecodeString(2050), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2057), StringDecoder.DecodeString(2072)), PropertyLabelType.Address);
            var _countryAddress = AddLabel(17, StringDecoder.DecodeString(2099), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2110), StringDecoder.DecodeString(2129)), PropertyLabelType.Address);
            var _street2Address = AddLabel(18, StringDecoder.DecodeString(2160), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2167), StringDecoder.DecodeString(2160)), PropertyLabelType.Address);
            var _street3Address = AddLabel(19, StringDecoder.DecodeString(2182), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2195), StringDecoder.DecodeString(2182)), PropertyLabelType.Address);
            var _street4Address = AddLabel(20, StringDecoder.DecodeString(2216), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2221), StringDecoder.DecodeString(2216)), PropertyLabelType.Address);
            var _street5Address = AddLabel(22, StringDecoder.DecodeString(2234), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2257), StringDecoder.DecodeString(2234)), PropertyLabelType.Address);
            var _poBoxSnippet = AddLabel(23, StringDecoder.DecodeString(2286), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2323), StringDecoder.DecodeString(2286)), PropertyLabelType.Address);
            var _subregionAddress = AddLabel(21, StringDecoder.DecodeString(2348), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2359), StringDecoder.DecodeString(2348)), PropertyLabelType.Address);
            var _regionAddress = AddLabel(24, StringDecoder.DecodeString(2378), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(2397), StringDecoder.DecodeString(2378)), PropertyLabelType.Address);
            // The only Im entry. It reuses id 2 and the strings used for id 2 in the other groups.
            var _emailWorkAddressLabel = AddLabel(2, StringDecoder.DecodeString(1504), DORLAVIO.Localization.ML.GetText(StringDecoder.DecodeString(1513), StringDecoder.DecodeString(1504)), PropertyLabelType.Im);

        }

        /// <summary>
        /// Creates the label and appends it without checking for an existing id or name. A second
        /// call with identical values adds a duplicate that lookups never return, since the earlier
        /// entry always matches first.
        /// </summary>
        public ContactPropertyLabel AddLabel(int id, string idName, string name, PropertyLabelType type, PropertyLabelKind kind)
        {
            var label = new ContactPropertyLabel(id, idName, name, type, kind);

            base.Add(label);

            return label;
        }

        /// <summary>
        /// Explicit interface implementation, so callers typed as IContactPropertyLabelList get the
        /// same append, returned as the interface type.
        /// </summary>
        IContactPropertyLabel IContactPropertyLabelList.Add(int id, string idName, string name, PropertyLabelType type, PropertyLabelKind kind)
        {
            return AddLabel(id, idName, name, type, kind);
        }

        /// <summary>
        /// Overload used by most constructor entries. The kind defaults to Preset.
        /// </summary>
        public ContactPropertyLabel AddLabel(int id, string idName, string name, PropertyLabelType type)
        {
            return AddLabel(id, idName, name, type, PropertyLabelKind.Preset);
        }
        /// <summary>
        /// A label matches only if it shares at least one bit with the type mask and one with the
        /// kind mask, so passing 0 for either matches nothing. Names compare with string.Compare
        /// ignoring case, so "Gym" finds a label named "gym". The first match in list order is
        /// returned, or null if there is none.
        /// </summary>
        public IContactPropertyLabel FindByLabelName(string name, PropertyLabelType type, PropertyLabelKind kind)
        {
            foreach (var label in this)
            {
                if ((label.LabelType & type) != 0)
                {
                    if ((label.Kind & kind) != 0)
                    {
                        if (string.Compare(name, label.LabelName, true) == 0)
                        {
                            return label;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Overload that passes PropertyLabelType.All as the type.
        /// </summary>
        public IContactPropertyLabel GetOrAddLabel(string name)
        {
            return GetOrAddLabel(name, PropertyLabelType.All);
        }

        /// <summary>
        /// Null, empty and integer strings return null without searching or adding. For example,
        /// "7" parses, so nothing is found or created. Any other text is looked up with All and
        /// User regardless of the type argument, and is added if absent.
        /// </summary>
        public IContactPropertyLabel GetOrAddLabel(string name, PropertyLabelType type)
        {
            int id = 0;
            if (!string.IsNullOrEmpty(name))
            {
                // When parsing fails, TryParse leaves id at 0, so every label created here gets id
                // 0 and is told apart only by name.
                if (!int.TryParse(name, out id))
                {
                    var label = FindByLabelName(name, PropertyLabelType.All, PropertyLabelKind.User);
                    if (label == null)
                    {
                        // The new label uses the name as both id name and display name, with type
                        // All and kind User. A later call with the same name in any casing
                        // therefore returns this entry instead of adding another.
                        label = AddLabel(id, name, name, PropertyLabelType.All, PropertyLabelKind.User);
                    }
                    return label;
                }
            }
            return null;
        }

        /// <summary>
        /// Does the same get-or-add as the string overload, but reads the text from property.label
        /// and gives numeric text no special handling. For example, "7" becomes a User label named
        /// "7" with id 0. The type argument does not affect the lookup or the new label.
        /// </summary>
        public IContactPropertyLabel GetOrAddLabel(LabelSourceHolder.LabelSource property, PropertyLabelType type)
        {
            int id = 0;

            if (!string.IsNullOrEmpty(property.label))
            {
                var label = FindByLabelName(property.label, PropertyLabelType.All, PropertyLabelKind.User);
                if (label == null)
                {
                    label = AddLabel(id, property.label, property.label, PropertyLabelType.All, PropertyLabelKind.User);
                }
                return label;
            }
            return null;
        }

        /// <summary>
        /// Compares id and LabelType by equality rather than by mask, so a label added with type
        /// All is found only when All is passed. Returns the first match in list order, or null.
        /// </summary>
        public IContactPropertyLabel Find(int id, PropertyLabelType type)
        {
            foreach (var lable in this)
            {
                if (lable.Id == id)
                {
                    if (lable.LabelType == type)
                    {
                        return lable;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Integer text goes to the id lookup with the given type. For example, "13" with Address
        /// returns the Address entry with id 13. Any other text falls back to a name search over
        /// All types and the User kind, where the type argument plays no part.
        /// </summary>
        public IContactPropertyLabel Find(string idName, PropertyLabelType type)
        {
            int id;
            if (int.TryParse(idName, out id))
            {
                return Find(id, type);
            }
            return FindByLabelName(idName, PropertyLabelType.All, PropertyLabelKind.User);
        }

        /// <summary>
        /// Uses the same id-and-exact-type matching as Find(int, type) but returns the display
        /// name, or string.Empty when no entry matches.
        /// </summary>
        public string GetNameById(int id, PropertyLabelType type)
        {
            foreach (var label in this)
            {
                if (label.Id == id)
                {
                    if (label.LabelType == type)
                    {
                        return label.Name;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Filters by mask, so a type that combines several flags collects labels of each. The
        /// result is a new array in list order, and changing it leaves the collection untouched.
        /// </summary>
        public IContactPropertyLabel[] GetLabels(PropertyLabelType type)
        {
            var result = new List<IContactPropertyLabel>();

            foreach (var label in this)
            {
                if ((label.LabelType & type) != 0)
                {
                    result.Add(label);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Gives interface callers read-only index access. It reads the underlying List, so an
        /// index outside 0 to Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        IContactPropertyLabel IContactPropertyLabelList.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }
}
