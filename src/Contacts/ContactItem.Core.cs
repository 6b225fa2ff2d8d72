/*
 * Converts a contact between the device's native slot table and the managed record and property
 * lists, and saves it through the manager's transaction. The native constructor walks four arrays
 * of entries. Each entry is tagged with a type group in Top and a field key in Right, and is
 * routed into a record field or a list. The constructor then folds the scattered organization
 * parts into one property and accepts every list as the loaded baseline. ToNative runs the reverse
 * with one Fill method per array, allocating CoTaskMem for strings, structures and the arrays
 * themselves. Edits to any list mark the contact modified, and Save turns the item state into an
 * add, modify or delete on the transaction, then accepts or rolls back every list together.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using smobiledevice = ZALRELIN.Device;
using DORLAVIO.Localization;

namespace Contacts
{
	internal partial class ContactItem : smobiledevice.DataItem<ContactItem.ContactRecord>, smobiledevice.IContact, smobiledevice.Symbian.IPIMItem,
		smobiledevice.IDataItem, smobiledevice.IIntIdKeyDataItem, smobiledevice.IAccount, smobiledevice.IMobileItemSync
	{
		/// <summary>
		/// Manager that supplies the transaction used by RunSyncWork; group properties also reach
		/// the group list through it via the Store property.
		/// </summary>
		private ContactManager store;
		/// <summary>
		/// One list per multi-valued field. Each is created by InitializeLists or replaced by a
		/// copy in Clone2, and ItemChanged is subscribed on every one of them.
		/// </summary>
		private ContactGroupPropertyList groupList;
		private ContactNormalPropertyList emailList;
		private ContactNormalPropertyList phoneNumberList;
		private ContactIMPropertyList imAddressList;
		private ContactNormalPropertyList sipList;
		private ContactAddressPropertyList addressList;
		private ContactOrganizationPropertyList organizationList;
		/// <summary>
		/// Backs the Dates property and holds every date entry read with key 9 or 19, not only
		/// birthdays.
		/// </summary>
		private ContactDatePropertyList birthdayList;
		private ContactNormalPropertyList websiteList;
		private ContactStringPropertyList nicknameList;
		private ContactStringPropertyList noteList;
		/// <summary>
		/// Organization parts arrive as separate name-field entries (keys 7, 20, 5, 8 and 15, in
		/// field order). They are held here until the constructor has read every entry, then merged
		/// into one organization property.
		/// </summary>
		private string initOrg;
		private string initPost;
		private string initName;
		private string hiInitJob;
		private string hiInitCompanyPronu;
		/// <summary>
		/// Left id of the photo entry read with key 10, reused when the photo is written back. It
		/// stays 0 for a contact built without a photo entry.
		/// </summary>
		private int photoId;

		#region Convert Utility
		/// <summary>
		///  Convert From Native Data Structure
		/// </summary>
		public unsafe ContactItem(ContactManager store, NativeSlotTable table, ItemIdentifier id)
		{
			this.store = store;
			// ItemId and Id share Record.RecordId, so the device's category value replaces the
			// random id the record was created with.
			this.ItemId = id.Category;
			// The UID is Revision bytes long and copied from native memory at Handle; a Revision
			// of 0 gives an empty array.
			this.ItemUID = new byte[id.Revision];
			Marshal.Copy(id.Handle, ItemUID, 0, id.Revision);
			// Lists must exist before any entry is read, since the Read methods add straight into
			// them.
			this.InitializeLists();

			// Convert Item
			{
				// Each of the four blocks walks a contiguous native array: the Is...Active byte is
				// the entry count and the Handle points at the first NativeDimensions. A count of
				// 0 reads nothing.
				int itemIndex = 0;
				NativeDimensions* listPointer = (NativeDimensions*)(void*)table.FirstHandle;
				for (itemIndex = 0; itemIndex < table.IsFirstActive; itemIndex++)
				{
					this.ReadEntry(*listPointer);
					listPointer++;
				}
			}
			{
				// ReadEntry routes by Top alone, so which of the four arrays an entry arrives in
				// does not decide where it ends up.
				int itemIndex = 0;
				NativeDimensions* listPointer = (NativeDimensions*)(void*)table.SecondHandle;
				for (itemIndex = 0; itemIndex < table.IsSecondActive; itemIndex++)
				{
					this.ReadEntry(*listPointer);
					listPointer++;
				}
			}
			{
				int itemIndex = 0;
				NativeDimensions* listPointer = (NativeDimensions*)(void*)table.ThirdHandle;
				for (itemIndex = 0; itemIndex < table.IsThirdActive; itemIndex++)
				{
					this.ReadEntry(*listPointer);
					listPointer++;
				}
			}
			{
				int itemIndex = 0;
				NativeDimensions* listPointer = (NativeDimensions*)(void*)table.FourthHandle;
				for (itemIndex = 0; itemIndex < table.IsFourthActive; itemIndex++)
				{
					this.ReadEntry(*listPointer);
					listPointer++;
				}
			}

			#region Organization
			// The organization is built only when at least one of its five parts was read, so a
			// contact with none gets no empty organization. Key 7 text becomes the Company and key
			// 5 text the Title, by constructor argument position.
			if (!string.IsNullOrEmpty(initOrg)
				|| !string.IsNullOrEmpty(this.initName)
				|| !string.IsNullOrEmpty(this.hiInitCompanyPronu)
				|| !string.IsNullOrEmpty(this.hiInitJob)
				|| !string.IsNullOrEmpty(this.initPost))
			{
				// The Name is text from ML.GetText over two string-table entries, not a native
				// key.
				ContactOrganizationProperty org = new ContactOrganizationProperty(ML.GetText(StringTable.GetString(1351), StringTable.GetString(1368)), this.initOrg, this.initName);
				org.CompanyPronunciation = this.hiInitCompanyPronu;
				org.Job = this.hiInitJob;
				org.Department = this.initPost;
				((ICollection<smobiledevice.IOrganizationProperty>)this.Organizations).Add(org);
			}
			#endregion

			// Everything added above is treated as already saved. Accepting the lists here keeps a
			// freshly loaded contact from holding pending adds, and gives RejectChanges this state
			// to return to.
			this.groupList.AcceptChanges();
			this.emailList.AcceptChanges();
			this.phoneNumberList.AcceptChanges();
			this.imAddressList.AcceptChanges();
			this.addressList.AcceptChanges();
			this.organizationList.AcceptChanges();
			this.websiteList.AcceptChanges();
			this.nicknameList.AcceptChanges();
			this.noteList.AcceptChanges();
			this.birthdayList.AcceptChanges();
			this.sipList.AcceptChanges();
		}

		/// <summary>
		/// Builds an empty contact that the device does not have yet. CreateTime is stamped with
		/// local time, ItemUID stays null and the lists start empty.
		/// </summary>
		internal ContactItem(ContactManager store)
		{
			this.store = store;
			CreateTime = DateTime.Now;
			this.InitializeLists();
		}

		/// <summary>
		///  Convert From Native Data Structure
		/// </summary>
		/// <param name="entry"></param>
		private void ReadEntry(NativeDimensions entry)
		{
			// Top selects the group and matches the type numbers the Fill methods write: 1 name
			// fields, 2 phone numbers, 3 addresses, emails, websites and SIP, 4 notes. Type 16 and
			// any other value reach no field or list, so ToNative does not write them.
			switch (entry.Top)
			{
				case 1:
					this.ReadNameField(entry);
					break;
				case 2:
					this.ReadPhoneNumber(entry);
					break;
				case 3:
					this.ReadCommunicationField(entry);
					break;
				case 4:
					this.ReadNote(entry);
					break;
				case 16:
					break;
				default:
					break;
			}
		}

		private void ReadNameField(NativeDimensions entry)
		{
			// Right is the field key, and unlisted keys such as 1 or 16 are ignored. Keys 5, 7, 8,
			// 15 and 20 only fill the init fields, which the constructor later turns into an
			// organization.
			switch (entry.Right)
			{
				case 2:
					GivenName = NativeInterop.GetString(entry);
					break;
				case 3:
					MiddleName = NativeInterop.GetString(entry);
					break;
				case 4:
					FamilyName = NativeInterop.GetString(entry);
					break;
				case 5:
					initName = NativeInterop.GetString(entry);
					break;
				case 6:
					Suffix = NativeInterop.GetString(entry);
					break;
				case 7:
					initOrg = NativeInterop.GetString(entry);
					break;
				case 8:
					hiInitJob = NativeInterop.GetString(entry);
					break;
				case 10:
					// Key 10 carries a pointer to a blob structure: SerialNumber is the byte count
					// and Reserved the data address, and the bytes are copied into PictureData.
					NativeVolumeInfo photo = NativeInterop.ReadStructure(entry);
					PictureData = new byte[photo.SerialNumber];
					Marshal.Copy(photo.Reserved, PictureData, 0, photo.SerialNumber);
					photoId = entry.Left;
					break;
				case 11:
					// Every key 11 entry is kept, though FillNameFields writes back only the first
					// nickname.
					ContactStringProperty nickName = new ContactStringProperty(entry);
					((ICollection<smobiledevice.IContactStringProperty>)this.NickNames).Add(nickName);
					break;
				case 12:
					FormalName = NativeInterop.GetString(entry);
					break;
				case 15:
					hiInitCompanyPronu = NativeInterop.GetString(entry);
					break;
				case 13:
					GivenPronunciation = NativeInterop.GetString(entry);
					break;
				case 14:
					FamilyPronunciation = NativeInterop.GetString(entry);
					break;
				case 20:
					initPost = NativeInterop.GetString(entry);
					break;
				// Both date keys go into the same Dates list. The property Name keeps the key ("9"
				// or "19"), so TryToNative writes each date back under its own key.
				case 9:
				case 19:
					ContactDateProperty date = new ContactDateProperty(entry);
					((ICollection<smobiledevice.IContactDateProperty>)this.Dates).Add(date);
					break;
			}
		}

		private void ReadPhoneNumber(NativeDimensions entry)
		{
			// Any Right value is accepted, and the property Name becomes that key as text. For
			// example, Right 33 gives Name "33", which AddField parses back into label 33.
			ContactNormalProperty phoneNumber = new ContactNormalProperty(entry);
			((ICollection<smobiledevice.IContactNormalProperty>)this.PhoneNumbers).Add(phoneNumber);
		}

		private void ReadCommunicationField(NativeDimensions entry)
		{
			// Right ranges choose the list: 256–258 addresses, 259–261 emails, 272–274 websites,
			// and 288, 289 or 304 SIP. Other keys are dropped. The key survives in the property
			// Name, so the Fill side falls back to 256, 259, 272 or 288 only when a Name does not
			// parse.
			switch (entry.Right)
			{
				case 256:
				case 257:
				case 258:
					ContactAddressProperty address = new ContactAddressProperty(entry);
					((ICollection<smobiledevice.IAddressProperty>)this.Addresses).Add(address);
					break;
				case 259:
				case 260:
				case 261:
					ContactNormalProperty email = new ContactNormalProperty(entry);
					((ICollection<smobiledevice.IContactNormalProperty>)this.Emails).Add(email);
					break;
				case 272:
				case 273:
				case 274:
					ContactNormalProperty website = new ContactNormalProperty(entry);
					((ICollection<smobiledevice.IContactNormalProperty>)this.Websites).Add(website);
					break;
				case 288:
				case 289:
				case 304:
					ContactNormalProperty sip = new ContactNormalProperty(entry);
					((ICollection<smobiledevice.IContactNormalProperty>)this.Sips).Add(sip);
					break;
			}
		}

		private void ReadNote(NativeDimensions entry)
		{
			// Only key 512 is a note, which is also the key FillNotes writes; other type-4 entries
			// are ignored.
			if (entry.Right == 512)
			{
				ContactStringProperty note = new ContactStringProperty(entry);
				((ICollection<smobiledevice.IContactStringProperty>)this.Notes).Add(note);
			}
		}

		/// <summary>
		///  Convert To Native Data Structure
		/// </summary>
		public NativeSlotTable ToNative()
		{
			return this.ToNativeTable(this);
		}

		private NativeSlotTable ToNativeTable(ContactItem contact)
		{
			NativeSlotTable table = new NativeSlotTable();
			// Each Fill call writes one count and pointer pair, in the same order the native
			// constructor reads them. The table refers to CoTaskMem blocks allocated by the Fill
			// methods, and none are freed here.
			table.StructSize = Marshal.SizeOf((object)table);
			this.FillNameFields(ref table.IsFirstActive, ref table.FirstHandle);
			this.FillPhoneNumbers(ref table.IsSecondActive, ref table.SecondHandle);
			this.FillCommunications(ref table.IsThirdActive, ref table.ThirdHandle);
			this.FillNotes(ref table.IsFourthActive, ref table.FourthHandle);
			return table;
		}

		/// <summary>
		///  Fill names, organization, dates and photo
		/// </summary>
		private void FillNameFields(ref byte count, ref IntPtr data)
		{
			// Starts from an organization with empty company and title, so when no existing
			// organization is found the org fields below add nothing. Only the first organization
			// whose ItemExists is true is written.
			ContactOrganizationProperty org = new ContactOrganizationProperty(string.Empty, string.Empty, string.Empty);
			foreach (smobiledevice.IOrganizationProperty prop in this.Organizations)
			{
				ContactOrganizationProperty item = (ContactOrganizationProperty)prop;
				if (item.ItemExists)
				{
					org = item;
					break;
				}
			}

			// Entries are collected in write order; AddField copies each string into CoTaskMem as
			// it goes.
			List<NativeDimensions> fallBItem = new List<NativeDimensions>();

			// Keys mirror ReadNameField: 2 given, 3 middle, 4 family, 5 title, 6 suffix, 7
			// company, 8 job.
			this.AddField(fallBItem, 1, 2, this.GivenName);
			this.AddField(fallBItem, 1, 3, this.MiddleName);
			this.AddField(fallBItem, 1, 4, this.FamilyName);
			this.AddField(fallBItem, 1, 5, org.Title);
			this.AddField(fallBItem, 1, 6, this.Suffix);
			this.AddField(fallBItem, 1, 7, org.Company);
			this.AddField(fallBItem, 1, 8, org.Job);

			// Fill Nick Name
			if (((ICollection<smobiledevice.IContactStringProperty>)this.NickNames).Count > 0
				&& !string.IsNullOrEmpty(((IList<smobiledevice.IContactStringProperty>)this.NickNames)[0].Value))
			{
				this.AddField(fallBItem, 1, 11, ((IList<smobiledevice.IContactStringProperty>)this.NickNames)[0].Value);
			}
			this.AddField(fallBItem, 1, 12, this.FormalName);
			this.AddField(fallBItem, 1, 13, this.GivenPronunciation);
			this.AddField(fallBItem, 1, 14, this.FamilyPronunciation);
			this.AddField(fallBItem, 1, 15, org.CompanyPronunciation);
			this.AddField(fallBItem, 1, 20, org.Department);

			// TryToNative leaves out dates that no longer exist and dates holding
			// DateTime.MinValue.
			foreach (smobiledevice.IContactDateProperty prop in this.birthdayList)
			{
				ContactDateProperty birthday = (ContactDateProperty)prop;
				NativeDimensions compositeList;
				if (birthday.TryToNative(out compositeList))
				{
					fallBItem.Add(compositeList);
				}
			}

			#region Fallback Photo
			// The photo is written as a pointer to a blob structure that itself points at a copy
			// of the bytes, the inverse of the key 10 read. Both blocks come from CoTaskMem.
			byte[] pictureData = this.PictureData;
			if (pictureData != null && pictureData.Length > 0)
			{
				NativeVolumeInfo blob = new NativeVolumeInfo();
				blob.StructSize = Marshal.SizeOf((object)blob);
				blob.VolumeName = null;
				blob.SerialNumber = pictureData.Length;
				blob.Reserved = Marshal.AllocCoTaskMem(pictureData.Length);
				Marshal.Copy(pictureData, 0, blob.Reserved, pictureData.Length);
				IntPtr blobPointer = Marshal.AllocCoTaskMem(blob.StructSize);
				Marshal.StructureToPtr(blob, blobPointer, false);
				NativeDimensions photoEntry = new NativeDimensions();
				FillNativeField(ref photoEntry, this.photoId, 1, 10, blobPointer);
				fallBItem.Add(photoEntry);
			}
			#endregion

			// The count is a byte, so the cast keeps only the low eight bits; for example, 300
			// entries would give a count of 44.
			count = (byte)fallBItem.Count;
			this.CopyToNative(fallBItem.ToArray(), ref data);
		}

		/// <summary>
		///  Fill phone numbers
		/// </summary>
		private void FillPhoneNumbers(ref byte count, ref IntPtr data)
		{
			// Numbers whose ItemExists is false are left out. Each remaining number with a
			// non-empty Value is written as type 2 with its parsed label, or 32 when its Name is
			// not a number.
			List<NativeDimensions> fallBItem = new List<NativeDimensions>();
			foreach (smobiledevice.IContactNormalProperty prop in this.phoneNumberList)
			{
				ContactNormalProperty item = (ContactNormalProperty)prop;
				if (item.ItemExists)
				{
					this.AddField(fallBItem, 2, 32, item);
				}
			}

			count = (byte)fallBItem.Count;
			this.CopyToNative(fallBItem.ToArray(), ref data);
		}

		/// <summary>
		///  Fill addresses, emails, websites and sip addresses
		/// </summary>
		private void FillCommunications(ref byte count, ref IntPtr data)
		{
			// Array order is addresses, emails, websites, then SIP. The reader routes by key, so
			// this order only fixes entry positions.
			List<NativeDimensions> fallBItem = new List<NativeDimensions>();

			#region Address
			// Addresses go through ListAddress, which writes a structure instead of a string and
			// skips addresses without a Name.
			foreach (smobiledevice.IAddressProperty prop in this.addressList)
			{
				ContactAddressProperty item = (ContactAddressProperty)prop;
				if (item.ItemExists)
				{
					this.ListAddress(fallBItem, item);
				}
			}
			#endregion

			#region Email
			foreach (smobiledevice.IContactNormalProperty prop in this.emailList)
			{
				ContactNormalProperty item = (ContactNormalProperty)prop;
				if (item.ItemExists)
				{
					this.AddField(fallBItem, 3, 259, item);
				}
			}
			#endregion

			#region WebSite
			foreach (smobiledevice.IContactNormalProperty prop in this.websiteList)
			{
				ContactNormalProperty item = (ContactNormalProperty)prop;
				if (item.ItemExists)
				{
					this.AddField(fallBItem, 3, 272, item);
				}
			}
			#endregion

			#region Sip
			foreach (smobiledevice.IContactNormalProperty prop in this.sipList)
			{
				ContactNormalProperty item = (ContactNormalProperty)prop;
				if (item.ItemExists)
				{
					this.AddField(fallBItem, 3, 288, item);
				}
			}
			#endregion

			count = (byte)fallBItem.Count;
			this.CopyToNative(fallBItem.ToArray(), ref data);
		}

		/// <summary>
		///  Fill notes
		/// </summary>
		private void FillNotes(ref byte count, ref IntPtr data)
		{
			// Every existing note is written through the string overload of AddField, so each note
			// entry goes out with id 0 rather than its property Id.
			List<NativeDimensions> fallBItem = new List<NativeDimensions>();
			foreach (smobiledevice.IContactStringProperty prop in this.Notes)
			{
				ContactStringProperty item = (ContactStringProperty)prop;
				if (item.ItemExists)
				{
					this.AddField(fallBItem, 4, 512, item.Value);
				}
			}

			count = (byte)fallBItem.Count;
			this.CopyToNative(fallBItem.ToArray(), ref data);
		}
		#endregion

		#region Utility

		/// <summary>
		/// Fill a string field
		/// </summary>
		private bool AddField(List<NativeDimensions> putAddress, int type, int key, string value)
		{
			// Null or empty values add nothing. Longer values are cut to their first 512
			// characters, so a 600-character note is written as 512. The entry id is always 0, and
			// the result is true in both branches; callers here do not use it.
			if (!string.IsNullOrEmpty(value))
			{
				NativeDimensions fn = new NativeDimensions();
				if (value.Length > 512)
					value = value.Substring(0, 512);
				FillNativeField(ref fn, 0, type, key, Marshal.StringToCoTaskMemUni(value));
				putAddress.Add(fn);
				return true;
			}

			return true;
		}

		/// <summary>
		/// Fill a normal field, the label is taken from its name when it is a number
		/// </summary>
		private bool AddField(List<NativeDimensions> putAddress, int type, int defaultKey, smobiledevice.IContactNormalProperty property)
		{
			// Unlike the string overload, this one keeps the property's Id and returns false when
			// nothing was added.
			string value = property.Value;
			if (!string.IsNullOrEmpty(value))
			{
				NativeDimensions fn = new NativeDimensions();
				int label = defaultKey;
				// TryParse sets label to 0 on failure, so the default has to be restored. Name
				// "33" gives 33, while Name "Home" or null gives defaultKey.
				if (!int.TryParse(((smobiledevice.INamedProperty)property).Name, out label))
					label = defaultKey;

				FillNativeField(ref fn, ((smobiledevice.IIntIdKeyDataItem)property).Id, type, label, Marshal.StringToCoTaskMemUni(value));

				putAddress.Add(fn);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Fill a native entry
		/// </summary>
		public static void FillNativeField(ref NativeDimensions entry, int id, int type, int key, IntPtr data)
		{
			// Left carries the item id, Top the type group, Right the key and Extra the data
			// pointer. These are the same fields ReadEntry and the property constructors read
			// back.
			entry.StructSize = Marshal.SizeOf(typeof(NativeDimensions));
			entry.Left = id;
			entry.Top = type;
			entry.Right = key;
			entry.Extra = data;
		}

		/// <summary>
		/// Fill a native entry with a marshalled structure
		/// </summary>
		public static bool FillNativeField(ref NativeDimensions entry, int id, int type, string name, int defaultKey, object value)
		{
			// Marshals value into a new CoTaskMem block sized by Marshal.SizeOf, then picks the
			// key from name the same way AddField does. It returns true in every path.
			IntPtr data = Marshal.AllocCoTaskMem(Marshal.SizeOf(value));
			Marshal.StructureToPtr(value, data, false);
			int customlabel = defaultKey;
			if (!int.TryParse(name, out customlabel))
				customlabel = defaultKey;
			FillNativeField(ref entry, id, type, customlabel, data);
			return true;
		}

		/// <summary>
		///  Copy an array to native memory
		/// </summary>
		unsafe private void CopyToNative(NativeDimensions[] items, ref IntPtr data)
		{
			// An empty list yields a null pointer with no allocation, matching the count of 0 the
			// caller stores.
			if (items.Length == 0)
			{
				data = IntPtr.Zero;
				return;
			}

			// One block holds all entries back to back. Three entries take 3 ×
			// SizeOf(NativeDimensions) bytes, and the pointer walk writes them in list order.
			int requestSize = items.Length * Marshal.SizeOf(typeof(NativeDimensions));
			data = Marshal.AllocCoTaskMem(requestSize);
			NativeDimensions* ptr = (NativeDimensions*)(void*)data;
			for (int index = 0; index < items.Length; index++)
			{
				*ptr = items[index];
				ptr++;
			}
		}

		/// <summary>
		/// Copy Address Information
		/// </summary>
		private bool ListAddress(List<NativeDimensions> putAddress, ContactAddressProperty address)
		{
			// Addresses with no Name are skipped and return false. Loaded addresses always have a
			// Name, because the native constructor stores the Right key as text.
			if (!string.IsNullOrEmpty(address.Name))
			{
				int type = 3;
				// The mapping is the inverse of the ContactAddressProperty native constructor:
				// POBox to Manufacturer, PostalCode to Revision, Street to Model, City to
				// SerialNumber, Province to ProductName, Country to Vendor, ExtendedData to
				// Description.
				ProductInfo info = new ProductInfo();
				info.Size = Marshal.SizeOf((object)info);
				info.Manufacturer = address.POBox;
				info.Revision = address.PostalCode;
				info.Model = address.Street;
				info.SerialNumber = address.City;
				info.ProductName = address.Province;
				info.Vendor = address.Country;
				info.Description = address.ExtendedData;
				NativeDimensions fn = new NativeDimensions();

				if (FillNativeField(ref fn, address.Id, type, address.Name, 256, info))
				{
					putAddress.Add(fn);
				}
				return true;
			}
			return false;
		}
		#endregion

		/// <summary>
		///  Create the property lists
		/// </summary>
		private void InitializeLists()
		{
			// Only the group list is given this contact, since its properties look up group names
			// through the contact. Hooking must follow creation, because it subscribes on these
			// exact instances.
			this.groupList = new ContactGroupPropertyList(this);
			this.emailList = new ContactNormalPropertyList();
			this.phoneNumberList = new ContactNormalPropertyList();
			this.imAddressList = new ContactIMPropertyList();
			this.sipList = new ContactNormalPropertyList();
			this.addressList = new ContactAddressPropertyList();
			this.organizationList = new ContactOrganizationPropertyList();
			this.websiteList = new ContactNormalPropertyList();
			this.nicknameList = new ContactStringPropertyList();
			this.noteList = new ContactStringPropertyList();
			this.birthdayList = new ContactDatePropertyList();
			this.HookItemListenerEvents();
		}

		private void HookItemListenerEvents()
		{
			((smobiledevice.DataItemListInternal)this.groupList).ItemChanged += new smobiledevice.DataItemChangeEventHandler(this.ItemChanged);
			((smobiledevice.DataItemListInternal)this.emailList).ItemChanged += new smobiledevice.DataItemChangeEventHandler(this.ItemChanged);
			((smobiledevice.DataItemListInternal)this.phoneNumberList).ItemChanged += new smobiledevice.DataItemChangeEventHandler(this.ItemChanged);
			((smobiledevice.DataItemListInternal)this.imAddressList).ItemChanged += new smobiledevice.DataItemChangeEventHandler(this.ItemChanged);
			((smobiledevice.DataItemListInternal)this.sipList).ItemChanged += new smobiledevice.DataItemChangeEventHandler(this.ItemChanged);
			((smobiledevice.DataItemListInternal)this.addressList).ItemChanged += new smobiledevice.DataItemChangeEventHandler(this.ItemChanged);
			((smobiledevice.DataItemListInternal)this.organizationList).ItemChanged += new smobiledevice.DataItemChangeEventHandler(this.ItemChanged);
			((smobiledevice.DataItemListInternal)this.websiteList).ItemChanged += new smobiledevice.DataItemChangeEventHandler(this.ItemChanged);
			((smobiledevice.DataItemListInternal)this.nicknameList).ItemChanged += new smobiledevice.DataItemChangeEventHandler(this.ItemChanged);
			((smobiledevice.DataItemListInternal)this.noteList).ItemChanged += new smobiledevice.DataItemChangeEventHandler(this.ItemChanged);
			((smobiledevice.DataItemListInternal)this.birthdayList).ItemChanged += new smobiledevice.DataItemChangeEventHandler(this.ItemChanged);
		}

		/// <summary>
		///  Property changed
		/// </summary>
		private void ItemChanged(object sender, smobiledevice.DataItemChangeEventArgs e)
		{
			// Only Add and Change mark the contact. Any other action leaves the state alone.
			smobiledevice.DataItemAction action = e.Action;
			if (action != smobiledevice.DataItemAction.Add
					&& action != smobiledevice.DataItemAction.Change)
			{
				return;
			}
			// Only Unchanged moves to modified, so an Added or Deleted contact keeps its state.
			if (base.ItemState == smobiledevice.DataItemState.Unchanged)
			{
				base.SetModified();
			}
		}

		/// <summary>
		///  Clone a new Item
		/// </summary>
		/// <returns></returns>
		public virtual object Clone2()
		{
			// The constructor already creates and hooks a full set of lists. All of them are
			// replaced below, so the new lists must be hooked again, or edits to the clone's lists
			// would not mark it modified.
			ContactItem item = new ContactItem(this.store);
			item.Record = (ContactRecord)this.Record.Clone();

			item.groupList = new ContactGroupPropertyList(this, this.groupList);
			item.emailList = new ContactNormalPropertyList(this.emailList);
			item.addressList = new ContactAddressPropertyList(this.addressList);
			item.phoneNumberList = new ContactNormalPropertyList(this.phoneNumberList);
			item.imAddressList = new ContactIMPropertyList(this.imAddressList);
			item.organizationList = new ContactOrganizationPropertyList(this.organizationList);
			item.websiteList = new ContactNormalPropertyList(this.websiteList);
			item.nicknameList = new ContactStringPropertyList(this.nicknameList);
			item.noteList = new ContactStringPropertyList(this.noteList);
			item.birthdayList = new ContactDatePropertyList(this.birthdayList);
			item.sipList = new ContactNormalPropertyList(this.sipList);

			item.HookItemListenerEvents();

			return item;
		}

		#region Overrides of SyncItem Abstract Members
		/// <summary>
		/// Create the save task
		/// </summary>
		/// <param name="callback"></param>
		/// <param name="userState"></param>
		/// <returns></returns>
		public smobiledevice.AsyncTask CreateSyncTask(smobiledevice.SyncItemCompletedHandler callback, object userState)
		{
			// Unchanged, or any other state not listed, leaves the action at None. RunSyncWork
			// then saves nothing, ResultOfSave returns false and every change is rejected.
			smobiledevice.SyncItemAction action = smobiledevice.SyncItemAction.None;
			switch (this.ItemState)
			{
				case smobiledevice.DataItemState.Added:
					action = smobiledevice.SyncItemAction.Add;
					break;
				case smobiledevice.DataItemState.Modified:
					action = smobiledevice.SyncItemAction.Modify;
					break;
				case smobiledevice.DataItemState.Deleted:
					action = smobiledevice.SyncItemAction.Delete;
					break;
			}

			// The task only wraps RunSyncWork, and nothing runs until it is started, as Save does.
			SyncItemTask task = new SyncItemTask(
													action,
													new smobiledevice.AsyncTaskWorkCallback(this.RunSyncWork),
													null,
													callback,
													userState);
			return task;
		}

		/// <summary>
		/// Actual Save
		/// </summary>
		/// <param name="task"></param>
		internal bool RunSyncWork(smobiledevice.AsyncTask task, object userState)
		{
			bool result = false;

			// Without a transaction the result stays false, and the failure branch below rolls
			// back.
			PimItemReader transaction = store.Transaction;
			if (null != transaction)
			{
				result = ResultOfSave(((SyncItemTask)task).ItemAction, transaction);

				// If the save left the transaction closed, the session is completed here.
				if (!transaction.IsOpen)
					transaction.CompleteSession();
			}
			if (result)
			{
				// On success, the current lists and record become the new baseline. On failure,
				// every list and the record go back to their last accepted state, which for a
				// loaded contact is the state set at the end of the native constructor.
				this.groupList.AcceptChanges();
				this.emailList.AcceptChanges();
				this.phoneNumberList.AcceptChanges();
				this.imAddressList.AcceptChanges();
				this.addressList.AcceptChanges();
				this.organizationList.AcceptChanges();
				this.websiteList.AcceptChanges();
				this.nicknameList.AcceptChanges();
				this.noteList.AcceptChanges();
				this.birthdayList.AcceptChanges();
				this.sipList.AcceptChanges();
				this.AcceptChanges();
			}
			else
			{
				this.groupList.RejectChanges();
				this.emailList.RejectChanges();
				this.phoneNumberList.RejectChanges();
				this.imAddressList.RejectChanges();
				this.addressList.RejectChanges();
				this.organizationList.RejectChanges();
				this.websiteList.RejectChanges();
				this.nicknameList.RejectChanges();
				this.noteList.RejectChanges();
				this.birthdayList.RejectChanges();
				this.sipList.RejectChanges();
				this.RejectChanges();
			}

			return result;
		}

		private bool ResultOfSave(smobiledevice.SyncItemAction call, PimItemReader transaction)
		{
			bool result = false;
			// The callback is set before the call, so identifiers the transaction reports during
			// the operation are written into this contact.
			transaction.ItemChanged = new ItemActionCallback(ErrGetIndexOfKey);

			switch (call)
			{
				case smobiledevice.SyncItemAction.Add:
					result = transaction.Add(this);
					if (result)
					{
						// A successful add that still leaves ItemUID null triggers CompleteSync on
						// the manager.
						if (null == this.ItemUID)
						{
							store.CompleteSync();
						}
					}
					break;
				case smobiledevice.SyncItemAction.Modify:
					result = transaction.SaveItem((smobiledevice.Symbian.IPIMItem)this);
					break;
				// Delete is carried out through the transaction's Update call.
				case smobiledevice.SyncItemAction.Delete:
					result = transaction.Update(this);
					break;
			}

			return result;
		}

		/// <summary>
		///  Take over the identifiers the device reports for this item
		/// </summary>
		/// <param name="action"></param>
		/// <param name="item"></param>
		private void ErrGetIndexOfKey(TransferAction action, ItemIdentifier item)
		{
			// Only Download, Delete and Create reports change identifiers; any other action is
			// ignored.
			if (action != TransferAction.Download && action != TransferAction.Delete && action != TransferAction.Create)
			{
				return;
			}
			// Category becomes ItemId, which also changes Id since both use Record.RecordId; Flags
			// becomes FolderId.
			this.ItemId = item.Category;
			this.FolderId = item.Flags;
			// The UID is replaced only when the report carries one. A Revision of 0 or a null
			// Handle keeps the current UID, so a newly added item can keep a null UID and trigger
			// CompleteSync in ResultOfSave.
			if (item.Revision > 0 && item.Handle != IntPtr.Zero)
			{
				byte[] uid = new byte[item.Revision];
				Marshal.Copy(item.Handle, uid, 0, uid.Length);
				this.ItemUID = uid;
			}
		}
		#endregion

		#region ISessionItem
		/// <summary>
		/// Session Item
		/// </summary>
		public smobiledevice.IAsyncTask Save(smobiledevice.SyncItemCompletedHandler callback, object userState)
		{
			// Creates and starts the task in one step; callback and userState pass through to the
			// task.
			smobiledevice.AsyncTask task = CreateSyncTask(callback, userState);
			task.Start();
			return (smobiledevice.IAsyncTask)task;
		}
		#endregion
	}
}
