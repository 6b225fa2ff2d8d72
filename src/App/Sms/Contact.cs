/*
 * Represents one address-book contact. A contact is a tracked record of name and account fields
 * plus eleven lists of sub-entries, such as phone numbers, e-mail addresses, postal addresses and
 * group links, and it is exchanged with a device as IQ packets. Loading from a ContactNode fills
 * the record and each list, then calls AcceptChanges on every filled list. After that, any add,
 * delete or change in a list marks an unchanged contact as modified. CreateSaveTask picks an add,
 * update or remove packet from the contact's state. The reply handlers move device-assigned ids
 * onto local entries through IIdRemapper, then accept the changes, or roll them back when an add
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using ZALRELIN.Device;
using ZALRELIN.Device.Android.Protocols.Packets;
using ZALRELIN.Serialization;
using ContactNode = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.ContactNode;
using GroupItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.GroupItem;
using TextItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.TextItem;
using NamelessItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.NamelessItem;
using AddressItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.AddressItem;
using OrganizationItem = ZALRELIN.Device.Android.Protocols.Packets.ContactResponse.OrganizationItem;

namespace App.Sms
{
    internal partial class Contact : DataItem<Contact.ContactRecord>, IContact, IDataItem, IIntIdKeyDataItem, IAccount, IMobileItemSync
    {
        #region Fields

        /// <summary>
        /// The owning address book. It supplies the device session that saves run on, the label
        /// list that labels are registered in, and the group list that group links read names from.
        /// </summary>
        private ContactManager addressBook;
        /// <summary>
        /// One list for each kind of sub-entry. Each list reports changes to OnListItemChanged once
        /// HookListEvents has run for it.
        /// </summary>
        private GroupPropertyList groups;
        private NormalPropertyList emails;
        private NormalPropertyList phoneNumbers;
        private IMPropertyList imAddresses;
        private NormalPropertyList sips;
        private AddressPropertyList addresses;
        private OrganizationPropertyList organizations;
        private DatePropertyList dates;
        private NormalPropertyList websites;
        private StringPropertyList nickNames;
        private StringPropertyList notes;

        #endregion

        #region Constructors

        internal Contact(ContactManager addressBook)
        {
            this.addressBook = addressBook;
            // Only the group list receives the contact, because its entries read group names
            // through it.
            groups = new GroupPropertyList(this);
            emails = new NormalPropertyList();
            phoneNumbers = new NormalPropertyList();
            imAddresses = new IMPropertyList();
            sips = new NormalPropertyList();
            addresses = new AddressPropertyList();
            organizations = new OrganizationPropertyList();
            websites = new NormalPropertyList();
            nickNames = new StringPropertyList();
            notes = new StringPropertyList();
            dates = new DatePropertyList();
            // Runs after every list field has been assigned, so that each list's ItemChanged
            // reaches OnListItemChanged.
            HookListEvents();
        }

        /// <summary>
        /// Loads a contact received from the device. A null sub-array leaves its list empty. Each
        /// list that receives entries has AcceptChanges called right after loading, the same call
        /// the reply handlers make after a successful save.
        /// </summary>
        internal Contact(ContactManager addressBook, ContactNode node) : this(addressBook)
        {
            // The record's fields come first. The sub-lists are filled from the same node below.
            Record.LoadFrom(addressBook, node);
            if (node.groups != null)
            {
                foreach (GroupItem group in node.groups)
                {
                    // Group links get this contact so they can read their group names through the
                    // address book.
                    groups.Add(new GroupProperty(this, group));
                }
                groups.AcceptChanges();
            }
            if (node.numbers != null)
            {
                foreach (TextItem number in node.numbers)
                {
                    phoneNumbers.Add(new TextProperty(number));
                    // Each label met while loading is offered to the address book's label list
                    // together with its kind. Groups, websites, nicknames and notes have no labels
                    // offered here.
                    addressBook.LabelList.CheckAdd(number.name, PropertyLabelType.Number);
                }
                phoneNumbers.AcceptChanges();
            }
            if (node.emails != null)
            {
                foreach (TextItem email in node.emails)
                {
                    emails.Add(new TextProperty(email));
                    addressBook.LabelList.CheckAdd(email.name, PropertyLabelType.Email);
                }
                emails.AcceptChanges();
            }
            if (node.ims != null)
            {
                foreach (TextItem im in node.ims)
                {
                    imAddresses.Add(new IMProperty(im));
                    addressBook.LabelList.CheckAdd(im.name, PropertyLabelType.Im);
                }
                imAddresses.AcceptChanges();
            }
            if (node.addresses != null)
            {
                foreach (AddressItem address in node.addresses)
                {
                    addresses.Add(new AddressProperty(address));
                    addressBook.LabelList.CheckAdd(address.name, PropertyLabelType.Address);
                }
                addresses.AcceptChanges();
            }
            if (node.organizations != null)
            {
                foreach (OrganizationItem organization in node.organizations)
                {
                    organizations.Add(new OrganizationProperty(organization));
                    addressBook.LabelList.CheckAdd(organization.name, PropertyLabelType.Organization);
                }
                organizations.AcceptChanges();
            }
            if (node.websites != null)
            {
                foreach (NamelessItem website in node.websites)
                {
                    // Websites arrive as NamelessItems, so these entries have no name. ToNode
                    // sends them back with ToNamelessNode.
                    websites.Add(new TextProperty(website));
                }
                websites.AcceptChanges();
            }
            if (node.nicknames != null)
            {
                foreach (NamelessItem nickName in node.nicknames)
                {
                    // Nicknames and notes are unlabelled and are held as StringProperty entries.
                    nickNames.Add(new StringProperty(nickName));
                }
                nickNames.AcceptChanges();
            }
            if (node.notes != null)
            {
                foreach (NamelessItem note in node.notes)
                {
                    notes.Add(new StringProperty(note));
                }
                notes.AcceptChanges();
            }
            if (node.dates != null)
            {
                foreach (TextItem date in node.dates)
                {
                    dates.Add(new DateProperty(date));
                    addressBook.LabelList.CheckAdd(date.name, PropertyLabelType.Dates);
                }
                dates.AcceptChanges();
            }
            if (node.sip != null)
            {
                foreach (TextItem sip in node.sip)
                {
                    sips.Add(new TextProperty(sip));
                    addressBook.LabelList.CheckAdd(sip.name, PropertyLabelType.SipAddress);
                }
                sips.AcceptChanges();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Subscribes OnListItemChanged to all eleven lists. It has to run again whenever a list
        /// field is replaced, as CreateCopy does. Otherwise changes to the new lists would not mark
        /// the contact modified.
        /// </summary>
        private void HookListEvents()
        {
            ((DataItemListInternal)groups).ItemChanged += new DataItemChangeEventHandler(OnListItemChanged);
            ((DataItemListInternal)emails).ItemChanged += new DataItemChangeEventHandler(OnListItemChanged);
            ((DataItemListInternal)phoneNumbers).ItemChanged += new DataItemChangeEventHandler(OnListItemChanged);
            ((DataItemListInternal)imAddresses).ItemChanged += new DataItemChangeEventHandler(OnListItemChanged);
            ((DataItemListInternal)sips).ItemChanged += new DataItemChangeEventHandler(OnListItemChanged);
            ((DataItemListInternal)addresses).ItemChanged += new DataItemChangeEventHandler(OnListItemChanged);
            ((DataItemListInternal)organizations).ItemChanged += new DataItemChangeEventHandler(OnListItemChanged);
            ((DataItemListInternal)websites).ItemChanged += new DataItemChangeEventHandler(OnListItemChanged);
            ((DataItemListInternal)nickNames).ItemChanged += new DataItemChangeEventHandler(OnListItemChanged);
            ((DataItemListInternal)notes).ItemChanged += new DataItemChangeEventHandler(OnListItemChanged);
            ((DataItemListInternal)dates).ItemChanged += new DataItemChangeEventHandler(OnListItemChanged);
        }

        private void OnListItemChanged(object sender, DataItemChangeEventArgs args)
        {
            DataItemAction action = args.Action;
            // Only additions, deletions and changes inside a list matter. Any other action leaves
            // the contact's state alone.
            if (action == DataItemAction.Add || action == DataItemAction.Delete || action == DataItemAction.Change)
            {
                // Only an Unchanged contact is set to Modified. An Added or Deleted contact keeps
                // its state, so a new contact is still sent as an add even after its lists are
                // edited.
                if (ItemState == DataItemState.Unchanged)
                {
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Builds a separate contact in the same address book. The record is cloned and every list
        /// is rebuilt from cloned entries. The constructor's fresh lists are replaced by these, so
        /// the events are hooked again on the replacements.
        /// </summary>
        public virtual object CreateCopy()
        {
            var copy = new Contact(addressBook);
            // The cloned record means edits to the copy's name or picture don't reach this
            // contact.
            copy.Record = (ContactRecord)Record.Clone();
            copy.groups = new GroupPropertyList(this, groups);
            copy.emails = new NormalPropertyList(emails);
            copy.addresses = new AddressPropertyList(addresses);
            copy.phoneNumbers = new NormalPropertyList(phoneNumbers);
            copy.imAddresses = new IMPropertyList(imAddresses);
            copy.organizations = new OrganizationPropertyList(organizations);
            copy.websites = new NormalPropertyList(websites);
            copy.nickNames = new StringPropertyList(nickNames);
            copy.notes = new StringPropertyList(notes);
            copy.dates = new DatePropertyList(dates);
            copy.sips = new NormalPropertyList(sips);
            // Without this second hook, the replacement lists would not notify the copy of
            // changes.
            copy.HookListEvents();
            return copy;
        }

        /// <summary>
        /// Starts the save on the address book's device session when a task was built. When the
        /// contact needs no device call, it returns null and nothing starts.
        /// </summary>
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
            PageReadTask task = CreateSaveTask(completed, userState);
            if (task != null)
            {
                task.Start(addressBook.Device.Session);
            }
            return task;
        }

        /// <summary>
        /// Chooses the packet from ItemState. Added sends an add that OnAddResponse handles,
        /// Modified sends an update that OnUpdateResponse handles, and Deleted sends a remove. An
        /// Unchanged contact, or a deleted contact with Id 0, gives null.
        /// </summary>
        public PageReadTask CreateSaveTask(SyncItemCompletedHandler completed, object userState)
        {
            switch (ItemState)
            {
                case DataItemState.Added:
                    return CreateSaveTask(MediaAction.add, new IQResponseEventHandler(OnAddResponse), completed, userState);
                case DataItemState.Deleted:
                    // With an Id of 0 there is no device record to remove. The deletion is settled
                    // locally: changes are accepted and the callback reports success with the
                    // Delete action, and no packet is sent.
                    if (Id != 0)
                    {
                        return CreateRemoveTask(null, completed, userState);
                    }
                    AcceptChanges();
                    if (completed != null)
                    {
                        completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Delete));
                    }
                    break;
                case DataItemState.Modified:
                    return CreateSaveTask(MediaAction.update, new IQResponseEventHandler(OnUpdateResponse), completed, userState);
            }
            return null;
        }

        private PageReadTask CreateRemoveTask(IQResponseEventHandler responseHandler, SyncItemCompletedHandler completed, object userState)
        {
            // The remove packet carries the node from ToNode. For a Deleted contact,
            // ContactRecord.ToNode copies no fields, so the contact part holds only its id. No
            // reply handler is given.
            var packet = new IQPacket(IQPacketType.set, new ContactQuery(MediaAction.remove, ToNode()));
            return new DataItemSyncTask(this, packet, responseHandler, completed, userState);
        }

        private PageReadTask CreateSaveTask(MediaAction action, IQResponseEventHandler responseHandler, SyncItemCompletedHandler completed, object userState)
        {
            // Add and update share this builder. The query receives the action and the contact
            // itself, and responseHandler processes the reply.
            var packet = new IQPacket(IQPacketType.set, new ContactXmlQuery(action, this));
            return new DataItemSyncTask(this, packet, responseHandler, completed, userState);
        }

        /// <summary>
        /// Handles the device's reply to an add. On success it reads the first returned node, and
        /// if that node carries both an old id and a new id, the contact takes the device's id,
        /// name id and account, and each list's entries are renamed from old to new ids. Then every
        /// list and the contact accept their changes. Any other reply state rolls back every list
        /// and the contact.
        /// </summary>
        private void OnAddResponse(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                ContactResponse response = args.GetResponse<ContactResponse>();
                // An empty or missing item array skips the renaming, but the changes are still
                // accepted below.
                if (response.items != null && response.items.Length > 0)
                {
                    ContactNode node = response.items[0];
                    // A zero in either id skips all of the renaming in this block, so the local
                    // random ids stay in place.
                    if (node.oldid != 0 && node.id != 0)
                    {
                        Id = node.id;
                        NameId = node.nameid;
                        AccountName = node.accountname;
                        AccountType = node.accounttype;
                        // Entries are renamed before the lists accept their changes, so the
                        // accepted entries hold the device's ids.
                        RemapIds(node.groups, groups);
                        RemapIds(node.numbers, phoneNumbers);
                        RemapIds(node.emails, emails);
                        RemapIds(node.ims, imAddresses);
                        RemapIds(node.sip, sips);
                        RemapIds(node.organizations, organizations);
                        RemapIds(node.nicknames, nickNames);
                        RemapIds(node.websites, websites);
                        RemapIds(node.notes, notes);
                        RemapIds(node.addresses, addresses);
                        RemapIds(node.dates, dates);
                    }
                }
                // The lists are accepted first and the contact last.
                groups.AcceptChanges();
                emails.AcceptChanges();
                phoneNumbers.AcceptChanges();
                imAddresses.AcceptChanges();
                sips.AcceptChanges();
                addresses.AcceptChanges();
                organizations.AcceptChanges();
                websites.AcceptChanges();
                nickNames.AcceptChanges();
                notes.AcceptChanges();
                dates.AcceptChanges();
                AcceptChanges();
            }
            else
            {
                // Every list is rolled back, then the contact's own record through
                // base.RejectChanges.
                groups.RejectChanges();
                emails.RejectChanges();
                phoneNumbers.RejectChanges();
                imAddresses.RejectChanges();
                sips.RejectChanges();
                addresses.RejectChanges();
                organizations.RejectChanges();
                websites.RejectChanges();
                nickNames.RejectChanges();
                notes.RejectChanges();
                dates.RejectChanges();
                base.RejectChanges();
            }
        }

        /// <summary>
        /// Handles the reply to an update. The first node whose id equals this contact's Id can
        /// bring a new picture reference and renamed sub-entries. Nodes with other ids are ignored.
        /// After a successful reply, all lists and the contact accept their changes.
        /// </summary>
        private void OnUpdateResponse(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                ContactResponse response = args.GetResponse<ContactResponse>();
                if (response.items != null)
                {
                    foreach (ContactNode node in response.items)
                    {
                        if (node.id == Id)
                        {
                            // A null or empty icon in the reply leaves Picture as it was.
                            if (!string.IsNullOrEmpty(node.icon))
                            {
                                // A reply icon equal to this embedded string is turned into null
                                // before it is stored, which clears Picture.
                                if (node.icon == EmbeddedStrings.DecodeString(1762))
                                {
                                    node.icon = null;
                                }
                                Record.Picture = node.icon;
                            }
                            // Entries added during the update get their device ids here, in the
                            // same way as after an add.
                            RemapIds(node.groups, groups);
                            RemapIds(node.numbers, phoneNumbers);
                            RemapIds(node.emails, emails);
                            RemapIds(node.ims, imAddresses);
                            RemapIds(node.sip, sips);
                            RemapIds(node.organizations, organizations);
                            RemapIds(node.nicknames, nickNames);
                            RemapIds(node.websites, websites);
                            RemapIds(node.notes, notes);
                            RemapIds(node.addresses, addresses);
                            RemapIds(node.dates, dates);
                            break;
                        }
                    }
                }
                groups.AcceptChanges();
                emails.AcceptChanges();
                phoneNumbers.AcceptChanges();
                imAddresses.AcceptChanges();
                sips.AcceptChanges();
                addresses.AcceptChanges();
                organizations.AcceptChanges();
                websites.AcceptChanges();
                nickNames.AcceptChanges();
                notes.AcceptChanges();
                dates.AcceptChanges();
                AcceptChanges();
            }
        }

        /// <summary>
        /// Applies each sub-node's old and new id pair to the matching list entry. The reply's item
        /// arrays are passed as DataSubNode arrays. A null array does nothing.
        /// </summary>
        private void RemapIds(DataSubNode[] nodes, IIdRemapper remapper)
        {
            if (nodes != null)
            {
                foreach (DataSubNode node in nodes)
                {
                    // Entries with an oldid of 0 keep their ids. For example, a node with oldid
                    // 12345 and id 7 changes list entry 12345 to 7, while a node with oldid 0 is
                    // skipped.
                    if (node.oldid != 0)
                    {
                        remapper.RemapId(node.oldid, node.id);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the contact as a new child element of parent. The form depends on the item state.
        /// </summary>
        public void WriteXml(XmlElement parent)
        {
            var serializer = new SimpleXmlSerializer();
            if (ItemState == DataItemState.Modified)
            {
                // For a modified contact, both the original record and the current record become
                // nodes. The sub-list arrays come from the current lists in both nodes, because
                // ToNode reads them from the fields whatever record it is given.
                ContactNode original = ToNode(OriginalRecord);
                ContactNode current = ToNode(Record);
                // If the picture data differ, the original node's icon reference is cleared before
                // both nodes reach the serializer.
                if (current.icondata != original.icondata)
                {
                    original.icon = null;
                }
                serializer.SerializeToNewChild(parent, typeof(ContactNode), current, original);
            }
            else if (ItemState == DataItemState.Deleted)
            {
                serializer.SerializeToNewChild(parent, ToNode(Record));
            }
            else
            {
                // Added and Unchanged contacts are written from the current record, the same way
                // as deleted ones.
                serializer.SerializeToNewChild(parent, ToNode());
            }
        }

        public ContactNode ToNode()
        {
            return ToNode(Record);
        }

        /// <summary>
        /// Builds a packet node from record. The contact's state decides which record fields are
        /// filled and, through GetSubChanges, which sub-entries are included. Each sub-entry is
        /// converted with its own state, so one list can mix added, modified and removed items.
        /// When a list yields nothing, its node array stays null, not empty. Labels of the labelled
        /// lists are offered to the address book as they are converted.
        /// </summary>
        public ContactNode ToNode(ContactRecord record)
        {
            // The contact's state drives the choice, not any state of the record, so WriteXml gets
            // the same field selection for both OriginalRecord and Record.
            DataItemState state = ItemState;
            ContactNode node = record.ToNode(state);
            if (groups != null)
            {
                var groupItems = new List<GroupItem>();
                foreach (GroupProperty group in groups.GetSubChanges(state))
                {
                    // Each group link is converted with its own state, so added links carry their
                    // group id and removed links only their id.
                    groupItems.Add(group.Record.ToNode(group.ItemState));
                }
                if (groupItems.Count > 0)
                {
                    node.groups = groupItems.ToArray();
                }
            }
            if (phoneNumbers != null)
            {
                var numberItems = new List<TextItem>();
                foreach (TextProperty number in phoneNumbers.GetSubChanges(state))
                {
                    // Each number is offered to the label list before it is converted. The e-mail,
                    // IM, address, organization, date and SIP loops do the same.
                    addressBook.LabelList.CheckAdd(number, PropertyLabelType.Number);
                    numberItems.Add(number.Record.ToNode(number.ItemState));
                }
                if (numberItems.Count > 0)
                {
                    node.numbers = numberItems.ToArray();
                }
            }
            if (emails != null)
            {
                var emailItems = new List<TextItem>();
                foreach (TextProperty email in emails.GetSubChanges(state))
                {
                    addressBook.LabelList.CheckAdd(email, PropertyLabelType.Email);
                    emailItems.Add(email.Record.ToNode(email.ItemState));
                }
                if (emailItems.Count > 0)
                {
                    node.emails = emailItems.ToArray();
                }
            }
            if (imAddresses != null)
            {
                var imItems = new List<TextItem>();
                foreach (IMProperty im in imAddresses.GetSubChanges(state))
                {
                    addressBook.LabelList.CheckAdd(im, PropertyLabelType.Im);
                    imItems.Add(im.Record.ToNode(im.ItemState));
                }
                if (imItems.Count > 0)
                {
                    node.ims = imItems.ToArray();
                }
            }
            if (addresses != null)
            {
                var addressItems = new List<AddressItem>();
                foreach (AddressProperty address in addresses.GetSubChanges(state))
                {
                    addressBook.LabelList.CheckAdd(address, PropertyLabelType.Address);
                    addressItems.Add(address.Record.ToNode(address.ItemState));
                }
                if (addressItems.Count > 0)
                {
                    node.addresses = addressItems.ToArray();
                }
            }
            if (organizations != null)
            {
                var organizationItems = new List<OrganizationItem>();
                foreach (OrganizationProperty organization in organizations.GetSubChanges(state))
                {
                    addressBook.LabelList.CheckAdd(organization, PropertyLabelType.Organization);
                    organizationItems.Add(organization.Record.ToNode(organization.ItemState));
                }
                if (organizationItems.Count > 0)
                {
                    node.organizations = organizationItems.ToArray();
                }
            }
            if (websites != null)
            {
                var websiteItems = new List<NamelessItem>();
                foreach (TextProperty website in websites.GetSubChanges(state))
                {
                    // Websites are sent in the nameless form, so their labels don't go out.
                    websiteItems.Add(website.Record.ToNamelessNode(website.ItemState));
                }
                if (websiteItems.Count > 0)
                {
                    node.websites = websiteItems.ToArray();
                }
            }
            if (nickNames != null)
            {
                var nickNameItems = new List<NamelessItem>();
                foreach (StringProperty nickName in nickNames.GetSubChanges(state))
                {
                    // Nicknames and notes are StringProperty entries, and their ToNode already
                    // produces nameless items.
                    nickNameItems.Add(nickName.Record.ToNode(nickName.ItemState));
                }
                if (nickNameItems.Count > 0)
                {
                    node.nicknames = nickNameItems.ToArray();
                }
            }
            if (notes != null)
            {
                var noteItems = new List<NamelessItem>();
                foreach (StringProperty note in notes.GetSubChanges(state))
                {
                    noteItems.Add(note.Record.ToNode(note.ItemState));
                }
                if (noteItems.Count > 0)
                {
                    node.notes = noteItems.ToArray();
                }
            }
            if (dates != null)
            {
                var dateItems = new List<TextItem>();
                foreach (DateProperty date in dates.GetSubChanges(state))
                {
                    addressBook.LabelList.CheckAdd(date, PropertyLabelType.Dates);
                    dateItems.Add(date.Record.ToNode(date.ItemState));
                }
                if (dateItems.Count > 0)
                {
                    node.dates = dateItems.ToArray();
                }
            }
            if (sips != null)
            {
                var sipItems = new List<TextItem>();
                foreach (TextProperty sip in sips.GetSubChanges(state))
                {
                    addressBook.LabelList.CheckAdd(sip, PropertyLabelType.SipAddress);
                    sipItems.Add(sip.Record.ToNode(sip.ItemState));
                }
                if (sipItems.Count > 0)
                {
                    node.sip = sipItems.ToArray();
                }
            }
            // Arrays are set only for lists with at least one selected entry. Every other array
            // field is left as the record's ToNode left it.
            return node;
        }

        #endregion

        #region Properties

        public ContactManager AddressBook
        {
            get { return addressBook; }
        }

        /// <summary>
        /// The contact's Id is the record's RecordId. An Id of 0 makes a deletion settle locally in
        /// CreateSaveTask, and a successful add reply can overwrite it.
        /// </summary>
        public int Id
        {
            get { return Record.RecordId; }
            set { Record.RecordId = value; }
        }

        public string AccountName
        {
            get { return Record.AccountName; }
            set { Record.AccountName = value; }
        }

        public string AccountType
        {
            get { return Record.AccountType; }
            set { Record.AccountType = value; }
        }

        /// <summary>
        /// The name id comes from the device, either when the contact is loaded or from the reply
        /// to an add.
        /// </summary>
        public int NameId
        {
            get { return Record.NameId; }
            set { Record.NameId = value; }
        }

        public string GivenName
        {
            get { return Record.NameParts.First; }
            set { Record.NameParts.First = value; }
        }

        public string MiddleName
        {
            get { return Record.NameParts.Middle; }
            set { Record.NameParts.Middle = value; }
        }

        public string FamilyName
        {
            get { return Record.NameParts.Last; }
            set { Record.NameParts.Last = value; }
        }

        /// <summary>
        /// The setter writes both the name parts' full name and the record's FullName. ToNode sends
        /// FullName as the node's name, so a value set here is what goes out. The getter reads only
        /// the name parts.
        /// </summary>
        public string FullName
        {
            get { return Record.NameParts.Full; }
            set { Record.NameParts.Full = value; Record.FullName = value; }
        }

        public string FormalName
        {
            get { return Record.FormalName; }
            set { Record.FormalName = value; }
        }

        public string Picture
        {
            get { return Record.Picture; }
            set { Record.Picture = value; }
        }

        /// <summary>
        /// The picture's raw bytes. ToNode sends them as Base64 text, and LoadFrom decodes them
        /// from it.
        /// </summary>
        public byte[] PictureData
        {
            get { return Record.PictureData; }
            set { Record.PictureData = value; }
        }

        public string RingTone
        {
            get { return Record.RingTone; }
            set { Record.RingTone = value; }
        }

        public DateTime CreateTime
        {
            get { return Record.CreateTime; }
            set { Record.CreateTime = value; }
        }

        public DateTime ModifiedTime
        {
            get { return Record.ModifiedTime; }
            set { Record.ModifiedTime = value; }
        }

        public string Prefix
        {
            get { return Record.NameParts.Prefix; }
            set { Record.NameParts.Prefix = value; }
        }

        public string Suffix
        {
            get { return Record.NameParts.Suffix; }
            set { Record.NameParts.Suffix = value; }
        }

        public string GivenPronunciation
        {
            get { return Record.GivenPronunciation; }
            set { Record.GivenPronunciation = value; }
        }

        public string FamilyPronunciation
        {
            get { return Record.FamilyPronunciation; }
            set { Record.FamilyPronunciation = value; }
        }

        public string MiddlePronunciation
        {
            get { return Record.MiddlePronunciation; }
            set { Record.MiddlePronunciation = value; }
        }

        public bool Favorited
        {
            get { return Record.IsFavorited; }
            set { Record.IsFavorited = value; }
        }

        /// <summary>
        /// The lists are exposed through interfaces, so callers add, find and remove entries
        /// without seeing the concrete list types.
        /// </summary>
        public IContactGroupPropertyList Groups
        {
            get { return groups; }
        }

        public IContactNormalPropertyList Emails
        {
            get { return emails; }
        }

        public IContactNormalPropertyList PhoneNumbers
        {
            get { return phoneNumbers; }
        }

        public IContactIMPropertyList IMAddresses
        {
            get { return imAddresses; }
        }

        public IContactAddressPropertyList Addresses
        {
            get { return addresses; }
        }

        public IContactOrganizationPropertyList Organizations
        {
            get { return organizations; }
        }

        public IContactNormalPropertyList Websites
        {
            get { return websites; }
        }

        public IContactStringPropertyList NickNames
        {
            get { return nickNames; }
        }

        public IContactStringPropertyList Notes
        {
            get { return notes; }
        }

        public IContactDatePropertyList Dates
        {
            get { return dates; }
        }

        public IContactNormalPropertyList Sips
        {
            get { return sips; }
        }

        #endregion

        #region Nested types

        /// <summary>
        /// The flat record of contact fields that is cloned and compared for change tracking.
        /// </summary>
        internal class ContactRecord : DataRecord
        {
            /// <summary>
            /// RecordId is the device's contact id once the contact is loaded or an add reply
            /// arrives, and a random local value before that.
            /// </summary>
            public Int32 RecordId;
            public String SourceId;
            public Int32 NameId;
            public Int32 ContactId;
            public Int32 Version;
            public String AccountName;
            public String AccountType;
            public String FullName;
            /// <summary>
            /// The name pieces. LoadFrom puts the node's name into FullInternal and the other
            /// pieces into First, Middle, Last, Prefix and Suffix.
            /// </summary>
            public ContactName NameParts;
            /// <summary>
            /// IsDirty and IsFavorited are bools here and are sent as 1 or 0. Any nonzero packet
            /// value loads as true.
            /// </summary>
            public Boolean IsDirty;
            public String FormalName;
            public String Picture;
            public Byte[] PictureData;
            public String RingTone;
            public DateTime CreateTime;
            public DateTime ModifiedTime;
            public String GivenPronunciation;
            public String FamilyPronunciation;
            public String MiddlePronunciation;
            public Boolean IsFavorited;

            public ContactRecord()
            {
                // As in the sub-entry records, the seed comes from a new Guid so that records made
                // close together get different ids. The value lies from 0 up to int.MaxValue - 1.
                var random = new Random(Guid.NewGuid().GetHashCode());
                RecordId = random.Next();
            }

            /// <summary>
            /// Copies the received node's own fields. Labels and sub-lists are handled by the
            /// Contact constructor, not here.
            /// </summary>
            internal void LoadFrom(ContactManager addressBook, ContactNode item)
            {
                RecordId = item.id;
                SourceId = item.sourceid;
                NameId = item.nameid;
                ContactId = item.contactid;
                AccountName = item.accountname;
                AccountType = item.accounttype;
                Version = item.version;
                // The node's name is stored both as the full name in the name parts and in
                // FullName.
                NameParts.FullInternal = item.name;
                NameParts.First = item.givenname;
                NameParts.Middle = item.middlename;
                NameParts.Last = item.familyname;
                FullName = item.name;
                NameParts.Prefix = item.prefix;
                NameParts.Suffix = item.suffix;
                GivenPronunciation = item.phoneticgiven;
                MiddlePronunciation = item.phoneticmiddle;
                FamilyPronunciation = item.phoneticfamily;
                RingTone = item.ringtone;
                Picture = item.icon;
                // Picture bytes that are not valid Base64 are traced and dropped, leaving
                // PictureData null, so loading still succeeds.
                if (item.icondata != null)
                {
                    try
                    {
                        PictureData = Convert.FromBase64String(item.icondata);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }
                // For example, a dirty value of 3 loads as true and is sent back as 1 by ToNode.
                IsDirty = item.dirty != 0;
                IsFavorited = item.stared != 0;
            }

            /// <summary>
            /// The copy comes entirely from DataRecord's Clone. This override only casts the result
            /// to ContactRecord.
            /// </summary>
            public override object Clone()
            {
                var copy =
                    (ContactRecord) base.Clone();
                return copy;
            }

            /// <summary>
            /// Fields are filled only for Added and Modified. Any other state gives a node with
            /// just the id, which is what the remove packet carries for a Deleted contact.
            /// </summary>
            public ContactNode ToNode(DataItemState state)
            {
                var node = new ContactNode();
                node.id = RecordId;
                switch (state)
                {
                    case DataItemState.Added:
                    case DataItemState.Modified:
                        node.sourceid = SourceId;
                        node.nameid = NameId;
                        node.contactid = ContactId;
                        node.accountname = AccountName;
                        node.accounttype = AccountType;
                        node.version = Version;
                        // node.name is set twice. FullName is assigned later and overwrites the
                        // value from the name parts.
                        node.name = NameParts.FullInternal;
                        node.givenname = NameParts.First;
                        node.middlename = NameParts.Middle;
                        node.familyname = NameParts.Last;
                        node.name = FullName;
                        node.prefix = NameParts.Prefix;
                        node.suffix = NameParts.Suffix;
                        node.phoneticgiven = GivenPronunciation;
                        node.phoneticmiddle = MiddlePronunciation;
                        node.phoneticfamily = FamilyPronunciation;
                        node.ringtone = RingTone;
                        node.icon = Picture;
                        // Null picture data leaves icondata unset. If the conversion fails, the
                        // error is traced and the node is sent without picture data.
                        if (PictureData != null)
                        {
                            try
                            {
                                node.icondata = Convert.ToBase64String(
                                    PictureData);
                            }
                            catch (Exception ex)
                            {
                                Trace.WriteLine(ex.Message);
                            }
                        }
                        node.dirty = IsDirty ? 1 : 0;
                        node.stared = IsFavorited ? 1 : 0;
                        break;
                    default:
                        break;
                }
                return node;
            }
        }

        #endregion
    }
}
