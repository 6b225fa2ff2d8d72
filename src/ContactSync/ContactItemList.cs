/*
 * Provides the list types a contact uses for its multi-valued fields, built on DataItemList and
 * typed both by their concrete item class and by the interface they hand out. PropertyListBase
 * creates items with the parameterless constructor, NamedPropertyListBase adds adding and finding
 * by label name, and ValuedPropertyListBase adds name-plus-value adding for the normal and IM
 * lists. Numeric labels are turned into their decimal string and stored as the name, so label 3
 * and the name "3" are the same label. Several lists also offer SetItemId to renumber an item
 * found by its current id.
 */
using System;
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync
{
    internal partial class Contact
    {
        internal partial class PropertyListBase<T, TItem> : DataItemList<T, TItem>, IContactPropertyList<TItem>
            where T : class, IDataItem, TItem, new()
            where TItem : class, IContactProperty
        {
            /// <summary>
            /// Set only by the owner-taking constructor, which only GroupPropertyList calls; in
            /// every other list it stays null.
            /// </summary>
            protected Contact Owner;

            public PropertyListBase()
            {
            }

            public PropertyListBase(Contact owner)
                : this()
            {
                this.Owner = owner;
            }

            /// <summary>
            /// Calls Add(item) virtually, so a list that overrides Add(T), as GroupPropertyList
            /// does, also handles items created here.
            /// </summary>
            public virtual T Add()
            {
                T item = new T();
                Add(item);
                return item;
            }

            TItem IContactPropertyList<TItem>.Add()
            {
                return Add();
            }

            TItem IContactPropertyList<TItem>.Find(int id)
            {
                // If FindById gives null, the cast passes it through as null.
                return (TItem)FindById(id);
            }

            void IContactPropertyList<TItem>.RejectChanges()
            {
                base.RejectChanges();
            }
        }

        internal class GroupPropertyList : PropertyListBase<GroupProperty, IContactGroupProperty>, IContactGroupPropertyList
        {
            public GroupPropertyList(Contact owner)
                        : base(owner)
            {
            }

            public override void Add(GroupProperty item)
            {
                // Every item added through this path, including those made by the parameterless
                // Add(), gets this list's contact as its owner.
                item.Owner = Owner;
                base.Add(item);
            }

            public IContactGroupProperty Add(int groupid)
            {
                GroupProperty item = new GroupProperty(Owner);
                item.GroupId = groupid;
                // Calls base.Add directly because the GroupProperty(Contact) constructor has
                // already set the owner; this method does no duplicate check, so Contains can be
                // used first.
                base.Add(item);
                return item;
            }

            public bool Contains(int groupid)
            {
                // Linear scan that returns true at the first entry with a matching GroupId.
                foreach (GroupProperty group in this)
                    if (group.GroupId == groupid)
                        return true;
                return false;
            }
        }

        internal class NamedPropertyListBase<T, TItem> : PropertyListBase<T, TItem>, INamedPropertyList<TItem>
            where T : class, TItem, new()
            where TItem : class, INamedProperty
        {
            public TItem AddByLabel(int labelId)
            {
                // Label ids become names through ToString; for example, label 2 gives the name
                // "2", so FindByName("2") finds the entry later.
                return Add(labelId.ToString());
            }

            public TItem Add(string name)
            {
                // The name is assigned after the item is already in the list, through its TItem
                // interface.
                TItem item = base.Add();
                item.Name = name;
                return item;
            }

            public TItem FindByName(string name)
            {
                // String == compares ordinally, so the match is exact and case-sensitive; the
                // first match wins, and null is returned when none match.
                foreach (TItem property in this)
                    if (property.Name == name)
                        return property;
                return null;
            }

            #region INamedPropertyList<TItem> 成员

            TItem INamedPropertyList<TItem>.Add(string name)
            {
                return Add(name);
            }

            TItem INamedPropertyList<TItem>.Add(int labelId)
            {
                return AddByLabel(labelId);
            }

            #endregion
        }

        internal class ValuedPropertyListBase<T, TItem> : NamedPropertyListBase<T, TItem>
            where T : class, TItem, new()
            where TItem : class, IContactNormalProperty
        {
            public TItem AddWithValue(string name, string value)
            {
                // Name and Value are both set after the item has been added to the list.
                TItem property = Add(name);
                property.Value = value;
                return property;
            }

            public TItem AddWithValueById(int labelId, string value)
            {
                return AddWithValue(labelId.ToString(), value);
            }
        }

        internal class NormalPropertyList : ValuedPropertyListBase<NormalProperty, IContactNormalProperty>, IContactNormalPropertyList, IContactNormalPropertyList<IContactNormalProperty>
        {
            IContactNormalProperty IContactNormalPropertyList<IContactNormalProperty>.Add(string name, string value)
            {
                return AddWithValue(name, value);
            }

            IContactNormalProperty IContactNormalPropertyList<IContactNormalProperty>.Add(int labelId, string value)
            {
                return AddWithValueById(labelId, value);
            }
        }

        internal class IMPropertyList : ValuedPropertyListBase<IMProperty, IContactIMProperty>, IContactIMPropertyList, IContactNormalPropertyList<IContactIMProperty>
        { 
            public void SetItemId(int id, int newId)
            {
                // Renumbers the item that currently holds id, and does nothing when FindById
                // returns null.
                IMProperty property = FindById(id);
                if (property != null)
                    property.Id = newId;
            }

            IContactIMProperty IContactNormalPropertyList<IContactIMProperty>.Add(string name, string value)
            {
                return AddWithValue(name, value);
            }

            IContactIMProperty IContactNormalPropertyList<IContactIMProperty>.Add(int labelId, string value)
            {
                return AddWithValueById(labelId, value);
            }
        }

        internal class AddressPropertyList : NamedPropertyListBase<AddressProperty, IAddressProperty>, IContactAddressPropertyList
        {
            public void SetItemId(int id, int newId)
            {
                AddressProperty property = FindById(id);
                if (property != null)
                    property.Id = newId;
            }
        }

        internal class StringPropertyList : PropertyListBase<StringProperty, IContactStringProperty>, IContactStringPropertyList
        {
            public IContactStringProperty Add(string value)
            {
                // Unlike the parameterless Add(), this builds the item with its value already in
                // the record before it is added.
                StringProperty item = new StringProperty(value);
                base.Add(item);
                return item;
            }

            public void SetItemId(int id, int newId)
            {
                StringProperty item = FindById(id);
                if (item != null)
                    item.Id = newId;
            }
        }

        internal class OrganizationPropertyList : NamedPropertyListBase<OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList
        {
            public IOrganizationProperty Add(string name, string company, string title)
            {
                // Built with its label, company and title already set before it is added, instead
                // of going through Add(name).
                OrganizationProperty item = new OrganizationProperty(name, company, title);
                base.Add(item);
                return item;
            }

            public IOrganizationProperty Add(int labelId, string company, string title)
            {
                return Add(labelId.ToString(), company, title);
            }

            public void SetItemId(int id, int newId)
            {
                OrganizationProperty property = FindById(id);
                if (property != null)
                    property.Id = newId;
            }
        }

        internal class DatePropertyList : NamedPropertyListBase<DateProperty, IContactDateProperty>, IContactDatePropertyList
        {
            public IContactDateProperty Add(string name, DateTime value)
            {
                // The date passes through DateTimeConverter inside the DateProperty constructor
                // before the item is added.
                IContactDateProperty item = new DateProperty(name, value);
                base.Add(item);
                return item;
            }

            public IContactDateProperty Add(int labelId, DateTime value)
            {
                // The numeric label becomes its decimal string, as in AddByLabel.
                return Add(labelId.ToString(), value);
            }

            public void SetItemId(int id, int newId)
            {
                DateProperty property = FindById(id);
                if (property != null)
                    property.Id = newId;
            }
        }
    }
}
