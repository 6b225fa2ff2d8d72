/*
 * A contact's list of instant-messaging entries. It takes adds by label and value from the
 * normal-list base and renames ids after a save.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            IMPropertyList :
            NormalPropertyListBase<IMProperty, IContactIMProperty>, IContactIMPropertyList, IIdRemapper
        {
            #region Constructors

            public IMPropertyList()
            {
            }

            public IMPropertyList(IEnumerable<IContactIMProperty> items)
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
                IMProperty property = FindById(oldId);
                if (property != null)
                {
                    property.Id = newId;
                }
            }

            /// <summary>
            /// The explicit interface member forwards to the base Add that takes a label and a
            /// value.
            /// </summary>
            IContactIMProperty IContactNormalPropertyList<IContactIMProperty>.Add(string name, string value)
            {
                return Add(name, value);
            }

            /// <summary>
            /// The label id's decimal text becomes the name. For example, 2 becomes "2".
            /// </summary>
            IContactIMProperty IContactNormalPropertyList<IContactIMProperty>.Add(int labelId, string value)
            {
                return Add(labelId, value);
            }

            #endregion
        }

        #endregion
    }
}
