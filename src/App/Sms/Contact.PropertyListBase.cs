/*
 * The common base of a contact's property lists. It creates blank entries, finds entries by Id,
 * and exposes both through the IContactPropertyList interface. Only the constructors that take a
 * Contact fill the contact field. The constructors that take a list of items clone each incoming
 * entry, so the new list and its source don't share entry objects.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal partial class PropertyListBase<TItem, TProperty> :
            DataItemList<TItem, TProperty>, IContactPropertyList<TProperty>
            where TItem : class, IDataItem, TProperty, new()
            where TProperty : class, IContactProperty
        {
            #region Fields

            /// <summary>
            /// The owning contact. It is null unless a contact-taking constructor ran, and in this
            /// document only the group list uses those constructors.
            /// </summary>
            protected Contact contact;

            #endregion

            #region Constructors

            public PropertyListBase()
            {
            }

            public PropertyListBase(Contact contact)
            {
                this.contact = contact;
            }

            /// <summary>
            /// A copy of another list: each entry is cloned.
            /// </summary>
            public PropertyListBase(IEnumerable<TProperty> items)
            {
                foreach (TProperty item in items)
                {
                    // Entries are cloned and inserted with ListAdd, not with Add. The cast works
                    // because each property type's Clone returns an object of its own type.
                    ListAdd((TItem)item.Clone());
                }
            }

            public PropertyListBase(Contact contact,
                IEnumerable<TProperty> items) : this(items)
            {
                // The cloning constructor runs first. The owner is stored afterwards.
                this.contact = contact;
            }

            #endregion

            #region Methods

            public virtual TItem Add()
            {
                // Creates a blank entry with the parameterless constructor, adds it, and returns
                // the concrete type so that callers can reach its record.
                var item = new TItem();
                Add(item);
                return item;
            }

            TProperty IContactPropertyList<TProperty>.Add()
            {
                return Add();
            }

            /// <summary>
            /// Scans the list in order and returns the first entry with the given Id, or null. Ids
            /// are not checked for uniqueness.
            /// </summary>
            public TItem FindById(int id)
            {
                foreach (TItem item in this)
                {
                    if (item.Id == id)
                    {
                        return item;
                    }
                }
                return null;
            }

            TProperty IContactPropertyList<TProperty>.Find(int id)
            {
                return FindById(id);
            }

            void IContactPropertyList<TProperty>.RejectChanges()
            {
                // The interface's RejectChanges forwards to the list base's own rollback.
                base.RejectChanges();
            }

            #endregion
        }

        #endregion
    }
}
