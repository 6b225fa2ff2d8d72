/*
 * A contact's list of unlabelled text entries. Contact keeps one such list for nicknames and one
 * for notes. It adds entries by value alone and renames ids after a save.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            StringPropertyList :
            PropertyListBase<StringProperty, IContactStringProperty>, IContactStringPropertyList,
            IIdRemapper
        {
            #region Constructors

            public StringPropertyList()
            {
            }

            public StringPropertyList(IEnumerable<IContactStringProperty> items)
                : base(items)
            {
            }

            #endregion

            #region Methods

            public IContactStringProperty Add(string value)
            {
                // The entry is built with its value and then added. The returned object is the one
                // in the list.
                var property =
                    new StringProperty(value);
                Add(property);
                return property;
            }

            /// <summary>
            /// Gives newId to the first entry whose Id equals oldId. When no entry matches, nothing
            /// changes.
            /// </summary>
            public void RemapId(int oldId, int newId)
            {
                StringProperty property = FindById(oldId);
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
