/*
 * Holds a fixed set of contact property labels, plus any user labels added at run time, as one
 * flat list keyed by id and label type. The constructor fills it with Preset entries grouped by
 * PropertyLabelType, and later additions go to the end. Every lookup is a linear scan that returns
 * the first match, so registration order decides which entry wins when ids or names repeat.
 * Lookups by id need the exact type, while lookups by name use flag overlap on type and kind and
 * ignore case. CheckAdd turns non-numeric label text into a known label or registers it as a User
 * label, and GetLabels lists a type's labels with adjacent repeated names dropped.
 */
using System;
using System.Collections.Generic;
using App.Sms;
using DORLAVIO.Localization;

namespace ZALRELIN.Device.Android
{
    /// <summary>
    /// Contact property label list implementation.
    /// Kind property correctness depends on the Contact property labels initialization order.
    /// </summary>
    public class ContactPropertyLabelList
    : List<IContactPropertyLabel>, IContactPropertyLabelList
    {
        /// <summary>
        /// Contact property labels initialization.
        /// </summary>
        public ContactPropertyLabelList()
        {
            // Entries of one type are scanned in this order. Where an id repeats, as 2 does here
            // for Home and Work, Find(2, Number) and GetLabelName(2, Number) both return the
            // earlier entry, Home.
            Add(1, "Phone", ML.GetText("connectiondataphone", "Phone"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(2, "Home", ML.GetText("connectiondatahome", "Home"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(2, "Work", ML.GetText("connectiondatawork", "Work"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(3, "Mobile", ML.GetText("connectiondatamobile", "Mobile"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(4, "Other", ML.GetText("connectiondataotherphone", "Other"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(5, "Emergency", ML.GetText("connectiondataemergency", "Emergency"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(6, "Fax Number", ML.GetText("connectiondatafax", "Fax Number"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(7, "Work Fax", ML.GetText("connectiondataworkfax", "Work Fax"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(8, "Home Fax", ML.GetText("connectiondatahomefax", "Home Fax"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(9, "Other Fax", ML.GetText("connectiondataotherfax", "Other Fax"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(10, "Work Pager", ML.GetText("connectiondataworkpager", "Work Pager"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(11, "Other Pager", ML.GetText("connectiondataotherpager", "Other Pager"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(12, "Pager", ML.GetText("connectiondatapager", "Pager"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(13, "Callback", ML.GetText("connectiondatacallbackphone", "Callback"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(14, "Telex", ML.GetText("connectiondatatelex", "Telex"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(15, "TTY/TDD", ML.GetText("connectiondatattytdd", "TTY/TDD"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(16, "Work mobile", ML.GetText("connectiondataworkmobile", "Work mobile"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(17, "Other work phone", ML.GetText("connectiondataworkotherphone", "Other work phone"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(18, "Assistant", ML.GetText("connectiondataassistantphone", "Assistant"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(19, "Car phone", ML.GetText("connectiondatacarphone", "Car phone"), PropertyLabelType.Number, PropertyLabelKind.Preset);
            Add(20, "Radio phone", ML.GetText("connectiondataradiophone", "Radio phone"), PropertyLabelType.Number, PropertyLabelKind.Preset);

            // Ids are only unique together with the type. Id 1 here is Email while id 1 above is
            // Number, and id lookups tell them apart by requiring LabelType to equal the requested
            // type exactly.
            Add(1, "Phone", ML.GetText("connectiondataphone", "Phone"), PropertyLabelType.Email, PropertyLabelKind.Preset);
            Add(2, "Mobile", ML.GetText("connectiondatamobile", "Mobile"), PropertyLabelType.Email, PropertyLabelKind.Preset);
            Add(3, "Work Fax", ML.GetText("connectiondataworkfax", "Work Fax"), PropertyLabelType.Email, PropertyLabelKind.Preset);
            Add(4, "Home", ML.GetText("connectiondatahome", "Home"), PropertyLabelType.Email, PropertyLabelKind.Preset);

            // Address ids start at 0, and "Address" is registered twice, with ids 0 and 1. A
            // lookup by id still separates them, while GetLabels drops id 1 if its Name equals
            // that of id 0, because the two are adjacent.
            Add(0, "Address", ML.GetText("connectiondataaddress", "Address"), PropertyLabelType.Address, PropertyLabelKind.Preset);
            Add(1, "Address", ML.GetText("connectiondataaddress", "Address"), PropertyLabelType.Address, PropertyLabelKind.Preset);
            Add(2, "Work", ML.GetText("connectiondatawork", "Work"), PropertyLabelType.Address, PropertyLabelKind.Preset);
            Add(3, "Home", ML.GetText("connectiondatahome", "Home"), PropertyLabelType.Address, PropertyLabelKind.Preset);
            Add(4, "Other", ML.GetText("connectiondataother", "Other"), PropertyLabelType.Address, PropertyLabelKind.Preset);
            Add(5, "Custom", ML.GetText("connectiondatacustom", "Custom"), PropertyLabelType.Address, PropertyLabelKind.Preset);
            Add(6, "Office in Business", ML.GetText("connectiondatapob", "Office in Business"), PropertyLabelType.Address, PropertyLabelKind.Preset);
            Add(7, "Additional Home", ML.GetText("connectiondataahome", "Additional Home"), PropertyLabelType.Address, PropertyLabelKind.Preset);
            Add(8, "Additional Work", ML.GetText("connectiondataawork", "Additional Work"), PropertyLabelType.Address, PropertyLabelKind.Preset);
            
            // These are added in the order 1, 3, 2, so iteration, and with it the order of
            // GetLabels output, follows insertion order rather than id order.
            Add(1, "Name", ML.GetText("connectiondataname", "Name"), PropertyLabelType.Name, PropertyLabelKind.Preset);
            Add(3, "Mobile", ML.GetText("connectiondatamobile", "Mobile"), PropertyLabelType.Name, PropertyLabelKind.Preset);
            Add(2, "Work Fax", ML.GetText("connectiondataworkfax", "Work Fax"), PropertyLabelType.Name, PropertyLabelKind.Preset);

            Add(1, "Phone", ML.GetText("connectiondataphone", "Phone"), PropertyLabelType.Title, PropertyLabelKind.Preset);
            Add(2, "Mobile", ML.GetText("connectiondatamobile", "Mobile"), PropertyLabelType.Title, PropertyLabelKind.Preset);
            Add(3, "Work Fax", ML.GetText("connectiondataworkfax", "Work Fax"), PropertyLabelType.Title, PropertyLabelKind.Preset);

            Add(1, "Mobile", ML.GetText("connectiondatamobile", "Mobile"), PropertyLabelType.Organization, PropertyLabelKind.Preset);
            Add(2, "Work Fax", ML.GetText("connectiondataworkfax", "Work Fax"), PropertyLabelType.Organization, PropertyLabelKind.Preset);

            Add(1, "Phone", ML.GetText("connectiondataphone", "Phone"), PropertyLabelType.IdentificationName, PropertyLabelKind.Preset);
            Add(2, "Mobile", ML.GetText("connectiondatamobile", "Mobile"), PropertyLabelType.IdentificationName, PropertyLabelKind.Preset);
            Add(3, "Work Fax", ML.GetText("connectiondataworkfax", "Work Fax"), PropertyLabelType.IdentificationName, PropertyLabelKind.Preset);
        }

        /// <summary>
        /// Appends to the end of the list, so labels added after construction, such as User labels
        /// from CheckAdd, are scanned after all presets. A preset that also matches a lookup is
        /// therefore returned first. The concrete type is returned for internal callers, and the
        /// explicit interface Add wraps it.
        /// </summary>
        internal ContactPropertyLabel Add(int id, string idName, string name, PropertyLabelType ltype, PropertyLabelKind lkind)
        {
            var plabel = new ContactPropertyLabel(id, idName, name, ltype, lkind);
            Add((IContactPropertyLabel)plabel);
            return plabel;
        }
        #region IContactPropertyLabelList implementation

        IContactPropertyLabel IContactPropertyLabelList.Add(int id, string idName, string name, PropertyLabelType type, PropertyLabelKind kind)
        {
            return Add(id, idName, name, type, kind);
        }

        internal ContactPropertyLabel Add(int id, string idName, string name, PropertyLabelType type)
        {
            // This overload always registers the label as Preset kind.
            return Add(id, idName, name, type, PropertyLabelKind.Preset);
        }

        /// <summary>
        /// Returns the first label in list order whose Id equals id and whose LabelType equals type
        /// exactly, not by flags. A label registered with the ushort.MaxValue type is therefore not
        /// found here when asking for a single type. Returns null when nothing matches.
        /// </summary>
        public IContactPropertyLabel Find(int id, PropertyLabelType type)
        {
            foreach (var label in this)
            {
                if (label.Id == id)
                {
                    if (label.LabelType == type)
                    {
                        return label;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Int32.TryParse accepts a leading sign and surrounding whitespace, so text such as "-1"
        /// or " 3 " takes the id path. For example, Find("3", Number) returns the Mobile entry.
        /// </summary>
        public IContactPropertyLabel Find(string idName, PropertyLabelType type)
        {
            int id;
            // Numeric text is looked up by id with an exact type match. Any other text is looked
            // up by name among labels of All kind, using flag matching.
            if (Int32.TryParse(idName, out id))
            {
                return Find(id, type);
            }
            else
            {
                return Find(idName, type, PropertyLabelKind.All);
            }
        }

        /// <summary>
        /// Type and kind each match when they share at least one flag bit with the label, so a
        /// combined type mask finds labels of any of its types. The name comparison ignores case
        /// using the current culture. The first match in list order is returned, or null when none
        /// matches.
        /// </summary>
        public IContactPropertyLabel Find(string name, PropertyLabelType type, PropertyLabelKind kind)
        {
            foreach (var label in this)
            {
                if ((label.LabelType & type) != 0)
                    if ((label.Kind & kind) != 0)
                        if (String.Compare(name, label.LabelName, true) == 0)
                        {
                            return label;
                        }
            }
            return null;
        }

        /// <summary>
        /// Only non-empty, non-numeric text has any effect. Numeric text is taken as already
        /// resolved and returns null, as does empty or null text, and in both cases the property is
        /// left unchanged.
        /// </summary>
        public IContactPropertyLabel CheckAdd(INamedProperty nameProperty, PropertyLabelType labelType)
        {
            var id = 0;

            var name = nameProperty.Name;

            if (!String.IsNullOrEmpty(name))
            {
                if (!Int32.TryParse(name, out id))
                {
                    var plabel = Find(name, labelType, PropertyLabelKind.All);
                    if (plabel != null)
                    {
                        // The property's text is replaced by the found label's id; a match on the
                        // Number label with id 3 rewrites it to "3". A later CheckAdd on the same
                        // property then sees a number and returns null.
                        nameProperty.Name = plabel.Id.ToString();
                    }
                    else
                    {
                        // TryParse has just failed, so id is 0 here and the new User label
                        // has id 0. LabelName and Name both take the raw text from the phone.
                        plabel = Add(id, name, name, labelType, PropertyLabelKind.User);
                    }
                    // Returns the found or newly added label. The property's text is changed only
                    // when an existing label was found.
                    return plabel;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike the overload above, this one never changes its input and searches only User-kind
        /// labels. It registers new labels under the full ushort.MaxValue type with id 0 rather
        /// than under a single type. Empty, null or numeric text returns null.
        /// </summary>
        public IContactPropertyLabel CheckAdd(string name, PropertyLabelType labelType)
        {
            var id = 0;

            if (!String.IsNullOrEmpty(name))
            {
                if (!Int32.TryParse(name, out id))
                {
                    // The ushort.MaxValue mask matches any label type held in the low 16 bits, and
                    // only labels of User kind are searched.
                    var plabel = Find(name, (PropertyLabelType)ushort.MaxValue, PropertyLabelKind.User);
                    if (plabel == null)
                    {
                        // Because the stored type has every low bit set, GetLabels for any type
                        // within those bits also returns this label, while Find by id with a
                        // single type skips it.
                        plabel = Add(id, name, name, (PropertyLabelType)ushort.MaxValue, PropertyLabelKind.User);
                    }
                    return plabel;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the same way as Find by id, with an exact type and the first entry in list order
        /// winning, but returns the label's Name. When nothing matches it returns String.Empty
        /// rather than null, so a caller cannot tell a missing label from one whose Name is empty.
        /// </summary>
        public string GetLabelName(int id, PropertyLabelType type)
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
            return String.Empty;
        }

        /// <summary>
        /// Only numeric text is resolved. Non-numeric text returns String.Empty without a name
        /// lookup, unlike Find(string, PropertyLabelType).
        /// </summary>
        public string GetLabelName(string idName, PropertyLabelType type)
        {
            int id;
            if (Int32.TryParse(idName, out id))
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
            }
            return String.Empty;
        }

        /// <summary>
        /// Keeps labels whose LabelType contains every bit of type, so a type of 0 matches every
        /// label. A label is skipped when its Name equals that of the last label kept, so only
        /// adjacent repeats collapse. Because lastName starts empty, a first matching label with an
        /// empty Name is skipped as well.
        /// </summary>
        public IContactPropertyLabel[] GetLabels(PropertyLabelType type)
        {
            var labelList = new List<IContactPropertyLabel>();
            var lastName = String.Empty;
            foreach (var label in this)
            {
                if (((label.LabelType & type) == type) && label.Name != lastName)
                {
                    lastName = label.Name;
                    labelList.Add(label);
                }
            }
            return labelList.ToArray();
        }

        /// <summary>
        /// Read-only access for interface callers. An index outside 0 to Count-1 throws
        /// ArgumentOutOfRangeException from List&lt;T&gt;.
        /// </summary>
        IContactPropertyLabel IContactPropertyLabelList.this[int index]
        {
            get
            {
                return this[index];
            }
        }
        #endregion
    }
}
