/*
 * A contact's list of date entries. Its Add overloads build a DateProperty from a label and a date
 * and put it in the list through the base Add. Ids are renamed after a save in the same way as in
 * the other property lists.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            DatePropertyList :
            NamedPropertyListBase<DateProperty, IContactDateProperty>, IContactDatePropertyList,
            IIdRemapper
        {
            #region Constructors

            public DatePropertyList()
            {
            }

            public DatePropertyList(IEnumerable<IContactDateProperty> items)
                : base(items)
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// The entry is built first and then added, so the caller gets back the same object
            /// that now sits in the list.
            /// </summary>
            public IContactDateProperty Add(string name, DateTime value)
            {
                IContactDateProperty date = new DateProperty(name, value);
                Add(date);
                return date;
            }

            /// <summary>
            /// A numeric label is stored as its decimal text. For example, label 3 becomes the name
            /// "3".
            /// </summary>
            public IContactDateProperty Add(int labelId, DateTime value)
            {
                return Add(labelId.ToString(), value);
            }

            /// <summary>
            /// Gives newId to the first entry whose Id equals oldId. When no entry has that id,
            /// nothing changes.
            /// </summary>
            public void RemapId(int oldId, int newId)
            {
                DateProperty property = FindById(oldId);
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
