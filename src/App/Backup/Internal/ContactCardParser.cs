/*
 * Parses one contact record from a raw backup byte buffer into a ContactData object, as a
 * CallLogParserBase subclass that is driven through ReadRecord and read back through Record.
 * ReadRecord walks a record header and a run of length-prefixed fields. Only the fourth field, and
 * only when its type byte is 10, is split into tagged sub-fields, and their text lands in the
 * parser's own address, phone, email, organization, website, date and nickname fields.
 * BuildContact then copies the non-empty parts of that shared state into arrays on the contact and
 * fills in the account name, account type and timestamps. ReadRecord returns the offset where
 * reading stopped, even after an exception, which it traces instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using ZALRELIN.Device.BlackBerry.Serialization;

namespace App.Backup.Internal
{
	/// <summary>
	/// The class constraint on TRecord lets Record use an as-cast.
	/// </summary>
	internal class ContactCardParser<TRecord> : CallLogParserBase<TRecord> where TRecord : class
	{
		/// <summary>
		/// Created anew each time ReadRecord reaches the fourth field with type 10, and null until
		/// the first such field.
		/// </summary>
		private ContactData contactData;
		/// <summary>
		/// These lists and the single property records below are created once with the parser.
		/// ReadRecord fills the single records, and BuildContact appends the non-empty ones and
		/// copies each list into an array on the contact.
		/// </summary>
		private List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.AddressPropertyRecord> addresses = new List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.AddressPropertyRecord>();
		private List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord> emails = new List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord>();
		private List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.OrganizationPropertyRecord> organizations = new List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.OrganizationPropertyRecord>();
		private List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord> websites = new List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord>();
		private List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord> phoneNumbers = new List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord>();
		private List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.DatePropertyRecord> dates = new List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.DatePropertyRecord>();
		private List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.StringPropertyRecord> nickNames = new List <ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.StringPropertyRecord>();
		/// <summary>
		/// Home and work addresses are filled property by property from separate tags and are added
		/// to addresses only if at least one of their eight string properties is non-empty.
		/// </summary>
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.AddressPropertyRecord homeAddress = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.AddressPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.AddressPropertyRecord workAddress = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.AddressPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord email = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.OrganizationPropertyRecord organization = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.OrganizationPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord website = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord();
		/// <summary>
		/// Each phone record matches the sub-field tag with the same number. It gets its label from
		/// the string table and Primary set to 1, and a repeated tag overwrites the earlier value.
		/// </summary>
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord phoneField6 = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord phoneField16 = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord phoneField7 = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord phoneField17 = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord phoneField8 = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord phoneField19 = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord phoneField3 = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord phoneField20 = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord phoneField18 = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.NormalPropertyRecord();
		/// <summary>
		/// Set from tags 82 and 83 only when the text parses with the format read from the string
		/// table; BuildContact keeps each only past its own threshold.
		/// </summary>
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.DatePropertyRecord primaryDate = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.DatePropertyRecord();
		private ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.DatePropertyRecord secondaryDate = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.DatePropertyRecord();
		public ContactCardParser(string name) : base(name)
		{
		}
		/// <summary>
		/// Returns the offset just after the last bytes read, so the caller can continue from
		/// there.
		/// </summary>
		public override int ReadRecord(byte[] buffer, int offset)
		{
			short header;
			int result;
			try
			{
				// BitConverter reads in the machine's byte order, which is little-endian on common
				// hardware, and every length and id below is read the same way.
				header = System.BitConverter.ToInt16(buffer, offset);
				offset += 2;
				// A negative header means eight bytes in all are skipped before the record header,
				// and the method stops early if 13 or fewer bytes then remain. Example: header -1
				// at offset 0 moves offset to 8, and with a 21-byte buffer 8 + 13 >= 21, so it
				// returns 8.
				if (header < 0)
				{
					offset += 6;
					if (offset + 13 >= buffer.Length)
					{
						return offset;
					}
				}
				// The record header is 11 bytes: a 4-byte length, a 1-byte type, 2-byte flags and
				// a 4-byte id. Only the length guides the field loop below.
				int recordLength = System.BitConverter.ToInt32(buffer, offset);
				offset += 4;
				byte recordType = buffer[offset];
				offset++;
				short recordFlags = System.BitConverter.ToInt16(buffer, offset);
				offset += 2;
				int recordId = System.BitConverter.ToInt32(buffer, offset);
				offset += 4;
				short fieldLength = 0;
				// consumed starts at 7 and grows by 3 plus each field's length, and the loop ends
				// once it reaches recordLength. Example: with recordLength 40, a 10-byte field
				// brings it to 20 and a 17-byte field brings it to 40, which ends the loop.
				int consumed = 7;
				int fieldIndex = 0;
				while (consumed > 0)
				{
					fieldIndex++;
					fieldLength = System.BitConverter.ToInt16(buffer, offset);
					offset += 2;
					byte fieldType = buffer[offset];
					offset++;
					// A field that would run past the end of the buffer ends the loop without
					// moving offset over its body, although its 3-byte header has already been
					// passed.
					if (offset + fieldLength <= buffer.Length)
					{
						if (fieldLength > 0)
						{
							// Only the fourth field, and only if its type byte is 10, is read for
							// contact values; every other field is stepped over.
							if (fieldIndex == 4 && fieldType == 10)
							{
								int fieldConsumed = 0;
								int position = offset;
								contactData = new ContactData();
								// Each sub-field is a 2-byte length, a 1-byte tag and that many
								// data bytes, so fieldConsumed grows by length + 3 until it covers
								// the whole field.
								while (fieldConsumed < fieldLength)
								{
									int length = System.BitConverter.ToInt16(buffer, position);
									position += 2;
									byte tag = buffer[position];
									position++;
									fieldConsumed += length + 3;
									string text = string.Empty;
									byte[] raw = new byte[length];
									System.Array.Copy(buffer, position, raw, 0, length);
									// Each byte becomes the char with the same code from 0 to 255,
									// and this reading is kept for tags outside the list below.
									for (int index = 0; index < raw.Length; index++)
									{
										text = text + (char)raw[index];
									}
									// Each listed tag is a lower tag plus 128 and is handled in
									// the switch like that lower tag, but its data starts with a
									// flag byte: 1 means the rest is big-endian UTF-16, and
									// anything else means UTF-8. Example: length 5, tag 160 and
									// data 01 00 41 00 42 give "AB" and add 8 to fieldConsumed. A
									// zero length makes raw[0] throw, which lands in the catch.
									if (tag == 160 || tag == 161 || tag == 197 || tag == 163 || tag == 166 || tag == 167 || tag == 169 || tag == 170 || tag == 198 || tag == 199 || tag == 200 || tag == 187 || tag == 214)
									{
										if (raw[0] == 1)
										{
											text = System.Text.Encoding.BigEndianUnicode.GetString(buffer, position + 1, length - 1);
										}
										else
										{
											text = System.Text.Encoding.UTF8.GetString(buffer, position + 1, length - 1);
										}
									}
									// NUL characters are stripped from both ends, so padding alone
									// does not make a value pass the emptiness checks in the
									// switch and in BuildContact.
									text = text.Trim(new char[]{
										'\0'
									});
									// position advances by the raw length whichever decoding was
									// used, which keeps it in step with fieldConsumed.
									position += length;
									switch (tag)
									{
									case 32:
									case 160:
										// The first name value fills GivenName, and it also
										// replaces GivenName while that still equals string-table
										// entry 352. The next value fills FamilyName if that is
										// empty, and any later values are dropped.
										if (string.IsNullOrEmpty(contactData.Contact.GivenName) || contactData.Contact.GivenName == EmbeddedStringTable.ReadLengthPrefixedString(352))
										{
											contactData.Contact.GivenName = text;
										}
										else if (string.IsNullOrEmpty(contactData.Contact.FamilyName))
										{
											contactData.Contact.FamilyName = text;
										}
										break;
									case 61:
										// Tag 61 only fills an empty Address, while tag 62 falls
										// back to ExtendedData once Address is set.
										if (string.IsNullOrEmpty(homeAddress.Address))
										{
											homeAddress.Address = text;
										}
										break;
									case 62:
										if (string.IsNullOrEmpty(homeAddress.Address))
										{
											homeAddress.Address = text;
										}
										else
										{
											homeAddress.ExtendedData = text;
										}
										break;
									case 69:
									case 197:
										homeAddress.City = text;
										break;
									case 70:
									case 198:
										homeAddress.Province = text;
										break;
									case 71:
									case 199:
										homeAddress.PostalCode = text;
										break;
									case 72:
									case 200:
										homeAddress.Country = text;
										break;
									case 35:
									case 163:
										if (string.IsNullOrEmpty(workAddress.Address))
										{
											workAddress.Address = text;
										}
										break;
									case 36:
										if (string.IsNullOrEmpty(workAddress.Address))
										{
											workAddress.Address = text;
										}
										else
										{
											workAddress.ExtendedData = text;
										}
										break;
									case 38:
									case 166:
										workAddress.City = text;
										break;
									case 39:
									case 167:
										workAddress.Province = text;
										break;
									case 40:
										workAddress.PostalCode = text;
										break;
									case 41:
									case 169:
										workAddress.Country = text;
										break;
									// Email, company, job, title and website each keep only the
									// last sub-field with their tag.
									case 1:
										email.Value = text;
										break;
									case 33:
									case 161:
										organization.Company = text;
										break;
									case 42:
									case 170:
										organization.Job = text;
										break;
									case 55:
										organization.Title = text;
										break;
									case 54:
										website.Value = text;
										break;
									case 6:
										phoneField6.LabelName = EmbeddedStringTable.ReadLengthPrefixedString(358);
										phoneField6.Value = text;
										phoneField6.Name = phoneField6.LabelName;
										phoneField6.Primary = 1;
										break;
									case 16:
										phoneField16.LabelName = EmbeddedStringTable.ReadLengthPrefixedString(377);
										phoneField16.Value = text;
										phoneField16.Name = phoneField16.LabelName;
										phoneField16.Primary = 1;
										break;
									case 7:
										phoneField7.LabelName = EmbeddedStringTable.ReadLengthPrefixedString(398);
										phoneField7.Value = text;
										phoneField7.Name = phoneField7.LabelName;
										phoneField7.Primary = 1;
										break;
									case 17:
										phoneField17.LabelName = EmbeddedStringTable.ReadLengthPrefixedString(417);
										phoneField17.Value = text;
										phoneField17.Name = phoneField17.LabelName;
										phoneField17.Primary = 1;
										break;
									case 8:
										phoneField8.LabelName = EmbeddedStringTable.ReadLengthPrefixedString(438);
										phoneField8.Value = text;
										phoneField8.Name = phoneField8.LabelName;
										phoneField8.Primary = 1;
										break;
									case 19:
										phoneField19.LabelName = EmbeddedStringTable.ReadLengthPrefixedString(451);
										phoneField19.Value = text;
										phoneField19.Name = phoneField19.LabelName;
										phoneField19.Primary = 1;
										break;
									case 18:
										phoneField18.LabelName = EmbeddedStringTable.ReadLengthPrefixedString(466);
										phoneField18.Value = text;
										phoneField18.Name = phoneField18.LabelName;
										phoneField18.Primary = 1;
										break;
									case 20:
										phoneField20.LabelName = EmbeddedStringTable.ReadLengthPrefixedString(487);
										phoneField20.Value = text;
										phoneField20.Name = phoneField20.LabelName;
										phoneField20.Primary = 1;
										break;
									case 3:
										phoneField3.LabelName = EmbeddedStringTable.ReadLengthPrefixedString(504);
										phoneField3.Value = text;
										phoneField3.Name = phoneField3.LabelName;
										phoneField3.Primary = 1;
										break;
									case 59:
									case 187:
										string[] groupNames = null;
										// After a split, empty pieces are kept, so a text a,,b
										// that passes this check yields three groups with an
										// unnamed middle one.
										if (text.Contains(EmbeddedStringTable.ReadLengthPrefixedString(355)))
										{
											groupNames = text.Split(new char[]{
												','
											});
										}
										else
										{
											groupNames = new string[]{
												text
											};
										}
										foreach (string groupName in groupNames)
										{
											ZALRELIN.Device.BlackBerry.Serialization.ContactGroupRecord group = new ZALRELIN.Device.BlackBerry.Serialization.ContactGroupRecord();
											group.Name = groupName;
											contactData.ContactGroups.Add(group);
										}
										break;
									case 77:
										// Uses the raw bytes rather than the decoded text, so the
										// image data is stored exactly as read.
										contactData.Contact.PictureData = raw;
										break;
									case 82:
										System.DateTime primaryValue;
										// Parsing uses the invariant culture and adjusts the value
										// to UTC. Text that does not match the format leaves
										// primaryDate unchanged, and the same holds for tag 83.
										if (System.DateTime.TryParseExact(text, EmbeddedStringTable.ReadLengthPrefixedString(521), (System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out primaryValue))
										{
											primaryDate.Value = primaryValue;
										}
										break;
									case 83:
										System.DateTime secondaryValue;
										if (System.DateTime.TryParseExact(text, EmbeddedStringTable.ReadLengthPrefixedString(521), (System.IFormatProvider)System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out secondaryValue))
										{
											secondaryDate.Value = secondaryValue;
										}
										break;
									case 86:
									case 214:
										ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.StringPropertyRecord nickName = new ZALRELIN.Device.BlackBerry.Serialization.ContactRecord.StringPropertyRecord();
										nickName.Value = text;
										nickNames.Add(nickName);
										break;
									}
								}
							}
							// offset moves over the whole field body whether or not it was parsed
							// as the contact field.
							offset += fieldLength;
							consumed += 3 + (int)fieldLength;
							if (consumed >= recordLength)
							{
								break;
							}
						}
						else
						{
							// A zero or negative field length ends the record.
							break;
						}
					}
					else
					{
						break;
					}
				}
				// Runs whenever the field loop ends, including after an early break.
				BuildContact();
				result = offset;
			}
			catch (System.Exception ex)
			{
				// The error is only traced. BuildContact is not called here, though contactData
				// may already hold values set before the failure.
				System.Diagnostics.Trace.WriteLine(EmbeddedStringTable.ReadLengthPrefixedString(303) + ex.Message);
				result = offset;
			}
			return result;
		}
		private void BuildContact()
		{
			// Does nothing while contactData is still null.
			if (contactData != null)
			{
				// An address counts when any of its eight string properties is non-empty,
				// including Street and POBox, which the tags above never set.
				if (!string.IsNullOrEmpty(homeAddress.Address) || !string.IsNullOrEmpty(homeAddress.City) || !string.IsNullOrEmpty(homeAddress.Country) || !string.IsNullOrEmpty(homeAddress.Province) || !string.IsNullOrEmpty(homeAddress.Street) || !string.IsNullOrEmpty(homeAddress.PostalCode) || !string.IsNullOrEmpty(homeAddress.POBox) || !string.IsNullOrEmpty(homeAddress.ExtendedData))
				{
					addresses.Add(homeAddress);
				}
				if (!string.IsNullOrEmpty(workAddress.Address) || !string.IsNullOrEmpty(workAddress.City) || !string.IsNullOrEmpty(workAddress.Country) || !string.IsNullOrEmpty(workAddress.Province) || !string.IsNullOrEmpty(workAddress.Street) || !string.IsNullOrEmpty(workAddress.PostalCode) || !string.IsNullOrEmpty(workAddress.POBox) || !string.IsNullOrEmpty(workAddress.ExtendedData))
				{
					addresses.Add(workAddress);
				}
				contactData.Contact.Addresses = addresses.ToArray();
				if (!string.IsNullOrEmpty(email.Value))
				{
					emails.Add(email);
				}
				contactData.Contact.Emails = emails.ToArray();
				// An organization is kept only when it has a Company, so a Job or Title on its own
				// is dropped.
				if (!string.IsNullOrEmpty(organization.Company))
				{
					organizations.Add(organization);
				}
				contactData.Contact.Organizations = organizations.ToArray();
				if (!string.IsNullOrEmpty(website.Value))
				{
					websites.Add(website);
				}
				contactData.Contact.Websites = websites.ToArray();
				// Phones are added in the fixed tag order 7, 17, 6, 16, 8, 19, 3, 20, 18, and that
				// order is the order of PhoneNumbers.
				if (!string.IsNullOrEmpty(phoneField7.Value))
				{
					phoneNumbers.Add(phoneField7);
				}
				if (!string.IsNullOrEmpty(phoneField17.Value))
				{
					phoneNumbers.Add(phoneField17);
				}
				if (!string.IsNullOrEmpty(phoneField6.Value))
				{
					phoneNumbers.Add(phoneField6);
				}
				if (!string.IsNullOrEmpty(phoneField16.Value))
				{
					phoneNumbers.Add(phoneField16);
				}
				if (!string.IsNullOrEmpty(phoneField8.Value))
				{
					phoneNumbers.Add(phoneField8);
				}
				if (!string.IsNullOrEmpty(phoneField19.Value))
				{
					phoneNumbers.Add(phoneField19);
				}
				if (!string.IsNullOrEmpty(phoneField3.Value))
				{
					phoneNumbers.Add(phoneField3);
				}
				if (!string.IsNullOrEmpty(phoneField20.Value))
				{
					phoneNumbers.Add(phoneField20);
				}
				if (!string.IsNullOrEmpty(phoneField18.Value))
				{
					phoneNumbers.Add(phoneField18);
				}
				contactData.Contact.PhoneNumbers = phoneNumbers.ToArray();
				// The primary date must be later than 1 January 1800, while the secondary date
				// only needs to be later than 1 January 0001.
				if (primaryDate.Value > new System.DateTime(1800, 1, 1))
				{
					dates.Add(primaryDate);
				}
				if (secondaryDate.Value > new System.DateTime(1, 1, 1))
				{
					dates.Add(secondaryDate);
				}
				contactData.Contact.Dates = dates.ToArray();
				// Account name and account type both come from string-table entry 191.
				contactData.Contact.AccountName = EmbeddedStringTable.ReadLengthPrefixedString(191);
				contactData.Contact.AccountType = EmbeddedStringTable.ReadLengthPrefixedString(191);
				// Creation and modification times are the local time of parsing, not values read
				// from the record.
				contactData.Contact.CreateTime = System.DateTime.Now;
				contactData.Contact.ModifiedTime = System.DateTime.Now;
				// Nicknames build up one per tag 86 or 214 sub-field, unlike the single-valued
				// fields.
				contactData.Contact.NickNames = nickNames.ToArray();
			}
		}
		internal override TRecord Record
		{
			get
			{
				// The as-cast gives null when contactData is null or is not a TRecord.
				return this.contactData as TRecord;
			}
		}
	}
}
