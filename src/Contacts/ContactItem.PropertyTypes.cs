/*
 * Defines the record, property and list types behind a contact's fields. Each property keeps its
 * values in a nested record whose RecordId starts as a random non-negative number. Its Clone
 * copies the object memberwise, then clones the record so copy and original do not share it. The
 * lists build on generic bases that add default items, lookup by name and add-by-value overloads,
 * and each also offers ChangeId to rewrite one item's Id. Date, address, normal and string
 * properties can be built from a native entry, taking Id from Left and the Right key as their
 * Name, and dates convert back through TryToNative.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using smobiledevice = ZALRELIN.Device;
using DORLAVIO.Localization;
#region Contact Implement

namespace Contacts
{


	// Various Classes Which Implements Interface that part of Contact
	partial class ContactItem
	{

		#region Contact Item Class

		/// <summary>
		///  The Recorder of Contact ,It holds all information of Contact
		/// </summary>
		internal class ContactRecord : smobiledevice.DataRecord
		{
			/// <summary>
			/// Also exposed as both Id and ItemId on the contact, so it holds either the random
			/// start value or the device's category.
			/// </summary>
			public int RecordId;
			public int Revision;
			public string AccountName;
			public smobiledevice.ContactName Name;
			public string FormalName;
			public string Picture;
			/// <summary>
			/// Raw photo bytes; the key 10 native photo entry is read into and built from this
			/// array.
			/// </summary>
			public byte[] PictureData;
			public string RingTone;
			/// <summary>
			/// Set to local time by the contact constructor that takes only a manager; native
			/// entries do not fill it.
			/// </summary>
			public DateTime CreateTime;
			public DateTime ModifiedTime;
			public string GivenPronunciation;
			public string FamilyPronunciation;
			public string MiddlePronunciation;
			public bool Favorited;
			public string AccountType;
			public int FolderId;
			/// <summary>
			/// Device UID bytes, set on load and from transaction reports. It is null for a contact
			/// created by the manager-only constructor until a report supplies one.
			/// </summary>
			public byte[] ItemUID;

			/// <summary>
			///  Create a new Contact Recorder
			/// </summary>
			public ContactRecord()
			{
				// Seeding from a new Guid's hash keeps records created in quick succession from
				// sharing a seed; Next returns a value from 0 to int.MaxValue - 1.
				Random random = new Random(Guid.NewGuid().GetHashCode());
				this.RecordId = random.Next();
			}

			/// <summary>
			/// Clone a new Contact Recorder
			/// </summary>
			public override object Clone()
			{
				ContactRecord record = (ContactRecord)base.Clone();
				return record;
			}
		}
		#endregion

		#region List Bases

		/// <summary>
		/// Contact Property List Common Imp
		/// </summary>
		internal partial class PropertyListBase<TItem, TInterface> :
				smobiledevice.DataItemList<TItem, TInterface>, smobiledevice.IContactPropertyList<TInterface>
				where TItem : class, smobiledevice.IDataItem, TInterface, new()
				where TInterface : class, smobiledevice.IContactProperty
		{
			/// <summary>
			/// Owning contact. Only the constructor that takes a store sets it, so lists made with
			/// the parameterless constructor have it null.
			/// </summary>
			protected ContactItem store;

			public PropertyListBase()
			{
			}
			/// <summary>
			/// Initializer Of Contact Singular Property
			/// </summary>
			/// <param name="store"></param>
			public PropertyListBase(ContactItem store)
			{
				this.store = store;
			}

			#region Add ,Clone method
			public virtual TItem Add()
			{
				// Relies on TItem's public parameterless constructor (the new() constraint). The
				// item joins the list with default values and is returned for the caller to fill.
				TItem item = Activator.CreateInstance<TItem>();
				this.Add(item);
				return item;
			}

			TInterface smobiledevice.IContactPropertyList<TInterface>.Add()
			{
				return this.Add();
			}

			/// <summary>
			/// Find by id goes through internalFind, the same lookup ChangeId uses.
			/// </summary>
			TInterface smobiledevice.IContactPropertyList<TInterface>.Find(int id)
			{
				return this.internalFind(id);
			}

			void smobiledevice.IContactPropertyList<TInterface>.RejectChanges()
			{
				base.RejectChanges();
			}
			#endregion
		}

		internal class NamedPropertyListBase<TItem, TInterface> : PropertyListBase<TItem, TInterface>
				, smobiledevice.INamedPropertyList<TInterface>
				where TItem : class, TInterface, new()
				where TInterface : class, smobiledevice.INamedProperty
		{
			public NamedPropertyListBase()
			{
			}

			public NamedPropertyListBase(IEnumerable<TInterface> items)
				: base(items)
			{
			}

			/// <summary>
			/// Add a item to List Ands Init The Name property
			/// </summary>
			/// <param name="labelId"></param>
			/// <returns></returns>
			public TInterface Add(int labelId)
			{
				// Labels are stored as text, so Add(33) and Add("33") give the same Name.
				return this.Add(labelId.ToString());
			}

			/// <summary>
			/// Add a item to List And Init The name property
			/// </summary>
			/// <param name="name"></param>
			/// <returns></returns>
			public TInterface Add(string name)
			{
				// The item is created and added through base.Add first, and its Name is set only
				// afterwards, while it is already in the list.
				TItem item = base.Add();
				TInterface property = (TInterface)item;
				property.Name = name;
				return property;
			}


			/// <summary>
			/// Find The Item By name
			/// </summary>
			/// <param name="name"></param>
			/// <returns></returns>
			public TInterface FindByName(string name)
			{
				// Linear scan with ordinal, case-sensitive string equality. It returns the first
				// match or null, so duplicate names hide all but the first.
				foreach (TInterface property in (IEnumerable<TInterface>)this)
				{
					if (property.Name == name)
					{
						return property;
					}
				}
				return null;
			}

		}

		internal class NormalPropertyListBase<TItem, TInterface> : NamedPropertyListBase<TItem, TInterface>
				where TItem : class, TInterface, new()
				where TInterface : class, smobiledevice.IContactNormalProperty
		{
			public NormalPropertyListBase()
			{
			}

			public NormalPropertyListBase(IEnumerable<TInterface> items)
				: base(items)
			{
			}

			public TInterface AddValue(string name, string value)
			{
				// Adds a named item, then sets its Value; the IM list's interface Add overloads
				// come through here.
				TInterface item = this.Add(name);
				item.Value = value;
				return item;
			}

			public TInterface AddValue(int labelId, string value)
			{
				return this.AddValue(labelId.ToString(), value);
			}
		}

		internal interface IReindexable
		{
			/// <summary>
			/// Implementations look the item up with internalFind and set its Id; when nothing
			/// matches they do nothing.
			/// </summary>
			void ChangeId(int index, int id);
		}
		#endregion

		#region DateProperty

		/// <summary>
		/// For Birth day Info
		/// </summary>
		internal class ContactDateProperty : smobiledevice.DataItem<ContactDateProperty.DateRecord>,
								smobiledevice.IContactDateProperty, ICloneable
		{
			public ContactDateProperty()
			{
			}
			/// <summary>
			///  New A Contact Date Property
			/// </summary>
			/// <param name="name"></param>
			/// <param name="value"></param>
			public ContactDateProperty(string name, DateTime value)
			{
				this.Record.Name = name;
				this.Record.Value = value;
			}

			/// <summary>
			/// Fill the using Native Structure 
			/// </summary>
			/// <param name="entry"></param>
			public ContactDateProperty(NativeDimensions entry)
			{
				// Left becomes the record id and Right the Name as text. For example, Right 19
				// gives Name "19", the key TryToNative writes back.
				this.Record.RecordId = entry.Left;
				DateRecord record = this.Record;
				int key = entry.Right;
				record.Name = key.ToString();
				// Build is the year, Major the month, Minor the day, and Patch, Revision and Flags
				// the hour, minute and second.
				DeviceVersion stamp = NativeInterop.ReadTimestamp(entry);
				DateTime dateTime;
				try
				{
					// Time parts are capped at 23, 59 and 59, so an out-of-range time still yields
					// a date. A bad year, month or day, such as day 30 in month 2, throws and
					// falls back to MinValue.
					dateTime = new DateTime(
											(int)stamp.Build,
											(int)stamp.Major,
											(int)stamp.Minor,
											(int)Math.Min((byte)23, stamp.Patch),
											(int)Math.Min((byte)59, stamp.Revision),
											(int)Math.Min((byte)59, stamp.Flags)
											);
				}
				catch
				{
					// MinValue marks an unreadable date; TryToNative skips it, so such a date is
					// not written back.
					dateTime = DateTime.MinValue;
				}
				this.Value = dateTime;
			}

			/// <summary>
			/// Clone a date property
			/// </summary>
			/// <returns></returns>
			public virtual object Clone()
			{
				// MemberwiseClone would share the Record reference, so the record is cloned and
				// replaced.
				ContactDateProperty item = (ContactDateProperty)base.MemberwiseClone();
				item.Record = (DateRecord)this.Record.Clone();
				return item;
			}


			/// <summary>
			/// Convert To Native Data Structure
			/// </summary>
			/// <param name="entry"></param>
			/// <returns></returns>
			public bool TryToNative(out NativeDimensions entry)
			{
				entry = new NativeDimensions();
				DateTime dateTime = this.Value;

				// Items whose ItemExists is false and MinValue dates produce no entry and return
				// false.
				if (this.ItemExists && dateTime != DateTime.MinValue)
				{
					DeviceVersion stamp = new DeviceVersion();
					stamp.Size = Marshal.SizeOf((object)stamp);
					// Each part is narrowed to its native field width: the year to ushort, the
					// other parts to byte.
					stamp.Build = (ushort)dateTime.Year;
					stamp.Major = (byte)dateTime.Month;
					stamp.Minor = (byte)dateTime.Day;
					stamp.Patch = (byte)dateTime.Hour;
					stamp.Revision = (byte)dateTime.Minute;
					stamp.Flags = (byte)dateTime.Second;

					// Type 1 places the date among the name fields. The key comes from Name when
					// it is numeric, otherwise 19.
					return ContactItem.FillNativeField(ref entry, this.Id, 1, this.Name, 19, (object)stamp);
				}

				return false;
			}

			/// <summary>
			/// Property of Value
			/// </summary>
			public DateTime Value
			{
				get
				{
					return this.Record.Value;
				}
				set
				{
					this.Record.Value = value;
				}
			}

			#region Property Of Name,Id
			/// <summary>
			/// Id property
			/// </summary>
			public int Id
			{
				get
				{
					return this.Record.RecordId;
				}
				set
				{
					this.Record.RecordId = value;
				}
			}
			/// <summary>
			/// Name property
			/// </summary>
			public string Name
			{
				get
				{
					return this.Record.Name;
				}
				set
				{
					this.Record.Name = value;
				}
			}
			#endregion

			/// <summary>
			///  Return the string to show ON View
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				// Builds display text from an ML.GetText label, the Name and the long date string.
				string localizedString = ML.GetText(StringTable.GetString(1377), StringTable.GetString(1394));
				return string.Format(StringTable.GetString(1403), localizedString, this.Name, this.Value.ToLongDateString());
			}

			public class DateRecord : smobiledevice.DataRecord
			{
				public int RecordId;
				public string Name;
				public DateTime Value;
				public bool Primary;

				/// <summary>
				/// Constructor To Create a New DateRecord
				/// </summary>
				public DateRecord()
				{
					// Every new date starts with a random id until a native Left value or ChangeId
					// replaces it.
					Random random = new Random(Guid.NewGuid().GetHashCode());
					this.RecordId = random.Next();
				}
			}
		}

		internal class ContactDatePropertyList : NamedPropertyListBase<ContactDateProperty, smobiledevice.IContactDateProperty>,
			smobiledevice.IContactDatePropertyList, IReindexable
		{
			public ContactDatePropertyList()
			{
			}

			/// <summary>
			/// Copies each item by cloning, so the new list shares no properties with the source;
			/// every item must implement ICloneable. AcceptChanges at the end makes the copies the
			/// baseline rather than pending adds.
			/// </summary>
			public ContactDatePropertyList(IEnumerable<smobiledevice.IContactDateProperty> items)
			{
				foreach (smobiledevice.IContactDateProperty prop in items)
				{
					smobiledevice.IContactDateProperty clone = (smobiledevice.IContactDateProperty)((ICloneable)prop).Clone();
					base.Add(clone);
				}
				base.AcceptChanges();
			}

			public smobiledevice.IContactDateProperty Add(string name, DateTime value)
			{
				ContactDateProperty item = new ContactDateProperty(name, value);
				base.Add(item);
				return item;
			}

			public smobiledevice.IContactDateProperty Add(int labelId, DateTime value)
			{
				return this.Add(labelId.ToString(), value);
			}

			public void ChangeId(int index, int id)
			{
				ContactDateProperty item = this.internalFind(index);
				if (item != null)
				{
					item.Id = id;
				}
			}
		}

		#endregion
		#region Address

		/// <summary>
		/// For An Address Property
		/// </summary>
		internal class ContactAddressProperty : smobiledevice.DataItem<ContactAddressProperty.AddressRecord>,
					smobiledevice.IAddressProperty, ICloneable
		{
			public ContactAddressProperty()
			{
			}
			/// <summary>
			/// Create An ContactAddressProperty
			/// </summary>
			/// <param name="name"></param>
			public ContactAddressProperty(string name)
			{
				this.Record.Name = name;
			}

			/// <summary>
			///  With an Address Info
			/// </summary>
			/// <param name="entry"></param>
			public ContactAddressProperty(NativeDimensions entry)
			{
				// Reads the address structure and maps it back field by field, the inverse of
				// ListAddress. Description fills both ExtendedData and Address, and only
				// ExtendedData is read when the address is written out.
				ProductInfo address = NativeInterop.ReadRecord(entry);
				// The Right key is kept as Name, for example "257", which ListAddress parses back
				// in place of its 256 default.
				int name = entry.Right;
				this.Name = name.ToString();
				this.Id = entry.Left;
				this.Country = address.Vendor;
				this.Province = address.ProductName;
				this.City = address.SerialNumber;
				this.Street = address.Model;
				this.POBox = address.Manufacturer;
				this.PostalCode = address.Revision;
				this.ExtendedData = address.Description;
				this.Address = address.Description;
			}

			/// <summary>
			/// Clone a Address Property
			/// </summary>
			/// <returns></returns>
			public virtual object Clone()
			{
				ContactAddressProperty item = (ContactAddressProperty)base.MemberwiseClone();
				item.Record = (AddressRecord)this.Record.Clone();
				return item;
			}


			/// <summary>
			/// Id Property
			/// </summary>
			public int Id
			{
				get
				{
					return this.Record.RecordId;
				}
				set
				{
					this.Record.RecordId = value;
				}
			}
			/// <summary>
			/// Name Property
			/// </summary>
			public string Name
			{
				get
				{
					return this.Record.Name;
				}
				set
				{
					this.Record.Name = value;
				}
			}
			/// <summary>
			/// Address Property
			/// </summary>
			public string Address
			{
				get
				{
					return this.Record.Address;
				}
				set
				{
					this.Record.Address = value;
				}
			}
			/// <summary>
			/// Country Property
			/// </summary>
			public string Country
			{
				get
				{
					return this.Record.Country;
				}
				set
				{
					this.Record.Country = value;
				}
			}
			/// <summary>
			/// Province Property
			/// </summary>
			public string Province
			{
				get
				{
					return this.Record.Province;
				}
				set
				{
					this.Record.Province = value;
				}
			}
			/// <summary>
			/// City Property
			/// </summary>
			public string City
			{
				get
				{
					return this.Record.City;
				}
				set
				{
					this.Record.City = value;
				}
			}
			/// <summary>
			/// Street Property
			/// </summary>
			public string Street
			{
				get
				{
					return this.Record.Street;
				}
				set
				{
					this.Record.Street = value;
				}
			}
			/// <summary>
			/// PostalCode Property
			/// </summary>
			public string PostalCode
			{
				get
				{
					return this.Record.PostalCode;
				}
				set
				{
					this.Record.PostalCode = value;
				}
			}
			/// <summary>
			/// POBox Property
			/// </summary>
			public string POBox
			{
				get
				{
					return this.Record.POBox;
				}
				set
				{
					this.Record.POBox = value;
				}
			}
			/// <summary>
			/// ExtendedData Property
			/// </summary>
			public string ExtendedData
			{
				get
				{
					return this.Record.ExtendedData;
				}
				set
				{
					this.Record.ExtendedData = value;
				}
			}

			public class AddressRecord : smobiledevice.DataRecord
			{
				public int RecordId;
				public string Name;
				public string Address;
				public string Country;
				public string Province;
				public string City;
				public string Street;
				public string PostalCode;
				public string POBox;
				public string ExtendedData;

				public AddressRecord()
				{
					Random random = new Random(Guid.NewGuid().GetHashCode());
					this.RecordId = random.Next();
				}
			}
		}

		internal class ContactAddressPropertyList : NamedPropertyListBase<ContactAddressProperty, smobiledevice.IAddressProperty>,
				smobiledevice.IContactAddressPropertyList, IReindexable
		{
			public ContactAddressPropertyList()
			{
			}

			public ContactAddressPropertyList(IEnumerable<smobiledevice.IAddressProperty> items)
				: base(items)
			{
			}

			public void ChangeId(int index, int id)
			{
				ContactAddressProperty item = this.internalFind(index);
				if (item != null)
				{
					item.Id = id;
				}
			}
		}

		#endregion
		#region Organization

		/// <summary>
		/// Organization Contact
		/// </summary>
		internal class ContactOrganizationProperty : smobiledevice.DataItem<ContactOrganizationProperty.OrganizationRecord>,
					smobiledevice.IOrganizationProperty, ICloneable
		{
			public ContactOrganizationProperty()
			{
			}

			/// <summary>
			/// Organization Constructor
			/// </summary>
			/// <param name="name"></param>
			/// <param name="company"></param>
			/// <param name="title"></param>
			public ContactOrganizationProperty(string name, string company, string title)
			{
				this.Record.Name = name;
				this.Record.Company = company;
				this.Record.Title = title;
			}

			public virtual object Clone()
			{
				ContactOrganizationProperty item = (ContactOrganizationProperty)base.MemberwiseClone();
				item.Record = (OrganizationRecord)this.Record.Clone();
				return item;
			}

			public int Id
			{
				get
				{
					return this.Record.RecordId;
				}
				set
				{
					this.Record.RecordId = value;
				}
			}

			public string Name
			{
				get
				{
					return this.Record.Name;
				}
				set
				{
					this.Record.Name = value;
				}
			}

			public string Department
			{
				get
				{
					return this.Record.Department;
				}
				set
				{
					this.Record.Department = value;
				}
			}

			public string Company
			{
				get
				{
					return this.Record.Company;
				}
				set
				{
					this.Record.Company = value;
				}
			}

			public string Job
			{
				get
				{
					return this.Record.Job;
				}
				set
				{
					this.Record.Job = value;
				}
			}

			public string Title
			{
				get
				{
					return this.Record.Title;
				}
				set
				{
					this.Record.Title = value;
				}
			}

			public string Symbol
			{
				get
				{
					return this.Record.Symbol;
				}
				set
				{
					this.Record.Symbol = value;
				}
			}

			public string CompanyPronunciation
			{
				get
				{
					return this.Record.CompanyPronunciation;
				}
				set
				{
					this.Record.CompanyPronunciation = value;
				}
			}

			public string OfficeLocation
			{
				get
				{
					return this.Record.OfficeLocation;
				}
				set
				{
					this.Record.OfficeLocation = value;
				}
			}

			/// <summary>
			///  Return the string to show on view
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				string localizedString = ML.GetText(StringTable.GetString(1430), StringTable.GetString(1473));
				return string.Format(StringTable.GetString(1498), new object[] { localizedString, this.Title, this.Company, this.Department, this.Job });
			}

			public class OrganizationRecord : smobiledevice.DataRecord
			{
				public int RecordId;
				public string Name;
				public string Company;
				public string Department;
				public string Job;
				public string Title;
				public string Symbol;
				public string CompanyPronunciation;
				public string OfficeLocation;

				public OrganizationRecord()
				{
					Random random = new Random(Guid.NewGuid().GetHashCode());
					this.RecordId = random.Next();
				}
			}
		}

		internal class ContactOrganizationPropertyList : NamedPropertyListBase<ContactOrganizationProperty, smobiledevice.IOrganizationProperty>,
				smobiledevice.IContactOrganizationPropertyList, IReindexable
		{
			public ContactOrganizationPropertyList()
			{
			}

			public ContactOrganizationPropertyList(IEnumerable<smobiledevice.IOrganizationProperty> items)
				: base(items)
			{
			}

			/// <summary>
			/// Add An Organizaion Property
			/// </summary>
			/// <param name="name"></param>
			/// <param name="company"></param>
			/// <param name="title"></param>
			/// <returns></returns>
			public smobiledevice.IOrganizationProperty Add(string name, string company, string title)
			{
				// Builds the property directly rather than through the default-item Add, so all
				// three parts are set before it joins the list.
				ContactOrganizationProperty item = new ContactOrganizationProperty(name, company, title);
				base.Add(item);
				return item;
			}

			/// <summary>
			///  Add A Organization
			/// </summary>
			/// <param name="labelId"></param>
			/// <param name="company"></param>
			/// <param name="title"></param>
			/// <returns></returns>
			public smobiledevice.IOrganizationProperty Add(int labelId, string company, string title)
			{
				return this.Add(labelId.ToString(), company, title);
			}

			public void ChangeId(int index, int id)
			{
				ContactOrganizationProperty item = this.internalFind(index);
				if (item != null)
				{
					item.Id = id;
				}
			}
		}
		#endregion
		#region Normal

		/// <summary>
		/// For Email, Phone Number, Website and Sip
		/// </summary>
		internal class ContactNormalProperty : smobiledevice.DataItem<ContactNormalProperty.NormalRecord>,
					smobiledevice.IContactNormalProperty, ICloneable
		{
			public ContactNormalProperty()
			{
			}

			public ContactNormalProperty(string name, string value)
			{
				this.Record.Name = name;
				this.Record.Value = value;
			}

			/// <summary>
			///  Fill With A Native Structure
			/// </summary>
			/// <param name="entry"></param>
			public ContactNormalProperty(NativeDimensions entry)
			{
				// Id comes from Left, Name from the Right key as text and Value from the entry's
				// string; the contact's AddField reverses this.
				this.Record.RecordId = entry.Left;
				NormalRecord record = this.Record;
				int key = entry.Right;
				record.Name = key.ToString();
				this.Record.Value = NativeInterop.GetString(entry);
			}

			public virtual object Clone()
			{
				ContactNormalProperty item = (ContactNormalProperty)base.MemberwiseClone();
				item.Record = (NormalRecord)this.Record.Clone();
				return item;
			}

			public int Id
			{
				get
				{
					return this.Record.RecordId;
				}
				set
				{
					this.Record.RecordId = value;
				}
			}

			public string Name
			{
				get
				{
					return this.Record.Name;
				}
				set
				{
					this.Record.Name = value;
				}
			}

			public string Value
			{
				get
				{
					return this.Record.Value;
				}
				set
				{
					this.Record.Value = value;
				}
			}

			public int Primary
			{
				get
				{
					return this.Record.Primary;
				}
				set
				{
					this.Record.Primary = value;
				}
			}

			/// <summary>
			/// Primary travels with the record and its clones, but the native conversion neither
			/// reads nor writes it.
			/// </summary>
			public class NormalRecord : smobiledevice.DataRecord
			{
				public int RecordId;
				public string Name;
				public string Value;
				public int Primary;

				public NormalRecord()
				{
					Random random = new Random(Guid.NewGuid().GetHashCode());
					this.RecordId = random.Next();
				}
			}
		}

		internal class ContactNormalPropertyList : NamedPropertyListBase<ContactNormalProperty, smobiledevice.IContactNormalProperty>,
				smobiledevice.IContactNormalPropertyList,
				IReindexable
		{
			public ContactNormalPropertyList()
			{
			}

			public ContactNormalPropertyList(IEnumerable<smobiledevice.IContactNormalProperty> items)
				: base(items)
			{
			}

			public smobiledevice.IContactNormalProperty Add(string name, string value)
			{
				ContactNormalProperty item = new ContactNormalProperty(name, value);
				base.Add(item);
				return item;
			}

			public smobiledevice.IContactNormalProperty Add(int labelId, string value)
			{
				return this.Add(labelId.ToString(), value);
			}

			public void ChangeId(int index, int id)
			{
				ContactNormalProperty item = this.internalFind(index);
				if (item != null)
				{
					item.Id = id;
				}
			}
		}
		#endregion
		#region Im

		/// <summary>
		///  For A Instant Messenger Property
		/// </summary>
		internal class ContactIMProperty : smobiledevice.DataItem<ContactIMProperty.IMRecord>,
					smobiledevice.IContactIMProperty, ICloneable
		{
			public ContactIMProperty()
			{
			}
			/// <summary>
			/// Create Contact IM Property
			/// </summary>
			/// <param name="name"></param>
			/// <param name="value"></param>
			public ContactIMProperty(string name, string value)
			{
				this.Record.Name = name;
				this.Record.Value = value;
			}

			/// <summary>
			///  Clone A IM
			/// </summary>
			/// <returns></returns>
			public virtual object Clone()
			{
				ContactIMProperty item = (ContactIMProperty)base.MemberwiseClone();
				item.Record = (IMRecord)this.Record.Clone();
				return item;
			}


			/// <summary>
			/// Id Property
			/// </summary>
			public int Id
			{
				get
				{
					return this.Record.RecordId;
				}
				set
				{
					this.Record.RecordId = value;
				}
			}
			/// <summary>
			/// Name Property
			/// </summary>
			public string Name // Stands For Im Service Type
			{
				get
				{
					return this.Record.Name;
				}
				set
				{
					this.Record.Name = value;
				}
			}
			/// <summary>
			/// ServiceType Property
			/// </summary>
			public string ServiceProvider // Stands For Im Service Type
			{
				// Reads the service from Name, and assignments are discarded, so the provider can
				// only change through Name.
				get
				{
					return this.Record.Name;
				}
				set
				{
				}
			}
			/// <summary>
			/// Value Property
			/// </summary>
			public string Value
			{
				get
				{
					return this.Record.Value;
				}
				set
				{
					this.Record.Value = value;
				}
			}
			/// <summary>
			/// Primary Property
			/// </summary>
			public int Primary
			{
				get
				{
					return this.Record.Primary;
				}
				set
				{
					this.Record.Primary = value;
				}
			}

			/// <summary>
			///  Return the string to show on view
			/// </summary>
			/// <returns></returns>
			public override string ToString()
			{
				string localizedString = ML.GetText(StringTable.GetString(1543), StringTable.GetString(1556));
				return string.Format(StringTable.GetString(1403), localizedString, this.Name, this.Value);
			}

			public class IMRecord : smobiledevice.DataRecord
			{
				public int RecordId;
				public string Name;
				public string Value;
				public int Primary;

				public IMRecord()
				{
					Random random = new Random(Guid.NewGuid().GetHashCode());
					this.RecordId = random.Next();
				}
			}
		}

		/// <summary>
		/// The contact's conversion code neither reads IM entries from nor writes them to the
		/// native table.
		/// </summary>
		internal class ContactIMPropertyList : NormalPropertyListBase<ContactIMProperty, smobiledevice.IContactIMProperty>,
				smobiledevice.IContactIMPropertyList, IReindexable,
				smobiledevice.IContactNormalPropertyList<smobiledevice.IContactIMProperty>
		{
			public ContactIMPropertyList()
			{
			}

			public ContactIMPropertyList(IEnumerable<smobiledevice.IContactIMProperty> items)
				: base(items)
			{
			}

			public void ChangeId(int index, int id)
			{
				ContactIMProperty item = this.internalFind(index);
				if (item != null)
				{
					item.Id = id;
				}
			}

			#region Override Of ContactNormalPropertyList

			/// <summary>
			/// Explicit interface Add overloads route to AddValue, which adds a default IM item and
			/// then sets its Name and Value.
			/// </summary>
			smobiledevice.IContactIMProperty smobiledevice.IContactNormalPropertyList<smobiledevice.IContactIMProperty>.Add(string name, string value)
			{
				return this.AddValue(name, value);
			}

			smobiledevice.IContactIMProperty smobiledevice.IContactNormalPropertyList<smobiledevice.IContactIMProperty>.Add(int labelId, string value)
			{
				return this.AddValue(labelId, value);
			}
			#endregion
		}
		#endregion
		#region Group Info

		/// <summary>
		/// Implement Group input and output Things
		/// </summary>
		internal class ContactGroupProperty : smobiledevice.DataItem<ContactGroupProperty.GroupRecord>, smobiledevice.IContactGroupProperty, ICloneable
		{
			/// <summary>
			/// Owning contact, which Name needs to reach the manager's group list. The list's Add
			/// override sets it on each item added there.
			/// </summary>
			internal ContactItem store;

			public ContactGroupProperty()
			{
			}
			/// <summary>
			///  ContactGroupProperty constructor that will be called inner
			///  when Create a new contact item
			/// </summary>
			/// <param name="store"></param>
			/// <param name="groupId"></param>
			public ContactGroupProperty(ContactItem store, int groupId)
			{
				// Only GroupId is stored; the group's name is looked up on every read.
				this.Record.GroupId = groupId;
				this.store = store;
			}

			/// <summary>
			/// Clone a new Recorder
			/// </summary>
			/// <returns></returns>
			public virtual object Clone()
			{
				ContactGroupProperty item = (ContactGroupProperty)base.MemberwiseClone();
				item.Record = (GroupRecord)this.Record.Clone();
				return item;
			}

			/// <summary>
			/// Property for Id
			/// </summary>
			public int Id
			{
				get
				{
					return this.Record.RecordId;
				}
				set
				{
					this.Record.RecordId = value;
				}
			}

			/// <summary>
			/// Property for GroupId
			/// </summary>
			public int GroupId
			{
				get
				{
					return this.Record.GroupId;
				}
				set
				{
					this.Record.GroupId = value;
				}
			}

			/// <summary>
			/// Because contact own the Grouplist ,not Group Contact List
			/// GroupName should get or set from a method of contact ,
			/// </summary>
			public string Name
			{
				get
				{
					// Resolves the name through the contact's manager each time. A GroupId with no
					// matching group gives null, and there is no setter.
					smobiledevice.IContactGroup groupItem = this.store.Store.Groups.Find(this.GroupId);
					if (groupItem != null)
						return groupItem.Name;
					return null;
				}
			}

			/// <summary>
			/// Create a new Contact Group Recorder
			/// </summary>
			public class GroupRecord : smobiledevice.DataRecord
			{
				/// <summary>
				/// RecordId identifies this membership entry, and GroupId is the group it refers
				/// to.
				/// </summary>
				public int RecordId;
				public int GroupId;

				public GroupRecord()
				{
					Random random = new Random(Guid.NewGuid().GetHashCode());
					this.RecordId = random.Next();
				}

			}
		}

		internal class ContactGroupPropertyList :
				PropertyListBase<ContactGroupProperty, smobiledevice.IContactGroupProperty>,
				smobiledevice.IContactGroupPropertyList, IReindexable

		{
			public ContactGroupPropertyList(ContactItem store)
				: base(store)
			{
			}

			public ContactGroupPropertyList(ContactItem store, IEnumerable<smobiledevice.IContactGroupProperty> items)
				: base(items)
			{
				this.store = store;
			}

			/// <summary>
			/// Binds each item added through this override to the list's contact, so its Name
			/// lookup can reach the manager.
			/// </summary>
			public override void Add(ContactGroupProperty item)
			{
				item.store = this.store;
				base.Add(item);
			}

			public smobiledevice.IContactGroupProperty Add(int groupid)
			{
				// Builds the property with the list's contact already set, then adds it.
				smobiledevice.IContactGroupProperty groupData = new ContactGroupProperty(this.store, groupid);
				base.Add(groupData);
				return groupData;
			}


			/// <summary>
			/// Linear scan by GroupId, not by the property Id.
			/// </summary>
			public bool Contains(int groupid)
			{
				foreach (ContactGroupProperty item in this as IEnumerable<smobiledevice.IContactGroupProperty>)
				{
					if (item.GroupId == groupid)
					{
						return true;
					}
				}
				return false;
			}

			public void ChangeId(int index, int id)
			{
				ContactGroupProperty item = this.internalFind(index);
				if (item != null)
				{
					item.Id = id;
				}
			}
		}

		#endregion
		#region StringProperty
		/// <summary>
		/// For a string property 
		/// </summary>
		internal class ContactStringProperty : smobiledevice.DataItem<ContactStringProperty.StringRecord>,
					smobiledevice.IContactStringProperty, ICloneable
		{
			public ContactStringProperty()
			{
			}
			/// <summary>
			/// Create a new ContactStringProperty
			/// </summary>
			/// <param name="value"></param>
			public ContactStringProperty(string value)
			{
				this.Record.Value = value;
			}

			/// <summary>
			/// Notes and nicknames keep no key, so only the Left id and the string are kept.
			/// </summary>
			public ContactStringProperty(NativeDimensions entry)
			{
				this.Record.RecordId = entry.Left;
				this.Record.Value = NativeInterop.GetString(entry);
			}

			/// <summary>
			///  Clone a new ContactStringProperty
			/// </summary>
			/// <returns></returns>
			public virtual object Clone()
			{
				ContactStringProperty item = (ContactStringProperty)base.MemberwiseClone();
				item.Record = (StringRecord)this.Record.Clone();
				return item;
			}

			/// <summary>
			/// Property of Id
			/// </summary>
			public int Id
			{
				get
				{
					return this.Record.RecordId;
				}
				set
				{
					this.Record.RecordId = value;
				}
			}
			/// <summary>
			/// Property of Value
			/// </summary>
			public string Value
			{
				get
				{
					return this.Record.Value;
				}
				set
				{
					this.Record.Value = value;
				}
			}

			public class StringRecord : smobiledevice.DataRecord
			{
				public int RecordId;
				public string Value;

				/// <summary>
				///  Create a new StringRecord
				/// </summary>
				public StringRecord()
				{
					Random random = new Random(Guid.NewGuid().GetHashCode());
					this.RecordId = random.Next();
				}
			}
		}

		internal class ContactStringPropertyList : PropertyListBase<ContactStringProperty, smobiledevice.IContactStringProperty>,
				smobiledevice.IContactStringPropertyList, IReindexable
		{
			public ContactStringPropertyList()
			{
			}


			/// <summary>
			/// Clones each source item and then accepts, so the copy starts unchanged and shares no
			/// properties with the source.
			/// </summary>
			public ContactStringPropertyList(IEnumerable<smobiledevice.IContactStringProperty> items)
			{
				foreach (smobiledevice.IContactStringProperty item in items)
				{
					smobiledevice.IContactStringProperty clone = (smobiledevice.IContactStringProperty)((ICloneable)item).Clone();
					base.Add(clone);
				}
				base.AcceptChanges();
			}

			public smobiledevice.IContactStringProperty Add(string value)
			{
				ContactStringProperty item = new ContactStringProperty(value);
				base.Add(item);
				return item;
			}

			public void ChangeId(int index, int id)
			{
				ContactStringProperty item = this.internalFind(index);
				if (item != null)
				{
					item.Id = id;
				}
			}
		}
		#endregion
	}
}
#endregion
