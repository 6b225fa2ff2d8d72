using System;
using ZALRELIN.Device;

namespace App.Contacts
{
	/// <summary>
	/// A contact account; a new one through the full constructor allows adding contacts.
	/// </summary>
	class ContactAccount : ZALRELIN.Device.IContactAccount

	{
		protected string name;
		protected string type;
		protected int sortOrder;
		private int g_ContactAccountId;
		private AccountKind g_Kind;
		private bool g_CanAdd;
		private string g_dataSource;



		/// <summary>
		/// Leaves every field at its default, so CanAdd is false and the id is 0.
		/// </summary>
		public ContactAccount()
		{

		}
		public ContactAccount(int ContactAccountId, string strName, string strType, AccountKind Kind)
		{
			g_ContactAccountId = ContactAccountId;
			name = strName;
			type = strType;
			g_Kind = Kind;
			g_CanAdd = true;
		}

		public virtual object Clone()
		{
			// A shallow copy, so the copy shares the same string instances.
			ContactAccount C =  (ContactAccount)this.MemberwiseClone();
			return C;
		}
		#region IContactAccount Members

		public int Id
		{
			get { return g_ContactAccountId; }
			set { g_ContactAccountId = value; }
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
			get { return g_Kind; }
			set { g_Kind = value; }
		}

		/// <summary>
		/// Read-only and never set here, so it stays 0 unless a subclass assigns it.
		/// </summary>
		public int SortOrder
		{
			get { return sortOrder; }
		}

		public bool CanAdd
		{
			get { return g_CanAdd; }
			set { g_CanAdd = value; }
		}

        public string Description
        {
            get
            {
                return g_dataSource;
            }
            set
            {
                g_dataSource = value;
            }
        }
        #endregion
    }
}
