/*
 * Holds one contact account's name, type, kind, add permission and sort order in plain fields,
 * filled by the constructor, by the setters or by copying from another IContactAccount through
 * Assign. Clone returns a shallow copy of all five fields.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace App.Backup.Internal
{
    internal class ContactAccount : IContactAccount, IMobileAssignable
    {
        protected string name;
        protected string type;
        protected int sortOrder;
        protected AccountKind kind;
        protected bool canAdd;
        public ContactAccount()
        {
        }
        public ContactAccount(string name, string type, AccountKind kind, bool canAdd)
        {
            this.name = name;
            this.type = type;
            this.kind = kind;
            this.canAdd = canAdd;
        }

        /// <summary>
        /// Copies name, type, kind and the add flag only when src is an IContactAccount; any other
        /// object, or null, leaves this account unchanged. Sort order is never copied.
        /// </summary>
        public void Assign(object src)
        {
            IContactAccount account = src as IContactAccount;
            if (null != account)
            {
                name = account.Name;
                type = account.Type;
                kind = account.Kind;
                canAdd = account.CanAdd;
            }
        }
        public virtual object Clone()
        {
            // MemberwiseClone copies each field, so the copy refers to the same string instances
            // as the source.
            ContactAccount copy = (ContactAccount)MemberwiseClone();
            return copy;
        }

        public string Name { get { return name; } set { name = value; } }
        public string Type { get { return type; } set { type = value; } }
        public AccountKind Kind { get { return kind; } set { kind = value; } }
        public int SortOrder { get { return sortOrder; } set { sortOrder = value; } }
        public bool CanAdd { get { return canAdd; } set { canAdd = value; } }
    }
}
