/*
 * Exposes a contact's fields as properties that read and write its Record, and its property lists
 * as interface views of the private lists.
 */
using System;
using smobiledevice = ZALRELIN.Device;

namespace Contacts
{

	// Contact Item
	partial class ContactItem
	{

		/// <summary>
		/// Manager passed at construction; group properties reach the group list through it.
		/// </summary>
		public ContactManager Store
		{
			get { return this.store; }
		}

		/// <summary>
		/// Id and ItemId both map to Record.RecordId, so setting either changes the other. Loading
		/// and transaction reports replace the random start value with the device's category.
		/// </summary>
		public int Id
		{
			get { return this.Record.RecordId; }
			set { this.Record.RecordId = value; }
		}

		public string AccountName
		{
			get { return this.Record.AccountName; }
			set { this.Record.AccountName = value; }
		}

		public int Revision
		{
			get { return this.Record.Revision; }
			set { this.Record.Revision = value; }
		}

		/// <summary>
		/// The name parts live in Record.Name. The pronunciations and formal name are separate
		/// record fields.
		/// </summary>
		public string GivenName
		{
			get { return this.Record.Name.First; }
			set { this.Record.Name.First = value; }
		}

		public string MiddleName
		{
			get { return this.Record.Name.Middle; }
			set { this.Record.Name.Middle = value; }
		}

		public string FamilyName
		{
			get { return this.Record.Name.Last; }
			set { this.Record.Name.Last = value; }
		}

		/// <summary>
		/// FullName is kept in Record.Name, but ToNative does not write it.
		/// </summary>
		public string FullName
		{
			get { return this.Record.Name.Full; }
			set { this.Record.Name.Full = value; }
		}

		public string FormalName
		{
			get { return this.Record.FormalName; }
			set { this.Record.FormalName = value; }
		}

		public string Picture
		{
			get { return this.Record.Picture; }
			set { this.Record.Picture = value; }
		}

		public byte[] PictureData
		{
			get { return this.Record.PictureData; }
			set { this.Record.PictureData = value; }
		}

		public string RingTone
		{
			get { return this.Record.RingTone; }
			set { this.Record.RingTone = value; }
		}

		public DateTime CreateTime
		{
			get { return this.Record.CreateTime; }
			set { this.Record.CreateTime = value; }
		}

		public DateTime ModifiedTime
		{
			get { return this.Record.ModifiedTime; }
			set { this.Record.ModifiedTime = value; }
		}

		/// <summary>
		/// Prefix and MiddlePronunciation have no native key in ReadNameField or FillNameFields, so
		/// they stay managed-only.
		/// </summary>
		public string Prefix
		{
			get { return this.Record.Name.Prefix; }
			set { this.Record.Name.Prefix = value; }
		}

		public string Suffix
		{
			get { return this.Record.Name.Suffix; }
			set { this.Record.Name.Suffix = value; }
		}

		public string GivenPronunciation
		{
			get { return this.Record.GivenPronunciation; }
			set { this.Record.GivenPronunciation = value; }
		}

		public string FamilyPronunciation
		{
			get { return this.Record.FamilyPronunciation; }
			set { this.Record.FamilyPronunciation = value; }
		}

		public string MiddlePronunciation
		{
			get { return this.Record.MiddlePronunciation; }
			set { this.Record.MiddlePronunciation = value; }
		}

		public bool Favorited
		{
			get { return this.Record.Favorited; }
			set { this.Record.Favorited = value; }
		}

		public string AccountType
		{
			get { return this.Record.AccountType; }
			set { this.Record.AccountType = value; }
		}

		/// <summary>
		/// These properties hand out the live lists, so changes made through them reach
		/// ItemChanged.
		/// </summary>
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
		/// Dates returns birthdayList, which holds entries read with key 9 as well as key 19.
		/// </summary>
		public smobiledevice.IContactDatePropertyList Dates
		{
			get { return this.birthdayList; }
		}

		public smobiledevice.IContactNormalPropertyList Sips
		{
			get { return this.sipList; }
		}

		public int ItemId
		{
			get { return this.Record.RecordId; }
			set { this.Record.RecordId = value; }
		}

		public int FolderId
		{
			get { return this.Record.FolderId; }
			set { this.Record.FolderId = value; }
		}

		/// <summary>
		/// Null until a UID arrives from loading or from a transaction report.
		/// </summary>
		public byte[] ItemUID
		{
			get { return this.Record.ItemUID; }
			set { this.Record.ItemUID = value; }
		}
	}
}
