/*
 * Holds an account's title, type, kind and revision in protected fields behind the IContactAccount
 * properties. Clone copies the object field by field, so subclasses can rely on it without
 * overriding.
 */
using System;
using ZALRELIN.Device;

namespace Contacts
{
    class AccountBase : IContactAccount
    {
        protected string accountTitle;
        protected string accountType;
        protected int revision;
        protected AccountKind kind;

        public AccountBase()
        {
        }

        /// <summary>
        /// MemberwiseClone builds the copy with the runtime type of this object, so a subclass gets
        /// an instance of itself back. Reference fields are shared with the original rather than
        /// copied.
        /// </summary>
        public virtual object Clone()
        {
            AccountBase account = (AccountBase)this.MemberwiseClone();
            return account;
        }

        #region IContactAccount Members

        public string Name
        {
            get
            {
                return this.accountTitle;
            }
            set
            {
                this.accountTitle = value;
            }
        }

        public string Type
        {
            get
            {
                return this.accountType;
            }
            set
            {
                this.accountType = value;
            }
        }

        public AccountKind Kind
        {
            get
            {
                return this.kind;
            }
            set
            {
                this.kind = value;
            }
        }

        /// <summary>
        /// There is no setter, so outside code can only read the revision. Only a subclass can
        /// change it, through the protected revision field.
        /// </summary>
        public int Revision
        {
            get
            {
                return this.revision;
            }
        }

        public bool CanAdd
        {
            get
            {				
                return true;
            }
            set
            {
            }
        }
        #endregion
    }
}
