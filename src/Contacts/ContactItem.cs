using System;
using smobiledevice = ZALRELIN.Device;

namespace Contacts
{

	// Contact Item
	partial class ContactItem
	{

		/// <summary>
		/// Owning manager. Group names are looked up through it, so it must be set before any group
		/// property reads its Name.
		/// </summary>
		public ContactManager Store
		{
			get { return this.store; }
		}

		/// <summary>
		/// Id and ItemId both read and write Record.RecordId, so setting either one changes the
		/// other.
		/// </summary>
		public int Id
		{
			get { return this.Record.RecordId; }
			set { this.Record.RecordId = value; }
		}

		public string AccountName
		{
			get { return this.Record.AccountName2; }
			set { this.Record.AccountName2 = value; }
		}

		public int Revision
		{
			get { return this.Record.Revision; }
			set { this.Record.Revision = value; }
		}

		/// <summary>
		/// The name parts live in Record.Name5. The pronunciations and formal name are separate
		/// record fields.
		/// </summary>
		public string GivenName
		{
			get { return this.Record.Name5.First; }
			set { this.Record.Name5.First = value; }
		}

		public string MiddleName
		{
			get { return this.Record.Name5.Middle; }
			set { this.Record.Name5.Middle = value; }
		}

		public string FamilyName
		{
			get { return this.Record.Name5.Last; }
			set { this.Record.Name5.Last = value; }
		}

		public string FullName
		{
			get { return this.Record.Name5.Full; }
			set { this.Record.Name5.Full = value; }
		}

		public string FormalName
		{
			get { return this.Record.FormalName2; }
			set { this.Record.FormalName2 = value; }
		}

		public string Picture
		{
			get { return this.Record.Picture2; }
			set { this.Record.Picture2 = value; }
		}

		/// <summary>
		/// Raw photo bytes as read from the phone's photo entry. A null or empty array means no
		/// photo entry is written back.
		/// </summary>
		public byte[] PictureData
		{
			get { return this.Record.PictureData2; }
			set { this.Record.PictureData2 = value; }
		}

		public string RingTone
		{
			get { return this.Record.RingTone2; }
			set { this.Record.RingTone2 = value; }
		}

		public DateTime CreateTime
		{
			get { return this.Record.CreateTime2; }
			set { this.Record.CreateTime2 = value; }
		}

		public DateTime ModifiedTime
		{
			get { return this.Record.ModifiedTime3; }
			set { this.Record.ModifiedTime3 = value; }
		}

		public string Prefix
		{
			get { return this.Record.Name5.Prefix; }
			set { this.Record.Name5.Prefix = value; }
		}

		public string Suffix
		{
			get { return this.Record.Name5.Suffix; }
			set { this.Record.Name5.Suffix = value; }
		}

		public string GivenPronunciation
		{
			get { return this.Record.GivenPronunciation2; }
			set { this.Record.GivenPronunciation2 = value; }
		}

		public string FamilyPronunciation
		{
			get { return this.Record.FamilyPronunciation2; }
			set { this.Record.FamilyPronunciation2 = value; }
		}

		public string MiddlePronunciation
		{
			get { return this.Record.MiddlePronunciation2; }
			set { this.Record.MiddlePronunciation2 = value; }
		}

		public bool Favorited
		{
			get { return this.Record.Favorited2; }
			set { this.Record.Favorited2 = value; }
		}

		public string AccountType
		{
			get { return this.Record.AccountType2; }
			set { this.Record.AccountType2 = value; }
		}

		public smobiledevice.IContactGroupPropertyList Groups
		{
			get { return this.groupList; }
		}

		public smobiledevice.IContactNormalPropertyList Emails
		{
			get { return this.emailList; }
		}

		public smobiledevice.IContactNormalPropertyList PhoneNumbers
		{
			get { return this.phoneNumberList; }
		}

		public smobiledevice.IContactIMPropertyList IMAddresses
		{
			get { return this.imAddressList; }
		}

		public smobiledevice.IContactAddressPropertyList Addresses
		{
			get { return this.addressList; }
		}

		public smobiledevice.IContactOrganizationPropertyList Organizations
		{
			get { return this.organizationList; }
		}

		public smobiledevice.IContactNormalPropertyList Websites
		{
			get { return this.websiteList; }
		}

		public smobiledevice.IContactStringPropertyList NickNames
		{
			get { return this.nicknameList; }
		}

		public smobiledevice.IContactStringPropertyList Notes
		{
			get { return this.noteList; }
		}

		/// <summary>
		/// Dates exposes the list filled from both name-table date keys, 9 and 19.
		/// </summary>
		public smobiledevice.IContactDatePropertyList Dates
		{
			get { return this.birthdayList; }
		}

		public smobiledevice.IContactNormalPropertyList Sips
		{
			get { return this.sipList; }
		}

		/// <summary>
		/// Same storage as Id. The device callback writes the reported identifier through this
		/// property.
		/// </summary>
		public int ItemId
		{
			get { return this.Record.RecordId; }
			set { this.Record.RecordId = value; }
		}

		/// <summary>
		/// Set from the Flags field of the identifier the device reports after a save.
		/// </summary>
		public int FolderId
		{
			get { return this.Record.FolderId2; }
			set { this.Record.FolderId2 = value; }
		}

		/// <summary>
		/// Identifier bytes copied from the device. The length comes from the identifier's Revision
		/// field, not from a fixed size.
		/// </summary>
		public byte[] ItemUID
		{
			get { return this.Record.ItemUID2; }
			set { this.Record.ItemUID2 = value; }
		}
	}
}
