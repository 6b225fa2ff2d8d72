/*
 * Extends the named list with adds that set both a label and a text value, for property types that
 * expose a Value.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace App.Sms
{
    internal partial class Contact
    {
        #region Nested types

        internal class
            NormalPropertyListBase<TItem, TProperty> :
            NamedPropertyListBase
            <TItem, TProperty>
            where TItem : class, TProperty, new()
            where TProperty : class, IContactNormalProperty
        {
            #region Constructors

            public NormalPropertyListBase()
            {
            }

            public NormalPropertyListBase(IEnumerable<TProperty> items)
                : base(items)
            {
            }

            #endregion

            #region Methods

            public TProperty Add(string name, 
                string value)
            {
                // Goes through Add(name), which adds a blank entry and names it, then sets the
                // value. For example, Add("home", "123") gives an entry named "home" with the
                // value "123".
                var added = Add(name);
                var property = added;
                property.Value = value;
                return property;
            }

            public TProperty Add(int labelId, 
                string value)
            {
                // The label id's decimal text becomes the name, as in the named base.
                return Add(labelId.ToString(), value);
            }

            #endregion
        }

        #endregion
    }
}
