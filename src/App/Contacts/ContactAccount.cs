/*
 * Holds one contact account's id, name, type, kind, add permission and description as settable
 * values behind IContactAccount, with Clone giving a shallow copy.
 */
using System;
using ZALRELIN.Device;

namespace App.Contacts
{
	class ContactAccount : ZALRELIN.Device.IContactAccount

	{
		protected string name;
		protected string type;
		protected int sortOrder;
		private int id;
		private AccountKind kind;
		private bool canAdd;
		private string description;



		/// <summary>
		/// Leaves every field at its default, so CanAdd is false and Id is 0 until set.
		/// </summary>
		public ContactAccount()
		{

		}
		public ContactAccount(int id, string name, string type, AccountKind kind)
		{
			this.id = id;
			this.name = name;
			this.type = type;
			this.kind = kind;
			// Accounts built with full details allow adding; the empty constructor does not.
			canAdd = true;
		}

		/// <summary>
		/// MemberwiseClone copies each field shallowly, including the protected ones a subclass may
		/// use.
		/// </summary>
		public virtual object Clone()
		{
			return this.MemberwiseClone();
		}
		#region IContactAccount Members

		public int Id
		{
			get { return id; }
			set { id = value; }
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Type
		{
			get { return type; }
			set { type = value; }
		}


		public AccountKind Kind
		{
			get { return kind; }
			set { kind = value; }
		}

		/// <summary>
		/// Read-only here; no shown code sets sortOrder, so it stays 0 unless a subclass assigns
		/// the protected field.
		/// </summary>
		public int SortOrder
		{
			get { return sortOrder; }
		}

		public bool CanAdd
		{
			get { return canAdd; }
			set { canAdd = value; }
		}

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
        #endregion
    }
}
