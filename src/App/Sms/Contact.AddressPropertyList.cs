/*
 * A contact's list of address entries. It adds name lookup and name-based adds from the named
 * base, and it can rename an entry's id when the device reports a new one after a save.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            AddressPropertyList :
            NamedPropertyListBase<AddressProperty, IAddressProperty>, IContactAddressPropertyList,
            IIdRemapper
        {
            #region Constructors

            public AddressPropertyList()
            {
            }

            public AddressPropertyList(IEnumerable<IAddressProperty> items)
                : base(items)
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// Gives newId to the first entry whose Id equals oldId. When no entry matches, nothing
            /// changes.
            /// </summary>
            public void RemapId(int oldId, int newId)
            {
                AddressProperty property = FindById(oldId);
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
