/*
 * A contact's list of labelled text entries. Contact keeps one of these lists for each of phone
 * numbers, e-mail addresses, websites and SIP addresses, and their entries are TextProperty
 * objects. Ids are renamed after a save as in the other lists.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            NormalPropertyList :
            NormalPropertyListBase<TextProperty, IContactNormalProperty>,
            IContactNormalPropertyList, IIdRemapper
        {
            #region Constructors

            public NormalPropertyList()
            {
            }

            public NormalPropertyList(IEnumerable<IContactNormalProperty> items)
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
                TextProperty property = FindById(oldId);
                if (property != null)
                {
                    property.Id = newId;
                }
            }

            /// <summary>
            /// The interface versions forward to the base Add overloads that take a label and a
            /// value.
            /// </summary>
            IContactNormalProperty IContactNormalPropertyList<IContactNormalProperty>.Add(string name, string value)
            {
                return Add(name, value);
            }

            IContactNormalProperty IContactNormalPropertyList<IContactNormalProperty>.Add(int labelId, string value)
            {
                return Add(labelId, value);
            }

            #endregion
        }

        #endregion
    }
}
