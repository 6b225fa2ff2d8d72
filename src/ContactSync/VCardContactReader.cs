/*
 * Parses one binary contact record out of a byte buffer into a ContactStore, which the Record
 * property exposes. ParseRecord walks a record header and then a chain of length-prefixed blocks.
 * Only the fourth block, and only when its type byte is 0x0A, is split into length-prefixed fields
 * whose type bytes choose the contact property or staging field that receives the decoded value.
 * Given and family names, the picture and groups go straight onto the store. Addresses, phones,
 * emails, dates, nicknames and similar values are staged in instance fields, and CompleteContact
 * copies them onto the contact as arrays after the block loop ends. ParseRecord returns the buffer
 * offset where it stopped reading, even when an exception is caught and logged.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace ContactSync
{
    /// <summary>
    /// Reads a single contact record per ParseRecord call. Values collected from the record's
    /// fields are held in the fields below and only turned into arrays on the contact by
    /// CompleteContact.
    /// </summary>
    class VCardContactReader<T> : ContactReaderBase<T> where T : class
    {
        /// <summary>
        /// Created anew in ParseRecord only on reaching the fourth block with type 0x0A. While it
        /// is null, CompleteContact does nothing and Record yields null.
        /// </summary>
        private ContactStore _contactStore;
        /// <summary>
        /// CompleteContact fills each list from the matching single records and assigns it to the
        /// contact as an array. _nickNames is different: it gains one entry per 0x56 or 0xD6 field
        /// as the fields are read.
        /// </summary>
        private List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.AddressPropertyRecord> _addresses = new List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.AddressPropertyRecord>();
        private List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord> _emails = new List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord>();
        private List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.OrganizationPropertyRecord> _organizations = new List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.OrganizationPropertyRecord>();
        private List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord> _websites = new List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord>();
        private List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord> _phoneNumbers = new List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord>();
        private List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.DatePropertyRecord> _dates = new List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.DatePropertyRecord>();
        private List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.StringPropertyRecord> _nickNames = new List<ZALRELIN.Device.WinPhone.Serialization.ContactRecord.StringPropertyRecord>();
        /// <summary>
        /// Home and work addresses are built up piece by piece from separate field types.
        /// CompleteContact keeps each one only if at least one of its eight text parts is
        /// non-empty.
        /// </summary>
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.AddressPropertyRecord _homeAddress = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.AddressPropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.AddressPropertyRecord _workAddress = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.AddressPropertyRecord();
        /// <summary>
        /// A later field of the same type overwrites the earlier value. CompleteContact adds each
        /// of these only when its key value is non-empty: Value for email and website, Company for
        /// the organization.
        /// </summary>
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord _email = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.OrganizationPropertyRecord _organization = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.OrganizationPropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord _website = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord();
        /// <summary>
        /// One record per phone field type, named after the type byte that fills it, and the last
        /// field of a type wins. CompleteContact adds the non-empty ones in its own fixed order,
        /// not in the order these fields are declared.
        /// </summary>
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord _phone06 = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord _phone10 = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord _phone07 = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord _phone11 = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord _phone08 = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord _phone13 = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord _phone03 = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord _phone14 = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord _phone12 = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.NormalPropertyRecord();
        /// <summary>
        /// Filled from fields 0x52 and 0x53, and only when the text parses with the exact date
        /// format. CompleteContact keeps the primary date only if it is after 1 January 1800, and
        /// the secondary one only if it is above DateTime.MinValue.
        /// </summary>
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.DatePropertyRecord _primaryDate = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.DatePropertyRecord();
        private ZALRELIN.Device.WinPhone.Serialization.ContactRecord.DatePropertyRecord _secondaryDate = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.DatePropertyRecord();
        /// <summary>
        /// Hands the path to the base class and adds no setup of its own.
        /// </summary>
        public VCardContactReader(string path) : base(path)
        {
        }
        /// <summary>
        /// Reads a record header at offset, then reads blocks until the running byte count reaches
        /// recordLength, a block is empty, or a block would run past the buffer. Because offset is
        /// reassigned as bytes are read, the value returned, on success or from the catch, is the
        /// point where reading stopped.
        /// </summary>
        public override Int32 ParseRecord(Byte[] buffer, Int32 offset)
        {
            Int16 header;

            try
            {
                // BitConverter reads in the machine's byte order. A negative header means six
                // further bytes come before the length, and these are skipped without being read.
                header = BitConverter.ToInt16(buffer, offset);

                offset = offset + 2;

                if (header < 0)
                {
                    offset = offset + 6;

                    // If the bound check fails, the call returns here. It skips both the block
                    // loop and CompleteContact, so no contact is finished on this call.
                    if ((offset + 13) >= buffer.Length) return offset;
                }

                // recordLength limits the block loop through the consumed counter.
                Int32 recordLength = BitConverter.ToInt32(buffer, offset);

                offset = offset + 4;

                Byte recordType = buffer[offset];

                offset = offset + 1;

                Int16 version = BitConverter.ToInt16(buffer, offset);

                offset = offset + 2;

                Int32 reserved = BitConverter.ToInt32(buffer, offset);

                offset = offset + 4;

                Int16 blockLength = 0x00;

                // consumed starts at 7 and grows by 3 plus each block length. For example, with
                // recordLength 50, two 20-byte blocks give 7+23=30 and then 53, so the loop stops
                // after the second block.
                Int32 consumed = 0x07;

                // Blocks are counted from 1, so the check below matches the fourth block.
                Int32 blockIndex = 0x00;

                while (consumed > 0)
                {
                    blockIndex = blockIndex + 0x01;

                    // Each block starts with a two-byte length and a type byte before its data.
                    // The length does not count those three bytes, which is why consumed adds 3.
                    blockLength = BitConverter.ToInt16(buffer, offset);

                    offset = offset + 2;

                    Byte blockType = buffer[offset];

                    offset = offset + 1;

                    // A block that would run past the buffer ends the loop with offset already
                    // past its three header bytes, and CompleteContact still runs afterwards.
                    if ((offset + blockLength) > buffer.Length) break;

                    // A zero or negative block length also ends the loop.
                    if (blockLength > 0)
                    {
                        // Only the fourth block with type 0x0A carries fields; every other block
                        // is skipped by its length. The new ContactStore made here receives the
                        // names, picture and groups read directly below.
                        if ((blockIndex == 0x04) && (blockType == 0x0A))
                        {
                            Int32 read = 0x00;

                            Int32 position = offset;

                            _contactStore = new ContactStore();

                            // Each field is a two-byte length, a type byte and then the data. read
                            // grows by the length plus 3, so a field length of 10 adds 13, and the
                            // loop ends once read reaches or passes blockLength. A field that
                            // overruns the buffer raises an exception in Array.Copy or
                            // BitConverter, which the catch below handles.
                            while (read < blockLength)
                            {
                                Int16 fieldLength = BitConverter.ToInt16(buffer, position);

                                position = position + 2;

                                Byte fieldType = buffer[position];

                                position = position + 1;

                                read = read + fieldLength + 0x03;

                                String value = String.Empty;

                                Byte[] raw = new Byte[fieldLength];

                                Array.Copy(buffer, position, raw, 0x00, fieldLength);

                                // By default each byte becomes one char with the same code (0 to
                                // 255), so single-byte text carries over without an encoding
                                // table.
                                for (Int32 i = 0x00; i < raw.Length; i++) value = value + (Char) raw[i];

                                // For these type bytes the first data byte is a flag. 0x01 means
                                // the rest is big-endian UTF-16, and any other value means UTF-8;
                                // the flag byte itself is left out of the text. An empty field of
                                // one of these types fails on raw[0], and the catch handles it.
                                if (((fieldType == 0xA0) || (fieldType == 0xA1)) || (((((((((((fieldType == 0xC5) || (fieldType == 0xA3)) || (fieldType == 0xA6)) || (fieldType == 0xA7)) || (fieldType == 0xA9)) || (fieldType == 0xAA)) || (fieldType == 0xC6)) || (fieldType == 0xC7)) || (fieldType == 0xC8)) || (fieldType == 0xBB)) || (fieldType == 0xD6)))
                                {
                                    if (raw[0x00] == 0x01) value = Encoding.BigEndianUnicode.GetString(buffer, position + 0x1, fieldLength - 0x1);

                                    else value = Encoding.UTF8.GetString(buffer, position + 0x1, fieldLength - 0x1);
                                }

                                // NUL characters are stripped from both ends, including zero bytes
                                // that the byte-per-char conversion left at either edge.
                                value = value.Trim(new Char[] { '\0' });

                                // position moves on to the next field only here, after the value
                                // is built, so the decode calls above still index the current
                                // field.
                                position = position + fieldLength;

                                // Two switches run on every field. The first handles website,
                                // title, groups, home address parts, picture, dates and nicknames.
                                // The second handles names, work address, email, company, job and
                                // phones. A type matched by neither switch is dropped.
                                switch (fieldType)
                                {
                                    case 0x36:
                                        _website.Value = value;

                                        break;
                                    case 0x37:
                                        _organization.Title = value;

                                        break;
                                    case 0x3B:
                                    case 0xBB:
                                        String[] groupNames = null;

                                        // When the value contains the text of resource 1738, it is
                                        // split at commas and each piece becomes one group, kept
                                        // as given with any spaces or empty pieces. Otherwise the
                                        // whole value becomes a single group.
                                        if (value.Contains(StringResources.GetString(1738))) groupNames = value.Split(new Char[] { ',' });

                                        else groupNames = new String[] { value };

                                        foreach (String groupName in groupNames)
                                        {
                                            ZALRELIN.Device.WinPhone.Serialization.ContactGroupRecord group = new ZALRELIN.Device.WinPhone.Serialization.ContactGroupRecord();

                                            group.Name = groupName;

                                            _contactStore.ContactGroups.Add(group);
                                        }

                                        break;
                                    case 0x3D:
                                        // 0x3D only fills an empty Address. 0x3E fills Address if
                                        // it is still empty, and ExtendedData otherwise. So 0x3D
                                        // "1 Main St" followed by 0x3E "Apt 4" gives Address "1
                                        // Main St" and ExtendedData "Apt 4", while 0x3E first
                                        // takes Address and a later 0x3D is ignored.
                                        if (String.IsNullOrEmpty(_homeAddress.Address))
                                            _homeAddress.Address = value;

                                        break;
                                    case 0x3E:
                                        if (String.IsNullOrEmpty(_homeAddress.Address))
                                            _homeAddress.Address = value;
                                        else
                                            _homeAddress.ExtendedData = value;

                                        break;
                                    case 0x45:
                                    case 0xC5:
                                        _homeAddress.City = value;

                                        break;
                                    case 0x46:
                                    case 0xC6:
                                        _homeAddress.Province = value;

                                        break;
                                    case 0x47:
                                    case 0xC7:
                                        _homeAddress.PostalCode = value;

                                        break;
                                    case 0x48:
                                    case 0xC8:
                                        _homeAddress.Country = value;

                                        break;
                                    case 0x4D:
                                        // The picture keeps the raw copied bytes, untouched by the
                                        // text decoding and trimming.
                                        _contactStore.Contact.PictureData = raw;

                                        break;
                                    case 0x52:
                                        // Parsed with the exact format from resource 1857 under
                                        // the invariant culture and adjusted to UTC. Text that
                                        // does not match leaves the date as it was.
                                        if (DateTime.TryParseExact(value, StringResources.GetString(1857), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime parsedPrimary))
                                            _primaryDate.Value = parsedPrimary;

                                        break;
                                    case 0x53:
                                        if (DateTime.TryParseExact(value, StringResources.GetString(1857), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime parsedSecondary))
                                            _secondaryDate.Value = parsedSecondary;

                                        break;
                                    case 0x56:
                                    case 0xD6:
                                        ZALRELIN.Device.WinPhone.Serialization.ContactRecord.StringPropertyRecord nickName = new ZALRELIN.Device.WinPhone.Serialization.ContactRecord.StringPropertyRecord();

                                        nickName.Value = value;

                                        _nickNames.Add(nickName);

                                        break;
                                }

                                switch (fieldType)
                                {
                                    case 0x20:
                                    case 0xA0:
                                        // The first name field fills GivenName when it is empty or
                                        // equals the resource 1735 text, and the next one fills
                                        // FamilyName. Any further name fields are ignored, so
                                        // "Ann" then "Lee" gives GivenName Ann and FamilyName Lee.
                                        if (String.IsNullOrEmpty(_contactStore.Contact.GivenName) || _contactStore.Contact.GivenName == StringResources.GetString(1735))
                                            _contactStore.Contact.GivenName = value;
                                        else if (String.IsNullOrEmpty(_contactStore.Contact.FamilyName))
                                            _contactStore.Contact.FamilyName = value;
                                        break;
                                    case 0x23:
                                    case 0xA3:
                                        // Same Address and ExtendedData rule as the home address,
                                        // here using 0x23/0xA3 and 0x24.
                                        if (String.IsNullOrEmpty(_workAddress.Address))
                                            _workAddress.Address = value;
                                        break;
                                    case 0x24:
                                        if (String.IsNullOrEmpty(_workAddress.Address))
                                            _workAddress.Address = value;
                                        else
                                            _workAddress.ExtendedData = value;
                                        break;
                                    case 0x26:
                                    case 0xA6:
                                        _workAddress.City = value;
                                        break;
                                    case 0x27:
                                    case 0xA7:
                                        _workAddress.Province = value;
                                        break;
                                    case 0x28:
                                        _workAddress.PostalCode = value;
                                        break;
                                    case 0x29:
                                    case 0xA9:
                                        _workAddress.Country = value;
                                        break;
                                    case 0x01:
                                        _email.Value = value;
                                        break;
                                    case 0x21:
                                    case 0xA1:
                                        _organization.Company = value;
                                        break;
                                    case 0x2A:
                                    case 0xAA:
                                        _organization.Job = value;
                                        break;
                                    case 0x06:
                                        // Each phone case sets LabelName and Name to the same
                                        // resource string, stores the value and sets Primary to 1,
                                        // so every filled phone carries Primary 1.
                                        _phone06.LabelName = StringResources.GetString(1741);
                                        _phone06.Value = value;
                                        _phone06.Name = _phone06.LabelName;
                                        _phone06.Primary = 0x01;

                                        break;
                                    case 0x10:
                                        _phone10.LabelName = StringResources.GetString(1760);
                                        _phone10.Value = value;
                                        _phone10.Name = _phone10.LabelName;
                                        _phone10.Primary = 0x01;

                                        break;
                                    case 0x07:
                                        _phone07.LabelName = StringResources.GetString(1781);
                                        _phone07.Value = value;
                                        _phone07.Name = _phone07.LabelName;
                                        _phone07.Primary = 0x01;

                                        break;
                                    case 0x11:
                                        _phone11.LabelName = StringResources.GetString(1800);
                                        _phone11.Value = value;
                                        _phone11.Name = _phone11.LabelName;
                                        _phone11.Primary = 0x01;

                                        break;
                                    case 0x08:
                                        _phone08.LabelName = StringResources.GetString(510);
                                        _phone08.Value = value;
                                        _phone08.Name = _phone08.LabelName;
                                        _phone08.Primary = 0x01;

                                        break;
                                    case 0x13:
                                        _phone13.LabelName = StringResources.GetString(1821);
                                        _phone13.Value = value;
                                        _phone13.Name = _phone13.LabelName;
                                        _phone13.Primary = 0x01;

                                        break;
                                    case 0x12:
                                        _phone12.LabelName = StringResources.GetString(1836);
                                        _phone12.Value = value;
                                        _phone12.Name = _phone12.LabelName;
                                        _phone12.Primary = 0x01;

                                        break;
                                    case 0x14:
                                        _phone14.LabelName = StringResources.GetString(619);
                                        _phone14.Value = value;
                                        _phone14.Name = _phone14.LabelName;
                                        _phone14.Primary = 0x01;

                                        break;
                                    case 0x03:
                                        _phone03.LabelName = StringResources.GetString(579);
                                        _phone03.Value = value;
                                        _phone03.Name = _phone03.LabelName;
                                        _phone03.Primary = 0x01;

                                        break;
                                }
                            }
                        }

                        // Every non-empty block advances offset and consumed, including blocks
                        // whose contents are skipped. Once consumed reaches recordLength the loop
                        // stops, so bytes past the record length are not read as blocks.
                        offset = offset + blockLength;
                        consumed = consumed + 3 + blockLength;
                        if (consumed >= recordLength) break;
                    }
                    else break;
                }
                // Reached after every normal loop exit, so a record whose blocks end early still
                // has its staged values attached.
                CompleteContact();
                return offset;
            }
            catch (Exception ex)
            {
                // Any failure is written to the trace, prefixed with the resource 1680 text.
                // CompleteContact is skipped, so the values staged so far are not attached to the
                // contact.
                System.Diagnostics.Trace.WriteLine(StringResources.GetString(1680) + ex.Message);

                return offset;
            }
        }
        /// <summary>
        /// Copies staged values onto the contact as arrays. Each single record is added to its list
        /// only when it holds data. Every array is assigned even when empty, so each of these
        /// contact collections gets an empty array rather than keeping its earlier value.
        /// </summary>
        private void CompleteContact()
        {
            if (_contactStore != null)
            {
                if ((!String.IsNullOrEmpty(_homeAddress.Address) || !String.IsNullOrEmpty(_homeAddress.City) || !String.IsNullOrEmpty(_homeAddress.Country) || !String.IsNullOrEmpty(_homeAddress.Province) || !String.IsNullOrEmpty(_homeAddress.Street) || !String.IsNullOrEmpty(_homeAddress.PostalCode) || !String.IsNullOrEmpty(_homeAddress.POBox) || !String.IsNullOrEmpty(_homeAddress.ExtendedData)))
                    _addresses.Add(_homeAddress);

                if ((!String.IsNullOrEmpty(_workAddress.Address) || !String.IsNullOrEmpty(_workAddress.City) || !String.IsNullOrEmpty(_workAddress.Country) || !String.IsNullOrEmpty(_workAddress.Province) || !String.IsNullOrEmpty(_workAddress.Street) || !String.IsNullOrEmpty(_workAddress.PostalCode) || !String.IsNullOrEmpty(_workAddress.POBox) || !String.IsNullOrEmpty(_workAddress.ExtendedData)))
                    _addresses.Add(_workAddress);

                _contactStore.Contact.Addresses = _addresses.ToArray();

                if (!String.IsNullOrEmpty(_email.Value))
                    _emails.Add(_email);

                _contactStore.Contact.Emails = _emails.ToArray();

                if (!String.IsNullOrEmpty(_organization.Company))
                    _organizations.Add(_organization);

                _contactStore.Contact.Organizations = _organizations.ToArray();

                if (!String.IsNullOrEmpty(_website.Value))
                    _websites.Add(_website);

                _contactStore.Contact.Websites = _websites.ToArray();

                // Phones are added in this order, whatever order their fields had: 07, 11, 06, 10,
                // 08, 13, 03, 14, 12.
                if (!String.IsNullOrEmpty(_phone07.Value))
                    _phoneNumbers.Add(_phone07);

                if (!String.IsNullOrEmpty(_phone11.Value))
                    _phoneNumbers.Add(_phone11);

                if (!String.IsNullOrEmpty(_phone06.Value))
                    _phoneNumbers.Add(_phone06);

                if (!String.IsNullOrEmpty(_phone10.Value))
                    _phoneNumbers.Add(_phone10);

                if (!String.IsNullOrEmpty(_phone08.Value))
                    _phoneNumbers.Add(_phone08);

                if (!String.IsNullOrEmpty(_phone13.Value))
                    _phoneNumbers.Add(_phone13);

                if (!String.IsNullOrEmpty(_phone03.Value))
                    _phoneNumbers.Add(_phone03);

                if (!String.IsNullOrEmpty(_phone14.Value))
                    _phoneNumbers.Add(_phone14);

                if (!String.IsNullOrEmpty(_phone12.Value))
                    _phoneNumbers.Add(_phone12);

                _contactStore.Contact.PhoneNumbers = _phoneNumbers.ToArray();

                // The two cut-offs differ. A primary date of 1 January 1800 or earlier is dropped,
                // while any secondary date above DateTime.MinValue is kept.
                if (_primaryDate.Value > new DateTime(1800, 01, 01))
                    _dates.Add(_primaryDate);

                if (_secondaryDate.Value > DateTime.MinValue)
                    _dates.Add(_secondaryDate);

                _contactStore.Contact.Dates = _dates.ToArray();

                // Account name and type both take the resource 1878 text. Both timestamps use the
                // local time at completion, not any time from the record.
                _contactStore.Contact.AccountName = StringResources.GetString(1878);
                _contactStore.Contact.AccountType = StringResources.GetString(1878);
                _contactStore.Contact.CreateTime = DateTime.Now;
                _contactStore.Contact.ModifiedTime = DateTime.Now;

                _contactStore.Contact.NickNames = _nickNames.ToArray();
            }
        }
        /// <summary>
        /// Returns whatever store _contactStore holds at that point. The as cast yields null when
        /// no store exists or when T does not match its type.
        /// </summary>
        internal override T Record
        {
            get
            {
                return _contactStore as T;
            }
        }
    }
}
