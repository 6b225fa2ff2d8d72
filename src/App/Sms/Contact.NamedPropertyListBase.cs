/*
 * The base for lists whose entries carry a label. It adds lookup by label and creation of a
 * labelled blank entry to the property list base.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            NamedPropertyListBase<TItem, TProperty> :
            PropertyListBase
            <TItem, TProperty>,
            INamedPropertyList<TProperty>
            where TItem : class, TProperty, new()
            where TProperty : class, INamedProperty
        {
            #region Constructors

            public NamedPropertyListBase()
            {
            }

            public NamedPropertyListBase(IEnumerable<TProperty> items)
                : base(items)
            {
            }

            #endregion

            #region Methods

            /// <summary>
            /// Scans the list in order and returns the first entry whose Name equals name. The
            /// comparison is ordinal and case-sensitive, so "Home" doesn't match "home". It returns
            /// null when nothing matches. A null name matches an entry whose Name is null.
            /// </summary>
            public TProperty FindByName(string name)
            {
                using (var enumerator = ((IEnumerable<TProperty>)this).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        var current = (TItem)enumerator.Current;
                        string currentName = current.Name;
                        if (currentName == name)
                        {
                            return current;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Creates and adds a blank entry through the base Add, then sets its name. The entry
            /// is already in the list when it receives its name.
            /// </summary>
            public TProperty Add(string name)
            {
                var item = Add();
                item.Name = name;
                return item;
            }

            /// <summary>
            /// Label ids become names as decimal text. For example, 5 becomes "5".
            /// </summary>
            public TProperty Add(int labelId)
            {
                return Add(labelId.ToString());
            }

            /// <summary>
            /// The interface versions forward to the public overloads above.
            /// </summary>
            TProperty INamedPropertyList<TProperty>.Add(string name)
            {
                return Add(name);
            }

            TProperty INamedPropertyList<TProperty>.Add(int labelId)
            {
                return Add(labelId);
            }

            #endregion
        }

        #endregion
    }
}
