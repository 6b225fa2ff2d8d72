/*
 * A contact's list of group links. Unlike the other property lists, it is built with the owning
 * contact. The base keeps that contact in its contact field, and Add hands it to each new
 * GroupProperty so the link can resolve its group name. Ids are renamed after a save like in the
 * other lists.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            GroupPropertyList :
            PropertyListBase<GroupProperty, IContactGroupProperty>,
            IContactGroupPropertyList, IIdRemapper
        {
            #region Constructors

            public GroupPropertyList(Contact contact)
                : base(
                    contact)
            {
            }

            public GroupPropertyList(Contact contact,
                IEnumerable<IContactGroupProperty> items)
                : base(contact, items)
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// Creates a link to groupid and adds it. A group that is already linked gets a second
            /// link, so call Contains first if duplicates matter.
            /// </summary>
            public IContactGroupProperty Add(int groupid)
            {
                IContactGroupProperty group =
                    new GroupProperty(contact, groupid);
                Add(group);
                return group;
            }

            /// <summary>
            /// Matches on GroupId, the linked group, not on the link's own Id. It returns true at
            /// the first match and false when the list is empty.
            /// </summary>
            public bool Contains(int groupid)
            {
                using (var enumerator = ((IEnumerable<IContactGroupProperty>)this).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var current = (GroupProperty)enumerator.Current;
                        if (current.GroupId == groupid)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Gives newId to the first link whose Id equals oldId. When no link has that id,
            /// nothing changes.
            /// </summary>
            public void RemapId(int oldId, int newId)
            {
                GroupProperty property = FindById(oldId);
                if (property != null)
                {
                    property.Id = newId;
                }
            }

            #endregion
        }

        #endregion
    }
}
