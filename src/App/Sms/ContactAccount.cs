/*
 * Wraps one account node from a contact account response as an IContactAccount, copying its name,
 * type and sync value and classifying it as Special when the name contains an embedded marker
 * string, otherwise Normal.
 */
namespace App.Sms {
	using System;
	using ZALRELIN.Device.Android.Protocols.Packets;
	using ZALRELIN.Device;
	
	internal class ContactAccount : ZALRELIN.Device.IContactAccount {
		
		// Private member data
		protected string name;
		protected string type;
		protected int sync;
		protected AccountKind kind;


		public ContactAccount(ContactAccountResponse.AccountNode node) {
			
			name = node.name;
			type = node.type;

			// A null or empty name skips the substring check and is classed as Normal.
			if (!string.IsNullOrEmpty(node.name) && node.name.Contains(EmbeddedStrings.DecodeString(1786)))
				kind = AccountKind.Special;
			else
				kind = AccountKind.Normal;	

			sync = node.sync;
		}

		public virtual object Clone()
		{
			// MemberwiseClone makes a shallow copy that keeps the kind and sync value.
			var copy = (ContactAccount) MemberwiseClone();
		return copy;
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

		public int Sync
		{
			get { return sync; }
		}

		public AccountKind Kind
		{
			get { return kind; }	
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
	}	
}
