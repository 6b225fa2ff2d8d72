using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync
{
	/// <summary>
	/// Presents the accounts that the contacts belong to as an account list: a load gathers each
	/// distinct account name and type of the manager's contacts once, in the contacts' order.
	/// </summary>
	internal class ContactAccountAdapter : SyncListBase<ContactAccountAdapter.Account, IContactAccount>, IContactAccountList
	{
		internal class Account : SyncDataItem<ContactAccountRecord>, IContactAccount
		{
			public Account(ContactAccountRecord record)
			{
				Record = record;
			}

			public string Name
			{
				get { return Record.Name; }
			}

			public string Type
			{
				get { return Record.Type; }
			}

			public AccountKind Kind
			{
				get { return Record.Kind; }
			}

			public bool CanAdd
			{
				get { return Record.CanAdd; }
			}
		}

		private ContactManager manager;

		public ContactAccountAdapter(ContactManager manager)
		{
			this.manager = manager;
		}

		protected override bool ExecuteLoad(AsyncTask task, object userState)
		{
			ListClear();
			foreach (IContact contact in manager.Contacts)
			{
				IAccount account = (IAccount)contact;
				if (!string.IsNullOrEmpty(account.AccountName) && Find(account.AccountName, account.AccountType) == null)
				{
					ListAdd(NewAccount(account.AccountName, account.AccountType));
				}
			}
			AcceptChanges();
			return true;
		}

		/// <summary>
		/// Accounts are not written back: they follow the contacts.
		/// </summary>
		protected override bool ExecuteSync(AsyncTask task, object userState)
		{
			return true;
		}

		private static Account NewAccount(string name, string type)
		{
			return new Account(new ContactAccountRecord { Name = name, Type = type, Kind = AccountKind.Phone, CanAdd = true });
		}

		private IContactAccount Find(string name, string type)
		{
			foreach (IContactAccount account in (System.Collections.Generic.IEnumerable<IContactAccount>)this)
			{
				if (account.Name == name && account.Type == type)
				{
					return account;
				}
			}
			return null;
		}

		public IContactAccount Find(string accountName)
		{
			foreach (IContactAccount account in (System.Collections.Generic.IEnumerable<IContactAccount>)this)
			{
				if (account.Name == accountName)
				{
					return account;
				}
			}
			return null;
		}

		public IContactAccount Add()
		{
			return Add(string.Empty);
		}

		public IContactAccount Add(string name)
		{
			Account account = NewAccount(name, name);
			base.Add(account);
			return account;
		}

		public override MobileSyncSupports SyncSupports
		{
			get { return MobileSyncSupports.Read; }
		}
	}
}
