/*
 * A contact's list of organization entries. It takes lookup by label from the named base, has adds
 * that set label, company and title together, and renames ids after a save.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            OrganizationPropertyList :
            NamedPropertyListBase<OrganizationProperty, IOrganizationProperty>, IContactOrganizationPropertyList,
            IIdRemapper
        {
            #region Constructors

            public OrganizationPropertyList()
            {
            }

            public OrganizationPropertyList(IEnumerable<IOrganizationProperty> items)
                : base(items)
            {
            }

            #endregion

            #region Methods

            public IOrganizationProperty Add(string name, string company, string title)
            {
                // The entry is built with its three fields first and then added, so the returned
                // object is the one now in the list.
                var organization =
                    new OrganizationProperty(name, company, title);
                Add(organization);
                return organization;
            }

            public IOrganizationProperty Add(int labelId, string company, string title)
            {
                // The label id's decimal text becomes the name. For example, 4 becomes "4".
                return Add(labelId.ToString(), company, title);
            }

            /// <summary>
            /// Gives newId to the first entry whose Id equals oldId. When no entry matches, nothing
            /// changes.
            /// </summary>
            public void RemapId(int oldId, int newId)
            {
                OrganizationProperty property = FindById(oldId);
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
