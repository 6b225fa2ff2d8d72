/*
 * Holds one contact account's name, type, kind, list position and add permission as plain fields
 * that can be read and set, and copies them from another account or by shallow clone.
 */
using System;
using ZALRELIN.Device;

namespace MobileSync {
	class ContactAccount : IContactAccount, IMobileAssignable {
		protected string name;
		protected string type;
		protected int position;
		protected AccountKind kind;
		protected bool canAdd;

		public ContactAccount() {
		}

		public ContactAccount( string name, string type, AccountKind kind, bool canAdd ) {
			this.name = name;
			this.type = type;
			this.kind = kind;
			this.canAdd = canAdd;
		}

		#region IMobileAssignable members
		public void Assign( object src ) {
			// A source that is not an IContactAccount leaves this instance unchanged; Position is
			// not copied, so an assigned account keeps its own position.
			IContactAccount srcValue = src as IContactAccount;
			if ( srcValue != null ) {
				name = srcValue.Name;
				type = srcValue.Type;
				kind = srcValue.Kind;
				canAdd = srcValue.CanAdd;
			}
		}

		public virtual object Clone() {
			// MemberwiseClone copies every field, Position included, unlike Assign.
			return MemberwiseClone();
		}

		#endregion

		#region IContactAccount members
		public string Name { get{ return name; } set{ name = value; } }
		public string Type { get{ return type; } set{ type = value; } }
		public AccountKind Kind { get{ return kind; } set{ kind = value; } }
		public int Position { get{ return position; } set{ position = value; } }
		public bool CanAdd { get{ return canAdd; } set{ canAdd = value; } }
		#endregion
	}
}
