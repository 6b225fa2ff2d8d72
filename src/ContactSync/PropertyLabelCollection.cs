/*
 * Builds a fixed catalogue of contact property labels and looks them up by id or name within a
 * label type. The constructor registers every preset through AddLabel, which forwards to Add with
 * PropertyLabelKind.Preset. Add wraps the arguments in a ContactPropertyLabel and appends it to
 * the inherited collection. Ids repeat across types, so each lookup pairs an id or name with a
 * type. Find by id needs an exact type match, while FindByName and GetLabels test the type as a
 * bit mask, and the string Find picks between the two by whether the text parses as an integer.
 */
using System;
using System.Collections.Generic;
using DORLAVIO.Localization;
using ZALRELIN.Device;

namespace ContactSync
{
	class PropertyLabelCollection : SyncedItemCollection<IContactPropertyLabel>, IContactPropertyLabelList
	{
		private const string LabelsFileName = "Labels.list";

		private ContactManager contactManager;

		#region constructor

		public PropertyLabelCollection(ContactManager contactManager)
		{
			this.contactManager = contactManager;

			#region Phone标签

			// type Phone

			AddLabel(1, "Mobile", ML.GetText(0, "Mobile"), PropertyLabelType.Number);
			// Two Number labels share id 2, so Find(2, Number) returns whichever the enumeration
			// reaches first, while name lookups still tell them apart.
			AddLabel(2, "Work", ML.GetText(1, "Work"), PropertyLabelType.Number);
			AddLabel(2, "MobileWork", ML.GetText(1, "MobileWork"), PropertyLabelType.Number);

			AddLabel(3, "MobileHome",
				ML.GetText(2, "MobileHome"), PropertyLabelType.Number);
			AddLabel(4, "MobileSpouse",
				ML.GetText(3, "MobileSpouse"), PropertyLabelType.Number);
			AddLabel(5, "MobileFriend",
				ML.GetText(4, "MobileFriend"), PropertyLabelType.Number);
			AddLabel(6, "MobileOthers",
				ML.GetText(5, "MobileOthers"), PropertyLabelType.Number);
			AddLabel(7, "MobileNormal",
				ML.GetText(6, "MobileNormal"), PropertyLabelType.Number);

			#endregion

			AddLabel(8, "Internet", ML.GetText(7, "Internet"), PropertyLabelType.Number);
			AddLabel(9, "Email1", ML.GetText(8, "Email1"), PropertyLabelType.Number);
			AddLabel(10, "InternetHome", ML.GetText(9, "InternetHome"), PropertyLabelType.Number);
			AddLabel(11, "InternetWork", ML.GetText(10, "InternetWork"), PropertyLabelType.Number);
			AddLabel(12, "InternetMobile", ML.GetText(11, "InternetMobile"), PropertyLabelType.Number);
			AddLabel(13, "InternetSpouse", ML.GetText(12, "InternetSpouse"), PropertyLabelType.Number);
			AddLabel(14, "InternetFriend", ML.GetText(13, "InternetFriend"), PropertyLabelType.Number);
			AddLabel(15, "InternetEntertainment", ML.GetText(14, "InternetEntertainment"), PropertyLabelType.Number);
			AddLabel(16, "InternetOthers", ML.GetText(15, "InternetOthers"), PropertyLabelType.Number);
			AddLabel(17, "InternetNormal", ML.GetText(16, "InternetNormal"), PropertyLabelType.Number);

			AddLabel(18, "Address", ML.GetText(17, "Address"), PropertyLabelType.Number);
			AddLabel(19, "AddressHome", ML.GetText(18, "AddressHome"), PropertyLabelType.Number);
			AddLabel(20, "AddressWork", ML.GetText(19, "AddressWork"), PropertyLabelType.Number);
			AddLabel(21, "WorkAddress", ML.GetText(2, "MobileHome"), PropertyLabelType.Number);
			AddLabel(22, "AddressHomeWork", ML.GetText(1, "Work"), PropertyLabelType.Number);

			// type Relate

			AddLabel(
				1, "Mobile", ML.GetText(0, "Mobile"), PropertyLabelType.Relate);
			AddLabel(2, "MobileHome", ML.GetText(2, "MobileHome"), PropertyLabelType.Relate);
			AddLabel(
				3, "MobileNormal", ML.GetText(6, "MobileNormal"), PropertyLabelType.Relate);

			AddLabel(4, "Work", ML.GetText(1, "Work"), PropertyLabelType.Relate);
			AddLabel(5, "Contact", ML.GetText(6, "MobileNormal"), PropertyLabelType.Relate);
			AddLabel(6, "Spouse", ML.GetText(6, "MobileNormal"), PropertyLabelType.Relate);
			AddLabel(
				7, "WorkAddress", ML.GetText(2, "MobileHome"), PropertyLabelType.Relate);

			// Name labels start at id 0, while every other type registered here starts at 1.
			AddLabel(
				0, "UnparsedName", ML.GetText(25, "UnparsedName"), PropertyLabelType.Name);
			AddLabel(1, "NameHome", ML.GetText(26, "NameHome"), PropertyLabelType.Name);
			AddLabel(2, "NameSpouse", ML.GetText(27, "NameSpouse"), PropertyLabelType.Name);
			AddLabel(3, "NamePhonetic", ML.GetText(28, "NamePhonetic"), PropertyLabelType.Name);
			AddLabel(4, "Propertys", ML.GetText(29, "Propertys"), PropertyLabelType.Name);
			AddLabel(5, "NameWork", ML.GetText(30, "NameWork"), PropertyLabelType.Name);
			AddLabel(6, "WorkName", ML.GetText(31, "WorkName"), PropertyLabelType.Name);
			AddLabel(7, "NameMobile", ML.GetText(32, "NameMobile"), PropertyLabelType.Name);
			AddLabel(8, "MobileName", ML.GetText(33, "MobileName"), PropertyLabelType.Name);

			#region Im label type

			// Im label type

			AddLabel(1, "Livecall", ML.GetText(37, "Livecall"), PropertyLabelType.Im);

			AddLabel(3, "Yahoo", ML.GetText(38, "Yahoo"), PropertyLabelType.Im);
			AddLabel(2, "MobileNormal", ML.GetText(6, "MobileNormal"), PropertyLabelType.Im);

			#endregion

			#region URL Type

			// URL type

			AddLabel(1, "Mobile", ML.GetText(0, "Mobile"), PropertyLabelType.WebSites);
			AddLabel(2, "MobileHome", ML.GetText(2, "MobileHome"), PropertyLabelType.WebSites);
			AddLabel(3, "MobileNormal", ML.GetText(6, "MobileNormal"), PropertyLabelType.WebSites);

			#endregion

			#region Group Type

			// Group type

			AddLabel(1, "MobileHome", ML.GetText(2, "MobileHome"), PropertyLabelType.Groups);
			AddLabel(2, "MobileNormal", ML.GetText(6, "MobileNormal"), PropertyLabelType.Groups);

			#endregion

			#region Address Type

			AddLabel(1, "Mobile", ML.GetText(0, "Mobile"), PropertyLabelType.Address);
			AddLabel(2, "MobileHome", ML.GetText(2, "MobileHome"), PropertyLabelType.Address);
			AddLabel(3, "MobileNormal", ML.GetText(6, "MobileNormal"), PropertyLabelType.Address);

			#endregion
		}

		#endregion

		/// <summary>
		/// Both hooks return true unconditionally, so every task the base class asks about is
		/// started and completed without a veto.
		/// </summary>
		protected override bool ShouldStart(AsyncTask task, object state)
		{
			return true;
		}

		protected override bool ShouldComplete(AsyncTask task, object state)
		{
			return true;
		}

		public IContactPropertyLabel Add(
				int id, string labelName, string dispName, PropertyLabelType type, PropertyLabelKind kind)
		{
			Contacts.ContactPropertyLabel label = new Contacts.ContactPropertyLabel(
				id, labelName, dispName, type, kind);
			// Appends without checking for an existing id or name, so duplicates are stored and
			// each lookup returns the first match the enumeration yields.
			Add(label);
			return label;
		}

		/// <summary>
		/// Every label built into the catalogue gets PropertyLabelKind.Preset. Callers that need
		/// another kind must use the five-argument Add.
		/// </summary>
		internal IContactPropertyLabel AddLabel(int id, string labelName, string dispName, PropertyLabelType type)
		{
			return Add(
				id, labelName,
				dispName, type,
				PropertyLabelKind.Preset);
		}

		/// <summary>
		/// Requires LabelType to equal type exactly, so a combined mask matches nothing here,
		/// unlike FindByName. For example, Find(7, Relate) yields the WorkAddress label registered
		/// above, while Find(7, Number) yields MobileNormal.
		/// </summary>
		public IContactPropertyLabel Find(int id, PropertyLabelType type)
		{
			foreach (IContactPropertyLabel label in this)
			{
				if (label.Id == id)
				{
					if (label.LabelType == type)
					{
						return label;
					}
				}
			}
			return null;
		}

		public IContactPropertyLabel Find(string idName, PropertyLabelType type)
		{
			int id;
			// Any text that TryParse accepts as an int, such as "3", is treated as an id, so
			// Find("3", Im) returns Yahoo, and a label whose name is all digits can only be
			// reached through FindByName.
			if (int.TryParse(idName, out id))
			{
				return Find(id, type);
			}

			return FindByName(idName, type, PropertyLabelKind.All);
		}

		public IContactPropertyLabel FindByName(string labelName, PropertyLabelType type, PropertyLabelKind kind)
		{
			foreach (IContactPropertyLabel label in this)
			{
				// Type and kind act as bit masks: a label qualifies when it shares at least one
				// bit with each. Names compare case-insensitively, so "yahoo" with type Im finds
				// the Yahoo label.
				if ((label.LabelType & type) != PropertyLabelType.None)
				{
					if ((label.Kind & kind) != PropertyLabelKind.None)
					{
						if (string.Compare(labelName, label.LabelName, true) == 0)
						{
							return label;
						}
					}
				}
			}
			return null;
		}

		public IContactPropertyLabel[] GetLabels(PropertyLabelType type)
		{
			var labels = new List<IContactPropertyLabel>();
			string lastName = string.Empty;

			IContactPropertyLabel label;
			foreach (var item in this)
			{
				label = item;
				// The label must carry every bit of type, so passing a combined mask returns only
				// labels that have all of those bits.
				if ((label.LabelType & type) == type)
				{
					// Only compares against the last label added, so a Name is dropped just when
					// it repeats the one immediately before it; the same Name seen again after a
					// different one is added a second time.
					if (label.Name != lastName)
					{
						lastName = label.Name;
						labels.Add(label);
					}
				}
			}
			return labels.ToArray();
		}

		IContactPropertyLabel IContactPropertyLabelList.this[int index]
		{
			get
			{
				// Exposes the base indexer read-only through the interface, with no setter.
				return base[index];
			}
		}
	}
}
