/*
 * Keeps the device's contacts, contact groups, property labels and accounts as in-memory lists
 * that are read from and written to the mobile device through the file manager of the
 * ContactManager each collection gets in its constructor. Contacts and groups wrap every loaded
 * record in an item object and assign ids to new items from a counter that loading raises to the
 * highest id read, so a load should run before new items are created. Labels and accounts are
 * copied field by field into plain objects when loading and back into file objects when saving.
 * Lookups are linear scans that return the first match or null, and group membership is worked out
 * on each read by scanning the contacts.
 */
using System;
using System.Collections.Generic;

namespace MobileSync
{
    /// <summary>
    /// Contact list / collection class
    /// </summary>
    internal class ContactCollection
        : DataItemListSyncBase<ContactItem, ZALRELIN.Device.IContact>
        , ZALRELIN.Device.IContactList
    {
        /// <summary>
        /// Contacts listing file name on mobile device.
        /// </summary>
        private const string c_FileName = "Contacts.list";

        /// <summary>
        /// ContactManager whose Device file manager loads and saves this list; every ContactItem
        /// built here also receives it.
        /// </summary>
        ContactManager m_obDevice;
        /// <summary>
        /// Highest contact id seen so far: ExecuteLoad raises it and CreateContact increments it,
        /// and nothing lowers it, so a reload keeps the maximum from earlier loads as well.
        /// </summary>
        int m_iNewRecordId;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_device"></param>
        public ContactCollection(ContactManager _device)
        {
            m_obDevice = _device;
        }


        /// <summary>
        /// Reads the contact list from a mobile device.
        /// </summary>
        /// <param name="task">AsyncTask instance or null</param>
        /// <param name="userState">reserved</param>
        /// <returns>true</returns>
        /// <remarks>Cancellation is not supported!</remarks>
        protected override bool ExecuteLoad(ZALRELIN.Device.AsyncTask task, object userState)
        {
            // Clearing first makes a reload replace the contacts instead of appending to them; the
            // id counter is not reset here.
            ListClear();

            // Reads the stored ContactList object through the file manager, using the path from
            // string table entry 788; when the result is null the list stays empty and the method
            // still returns true.
            ContactList obContactsText = m_obDevice.Device.FileManagerInternal.LoadObject<ContactList>(StringTable.GetString(788));
            if (obContactsText != null)
            {
                foreach (Contact obRecord in obContactsText.Contacts)
                {
                    ContactItem obContact = new ContactItem(m_obDevice, obRecord);

                    ListAdd(obContact);

                    // AcceptChanges is called on each loaded item right after it is added, while
                    // contacts made by CreateContact are added without this call.
                    obContact.AcceptChanges();
                    // Keeps the highest id: loaded ids 3, 7 and 5 with the counter at 0 leave it
                    // at 7, so the next CreateContact assigns 8.
                    if (obContact.Id > m_iNewRecordId)
                        m_iNewRecordId = obContact.Id;
                }

                // Both branches return true, so the result does not tell the caller whether a
                // stored list was found.
                return true;
            }

            return true;
        }

        /// <summary>
        /// Writes the contact list to a mobile device.
        /// </summary>
        /// <param name="task">AsyncTask instance or null</param>
        /// <param name="userState">reserved</param>
        /// <returns>true if the list was written or false on error.</returns>
        /// <remarks>Cancellation is not supported!</remarks>
        protected override bool ExecuteSync(ZALRELIN.Device.AsyncTask task, object userState)
        {
            ContactList obContactsText = new ContactList();
            // The whole current list is gathered by GetRecords and written as one object under the
            // same string table path that ExecuteLoad reads.
            obContactsText.Contacts = GetRecords<Contact>();

            bool bResult = m_obDevice.Device.FileManagerInternal.SaveObject(
                StringTable.GetString(788),
                obContactsText
            );
            // AcceptChanges runs only after a successful write, so when SaveObject returns false
            // the changes are not accepted and false is returned.
            if (bResult)
            {
                AcceptChanges();
            }

            return bResult;
        }

        /// <summary>
        /// Adds a new blank contact record.
        /// </summary>
        /// <returns>Contact instance</returns>
        public ContactItem CreateContact()
        {
            // Built without a record from the device; its id is assigned on the next line before
            // it joins the list.
            ContactItem obContact = new ContactItem(m_obDevice);
            // Ids for new contacts come from a per-collection counter that starts at zero and is
            // only incremented, so the first new contact gets 1. Loading raises the counter past
            // the ids read from the device, so a new id does not repeat a loaded one.
            obContact.Id = ++m_iNewRecordId;
            // New contacts go through Add, whereas loaded ones go through ListAdd.
            Add(obContact);

            return obContact;
        }

        #region IContactList Members

        ZALRELIN.Device.IContact ZALRELIN.Device.IContactList.Add()
        {
            // Explicit interface member that hands back a blank contact from CreateContact, with
            // its id already assigned and already in the list.
            return CreateContact();
        }

        /// <summary>
        /// Adds and returns a new contact record with the given names.
        /// </summary>
        /// <param name="givenName">GivenName</param>
        /// <param name="middleName">MiddleName</param>
        /// <param name="familyName">FamilyName</param>
        /// <returns>IContact instance</returns>
        public ZALRELIN.Device.IContact Add(string givenName, string middleName, string familyName)
        {
            // The contact is already in the list with its new id before the three names are set on
            // it.
            ContactItem obContact = CreateContact();
            obContact.GivenName = givenName;
            obContact.MiddleName = middleName;
            obContact.FamilyName = familyName;

            return obContact;
        }

        /// <summary>
        /// Returns the contact with specified contact Id value.
        /// </summary>
        /// <param name="id">Contact id</param>
        /// <returns>IContact instance or null if no matched contact is found.</returns>
        public ZALRELIN.Device.IContact Find(int id)
        {
            // Scans in list order and reads the id through IIntIdKeyDataItem; the first item with
            // a matching id is returned, so any later item with the same id is never found here.
            foreach (ZALRELIN.Device.IContact obContact in this)
            {
                if (((ZALRELIN.Device.IIntIdKeyDataItem)obContact).Id == id)
                {
                    return obContact;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the contact with specified phone number.
        /// </summary>
        /// <param name="number">Phone number</param>
        /// <returns>IContact instance or null if no matched contact is found.</returns>
        public ZALRELIN.Device.IContact FindByNumber(string number)
        {
            foreach (ZALRELIN.Device.IContact obItem in this)
            {
                // The cast assumes every item is a ContactItem, because PhoneNumbers is read from
                // that type; any other item type would throw InvalidCastException.
                ContactItem obContact = (ContactItem)obItem;
                foreach (ZALRELIN.Device.IContactNormalProperty obValue in obContact.PhoneNumbers)
                {
                    // Matching is decided by PhoneNumberUtils.compare rather than plain string
                    // equality; the first contact with any matching number ends both loops.
                    if (ZALRELIN.Common.PhoneNumberUtils.compare(obValue.Value, number, false))
                    {
                        return obContact;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Explicit interface member that forwards to the collection's own RemoveAt.
        /// </summary>
        void ZALRELIN.Device.IContactList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        /// <summary>
        /// Read-only indexer for the interface, returning the item at the index from the
        /// collection's own indexer.
        /// </summary>
        ZALRELIN.Device.IContact ZALRELIN.Device.IContactList.this[int index]
        {
            get { return this[index]; }
        }
        #endregion
    }

    /// <summary>
    /// Contact groups follow the same load, save and id-counter pattern as ContactCollection, but
    /// they store ContactGroup2 records in a separate file.
    /// </summary>
    internal class ContactGroupCollection
        : DataItemListSyncBase<ContactGroup, ZALRELIN.Device.IContactGroup>
        , ZALRELIN.Device.IContactGroupList
    {
        /// <summary>
        /// コンタクトのグループ一覧ファイル名（デバイス上）
        /// </summary>
        private const string c_FileName = "Groups.list";

        /// <summary>
        /// ContactManager used for file access and passed to every ContactGroup so that Members can
        /// reach the contacts.
        /// </summary>
        ContactManager m_obDevice;
        /// <summary>
        /// Highest group id seen, raised by ExecuteLoad and incremented by the parameterless Add;
        /// it is separate from the contact id counter, so a group and a contact can share an id.
        /// </summary>
        int m_iNewRecordId;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_device"></param>
        public ContactGroupCollection(ContactManager _device)
        {
            m_obDevice = _device;
        }

        /// <summary>
        /// コンタクトのグループ情報をデバイスから読み込む
        /// </summary>
        /// <param name="task"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        protected override bool ExecuteLoad(ZALRELIN.Device.AsyncTask task, object userState)
        {
            // Clear before loading so a reload replaces the groups instead of appending to them.
            ListClear();

            // Loads the ContactGroupList from the path in string table entry 815; a null result
            // leaves the collection empty and still returns true.
            ContactGroupList obGroupText = m_obDevice.Device.FileManagerInternal.LoadObject<ContactGroupList>(StringTable.GetString(815));
            if (obGroupText != null)
            {
                foreach(ContactGroup2 obGroupEx in obGroupText.Groups)
                {
                    // Each ContactGroup2 record is wrapped without copying, and the ContactGroup
                    // properties then read and write that record.
                    ContactGroup obGroup = new ContactGroup(m_obDevice, obGroupEx);
                    ListAdd(obGroup);

                    obGroup.AcceptChanges();
                    // Loaded group ids 2 and 9 leave the counter at 9, so the next new group gets
                    // id 10.
                    if (obGroup.Id > m_iNewRecordId)
                        m_iNewRecordId = obGroup.Id;
                }
                return true;
            }

            return true;
        }

        /// <summary>
        /// コンタクトのグループ情報をデバイスに書き込む
        /// </summary>
        /// <param name="task"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        protected override bool ExecuteSync(ZALRELIN.Device.AsyncTask task, object userState)
        {
            ContactGroupList obGroupText = new ContactGroupList();
            // The current group records are written as a single ContactGroupList to the same path
            // ExecuteLoad reads.
            obGroupText.Groups = GetRecords<ContactGroup2>();
            bool bResult = m_obDevice.Device.FileManagerInternal.SaveObject(
                StringTable.GetString(815),
                obGroupText);
            // AcceptChanges only after a successful save; when the write fails, false is returned
            // and the changes are not accepted.
            if (bResult)
            {
                AcceptChanges();
            }
            return bResult;
        }

        /// <summary>
        /// 新規コンタクトグループを登録する
        /// </summary>
        /// <returns></returns>
        public ZALRELIN.Device.IContactGroup Add()
        {
            ContactGroup obNewGroup = new ContactGroup(m_obDevice);
            // New group ids come from this collection's own counter, which starts at zero, so the
            // first is 1. Loading raises it past the loaded group ids.
            obNewGroup.Id = ++m_iNewRecordId;
            // The argument is a ContactGroup, so this resolves to the base Add overload, not to
            // this method or Add(string), and there is no recursion.
            Add(obNewGroup);

            return obNewGroup;

        }

        public ZALRELIN.Device.IContactGroup Add(string name)
        {
            // The group gets its id and joins the list first; the name is assigned afterwards.
            ZALRELIN.Device.IContactGroup obNewGroup = Add();
            obNewGroup.Name = name;

            return obNewGroup;

        }

        public ZALRELIN.Device.IContactGroup Find(int id)
        {
            foreach (ZALRELIN.Device.IContactGroup obGroup in this)
            {
                // The first group whose id matches is returned; null when none match.
                if (((ZALRELIN.Device.IIntIdKeyDataItem)obGroup).Id == id)
                {
                    return obGroup;
                }
            }

            return null;
        }

        public ZALRELIN.Device.IContactGroup Find(string name)
        {
            foreach (ZALRELIN.Device.IContactGroup obGroup in this)
            {
                // String equality here is ordinal and case-sensitive, unlike the account lookup,
                // which ignores case.
                if (obGroup.Name == name)
                {
                    return obGroup;
                }
            }

            return null;
        }

        #region IContactGroupList Members

        /// <summary>
        /// Forwards interface removal to the collection's RemoveAt.
        /// </summary>
        void ZALRELIN.Device.IContactGroupList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        /// <summary>
        /// Interface indexer that reads the collection's own indexer.
        /// </summary>
        ZALRELIN.Device.IContactGroup ZALRELIN.Device.IContactGroupList.this[int index]
        {
            get { return this[index]; }
        }
        #endregion
    }


    /// <summary>
    /// コンタクトのグループ情報
    /// </summary>
    internal class ContactGroup
        : SyncableDataItem<ContactGroup2>
        , ZALRELIN.Device.IContactGroup
    {
        /// <summary>
        /// Needed by Members to reach the manager's contact list.
        /// </summary>
        private ContactManager m_obDevice;
        /// <summary>
        /// Plain stored value that starts at 0 and changes only through its setter; it is not
        /// derived from Members.
        /// </summary>
        private int m_iMemberCount = 0;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_device">ContactManager</param>
        public ContactGroup(ContactManager _device)
        {
            m_obDevice = _device;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_device">ContactManager</param>
        /// <param name="_record">ContactGroup2</param>
        public ContactGroup(ContactManager _device, ContactGroup2 _record)
            : this(_device)
        {
            // The properties below read and write this record directly, so edits land in the
            // object that ExecuteSync later writes out.
            Record = _record;
        }

        #region IContactGroup Members

        /// <summary>
        /// グループ名
        /// </summary>
        public string Name
        {
            get
            {
                // Name, Note, Id, AccountName and AccountType all pass straight through to Record,
                // and a getter would throw if Record were null.
                return Record.Name;
            }

            set
            {
                Record.Name = value;
            }
        }

        /// <summary>
        /// 備考
        /// </summary>
        public string Note
        {
            get
            {
                return Record.Note;
            }
            set
            {
                Record.Note = value;
            }
        }

        /// <summary>
        /// メンバ数
        /// </summary>
        public int MemberCount
        {
            get
            {
                return m_iMemberCount;
            }
            set
            {
                m_iMemberCount = value;
            }
        }


        /// <summary>
        /// メンバ
        /// </summary>
        public ZALRELIN.Device.IContact[] Members
        {
            get
            {
                // Members is rebuilt on every read, scanning every contact and each contact's
                // group entries, so the cost grows with contacts times their group links.
                int iGroupId = Id;
                List<ZALRELIN.Device.IContact> obRet = new List<ZALRELIN.Device.IContact>();
                foreach (ZALRELIN.Device.IContact obItem in m_obDevice.Contacts)
                {
                    // Assumes each contact in the manager's list is a ContactItem, as FindByNumber
                    // does.
                    ContactItem obContact = (ContactItem)obItem;
                    foreach (ZALRELIN.Device.IContactGroupProperty obProp in obContact.Groups)
                    {
                        if (obProp.GroupId == iGroupId)
                        {
                            obRet.Add(obContact);
                            // The break stops at the first matching entry, so a contact that lists
                            // this group twice still appears once in the result.
                            break;
                        }
                    }
                }
                return obRet.ToArray();
            }
        }

        /// <summary>
        /// グループID
        /// </summary>
        public int Id
        {
            get
            {
                return Record.Id;
            }
            set
            {
                Record.Id = value;
            }
        }

        /// <summary>
        /// アカウント名
        /// </summary>
        public string AccountName
        {
            get
            {
                return Record.AccountName;
            }
            set
            {
                Record.AccountName = value;
            }
        }

        /// <summary>
        /// アカウントタイプ
        /// </summary>
        public string AccountType
        {
            get
            {
                return Record.AccountType;
            }
            set
            {
                Record.AccountType = value;
            }
        }

        /// <summary>
        /// The interface Save starts BeginSync with the caller's callback and state and returns the
        /// task it produces.
        /// </summary>
        ZALRELIN.Device.IAsyncTask ZALRELIN.Device.IMobileItemSync.Save(ZALRELIN.Device.SyncItemCompletedHandler completed, object userState)
        {
            return BeginSync(completed, userState);
        }

        #endregion
    }

    /// <summary>
    /// Property labels are a plain SyncListBase list with no change tracking: ExecuteSync reads the
    /// labels from the device and ExecuteSave writes them back.
    /// </summary>
    internal class ContactPropertyLabelCollection
        : SyncListBase<ZALRELIN.Device.IContactPropertyLabel>
        , ZALRELIN.Device.IContactPropertyLabelList
    {
        /// <summary>
        /// コンタクト項目のラベル一覧ファイル名（デバイス上）
        /// </summary>
        private const string c_FileName = "Labels.list";

        /// <summary>
        /// ContactManager whose file manager reads and writes the label file.
        /// </summary>
        ContactManager m_obDevice;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_device"></param>
        public ContactPropertyLabelCollection(ContactManager _device)
        {
            m_obDevice = _device;
        }

        /// <summary>
        /// コンタクト項目のラベル情報をデバイスから読み込む
        /// </summary>
        /// <param name="task"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        protected override bool ExecuteSync(ZALRELIN.Device.AsyncTask task, object userState)
        {
            // This override reads labels from the device into the list, while ExecuteSave writes
            // them back. The list is cleared first, so a reload replaces the labels instead of
            // appending to them.
            Clear();
            // Uses the non-generic LoadObjectOfType and casts the result to LabelList; a null
            // result leaves the list empty and still returns true.
            LabelList obListText = (LabelList)m_obDevice.Device.FileManagerInternal.LoadObjectOfType(StringTable.GetString(838), typeof(LabelList));
            if (obListText != null)
            {
                foreach (ContactLabel obLabelText in obListText.Labels)
                {
                    // The file's Name field becomes the display name and its LabelName field the
                    // label name, which match the Name and LabelName properties of
                    // ContactPropertyLabel.
                    ContactPropertyLabel obLabel = new ContactPropertyLabel(
                        obLabelText.Id,
                        obLabelText.LabelName,
                        obLabelText.Name,
                        obLabelText.LabelType,
                        obLabelText.Kind);
                    Add(obLabel);
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// コンタクト項目のラベル情報をデバイスに書き込む
        /// </summary>
        /// <param name="task"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        protected override bool ExecuteSave(ZALRELIN.Device.AsyncTask task, object userState)
        {

            LabelList obLabelsText = new LabelList();
            List<ContactLabel> obLabelList = new List<ContactLabel>();
            // Each label is copied field by field into a new ContactLabel, so the saved file holds
            // the list's current order and values.
            foreach (ZALRELIN.Device.IContactPropertyLabel obLabel in this)
            {
                ContactLabel obText = new ContactLabel();
                obText.Id = obLabel.Id;
                obText.Name = obLabel.Name;
                obText.LabelName = obLabel.LabelName;
                obText.LabelType = obLabel.LabelType;
                obText.Kind = obLabel.Kind;
                obLabelList.Add(obText);
            }
            obLabelsText.Labels = obLabelList.ToArray();

            // The save result is returned as is, and no AcceptChanges step follows, unlike the
            // contact and group collections.
            return m_obDevice.Device.FileManagerInternal.SaveObject(
                StringTable.GetString(838),
                obLabelsText);
        }

        /// <summary>
        /// 項目引用先を登録する
        /// </summary>
        /// <returns></returns>
        public ZALRELIN.Device.IContactPropertyLabel Add(int id, string labelName, string dispName, ZALRELIN.Device.PropertyLabelType type, ZALRELIN.Device.PropertyLabelKind kind)
        {
            // The caller supplies the id; no uniqueness check is made, so an existing id and type
            // pair can be added again.
            ContactPropertyLabel obNewLabel = new ContactPropertyLabel(
                id, labelName, dispName, type, kind);
            Add(obNewLabel);
            return obNewLabel;
        }

        public ZALRELIN.Device.IContactPropertyLabel Find(int id, ZALRELIN.Device.PropertyLabelType type)
        {
            foreach (ZALRELIN.Device.IContactPropertyLabel obLabel in this)
            {
                // Both id and type must be equal, whereas FindByLabelName only needs the type
                // flags to overlap.
                if (obLabel.Id == id)
                {
                    if (obLabel.LabelType == type)
                    {
                        return obLabel;
                    }
                }
            }

            return null;
        }

        public ZALRELIN.Device.IContactPropertyLabel Find(string idName, ZALRELIN.Device.PropertyLabelType type)
        {
            int iId;
            // Numeric text is treated as an id, so "12" looks up id 12 of that type, while "12a"
            // fails parsing and falls through to the name search.
            if (int.TryParse(idName, out iId))
            {
                return Find(iId, type);
            }

            // The kind mask combines Preset and User, so a label of either kind matches.
            return FindByLabelName(idName, type, ZALRELIN.Device.PropertyLabelKind.Preset | ZALRELIN.Device.PropertyLabelKind.User);
        }
        public ZALRELIN.Device.IContactPropertyLabel FindByLabelName(string name, ZALRELIN.Device.PropertyLabelType type, ZALRELIN.Device.PropertyLabelKind kind)
        {
            foreach (ZALRELIN.Device.IContactPropertyLabel obLabel in this)
            {
                // A label is kept when it shares at least one flag with type, so a type that
                // combines two flags matches labels of either flag.
                if ((obLabel.LabelType & type) == 0)
                {
                    continue;
                }

                // The same overlap test on kind lets Preset, User or both pass, depending on the
                // mask.
                if ((obLabel.Kind & kind) == 0)
                {
                    continue;
                }

                // The label name is compared without regard to case, and the first label that
                // passes all three tests is returned.
                if (String.Compare(name, obLabel.LabelName, true) == 0)
                {
                    return obLabel;
                }

            }

            return null;
        }

        public ZALRELIN.Device.IContactPropertyLabel[] GetLabels(ZALRELIN.Device.PropertyLabelType type)
        {
            List<ZALRELIN.Device.IContactPropertyLabel> obRet = new List<ZALRELIN.Device.IContactPropertyLabel>();
            String sPreName = String.Empty;
            foreach (ZALRELIN.Device.IContactPropertyLabel obLabel in this)
            {
                // Stricter than FindByLabelName: every flag in type must be set on the label, so a
                // combined type only matches labels that carry all of its flags.
                if ((obLabel.LabelType & type) != type)
                {
                    continue;
                }

                // Only a label whose display name differs from the last one added is taken, so
                // runs of equal names collapse to their first label; equal names that are not
                // adjacent are each kept.
                if (obLabel.Name != sPreName)
                {
                    sPreName = obLabel.Name;
                    obRet.Add(obLabel);
                }
            }

            return obRet.ToArray();
        }

        #region IContactPropertyLabelList Members

        /// <summary>
        /// Read-only interface indexer over the collection's own indexer.
        /// </summary>
        ZALRELIN.Device.IContactPropertyLabel ZALRELIN.Device.IContactPropertyLabelList.this[int index]
        {
            get { return this[index]; }
        }
        #endregion
    }


    /// <summary>
    /// コンタクト項目のラベル情報
    /// </summary>
    internal class ContactPropertyLabel : ZALRELIN.Device.IContactPropertyLabel
    {
        /// <summary>
        /// All values are fixed at construction, and the properties below expose only getters.
        /// </summary>
        public ContactPropertyLabel(
            int _id,
            string _sLabelName,
            string _sDisp,
            ZALRELIN.Device.PropertyLabelType _iType,
            ZALRELIN.Device.PropertyLabelKind _iKind)
        {
            this.m_id = _id;
            this.m_sLabelName = _sLabelName;
            this.m_sDisplayName = _sDisp;
            this.m_iLabelType = _iType;
            this.m_iKind = _iKind;
        }

        /// <summary>
        /// 文字列化
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the display name, the same value as Name.
            return m_sDisplayName;

        }

        int m_id;
        string m_sLabelName;
        string m_sDisplayName;
        ZALRELIN.Device.PropertyLabelType m_iLabelType;
        ZALRELIN.Device.PropertyLabelKind m_iKind;

        #region IContactPropertyLabel Members

        public int Id
        {
            get
            {
                return m_id;
            }
        }
        /// <summary>
        /// Name gives the display name, while LabelName gives the name matched by FindByLabelName.
        /// </summary>
        public string Name
        {
            get
            {
                return m_sDisplayName;
            }
        }

        public string LabelName
        {
            get
            {
                return m_sLabelName;
            }
        }

        public ZALRELIN.Device.PropertyLabelType LabelType
        {
            get
            {
                return m_iLabelType;
            }
        }
        public ZALRELIN.Device.PropertyLabelKind Kind
        {
            get { return m_iKind; }
        }
        #endregion
    }

    /// <summary>
    /// Accounts follow the same pattern as labels: ExecuteSync reads the account file into
    /// ContactAccount objects and ExecuteSave writes them back.
    /// </summary>
    internal class ContactAccountCollection
        : SyncListBase<ZALRELIN.Device.IContactAccount>
        , ZALRELIN.Device.IContactAccountList
    {
        /// <summary>
        /// アカウント一覧ファイル名（デバイス上）
        /// </summary>
        private const string c_FileName = "Accounts.list";

        /// <summary>
        /// ContactManager whose file manager reads and writes the account file.
        /// </summary>
        ContactManager m_obDevice;



        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="_device"></param>
        internal ContactAccountCollection(ContactManager _device)
        {
            m_obDevice = _device;
        }

        /// <summary>
        /// アカウント情報をデバイスから読み込む
        /// </summary>
        /// <param name="task"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        protected override bool ExecuteSync(ZALRELIN.Device.AsyncTask task, object userState)
        {
            // Accounts are read in this override and written in ExecuteSave. The list is cleared
            // first, so a reload replaces the accounts instead of appending to them.
            Clear();
            // Loads the AccountList from the path in string table entry 861; a null result leaves
            // the list empty and still returns true.
            AccountList obListText = m_obDevice.Device.FileManagerInternal.LoadObject<AccountList>(StringTable.GetString(861));
            if (obListText != null)
            {
                foreach (AccountInfo obText in obListText.Accounts)
                {
                    // Name, type, kind and the CanAdd flag are copied into a new ContactAccount
                    // for each stored entry.
                    ContactAccount obData = new ContactAccount(
                        obText.Name,
                        obText.Type, obText.Kind, obText.CanAdd);
                    Add(obData);
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// アカウント情報をデバイスに書き込む
        /// </summary>
        /// <param name="task"></param>
        /// <param name="userState"></param>
        /// <returns></returns>
        protected override bool ExecuteSave(ZALRELIN.Device.AsyncTask task, object userState)
        {
            AccountList obListText = new AccountList();
            List<AccountInfo> obList = new List<AccountInfo>();
            // Copies each account's four fields into a new AccountInfo, so the file holds the
            // list's current order and values.
            foreach (ZALRELIN.Device.IContactAccount obData in this)
            {
                AccountInfo obText = new AccountInfo();
                obText.Name = obData.Name;
                obText.Type = obData.Type;
                obText.Kind = obData.Kind;
                obText.CanAdd = obData.CanAdd;
                obList.Add(obText);
            }
            obListText.Accounts = obList.ToArray();

            // The result of SaveObject is returned directly, with no change-acceptance step.
            return m_obDevice.Device.FileManagerInternal.SaveObject(
                StringTable.GetString(861),
                obListText);
        }

        /// <summary>
        /// The blank account joins the list at once; callers such as Add(string) fill in its fields
        /// afterwards.
        /// </summary>
        public ContactAccount CreateAccount()
        {
            ContactAccount obNewAccount = new ContactAccount();
            Add(obNewAccount);
            return obNewAccount;
        }

        #region IContactAccountList Members

        ZALRELIN.Device.IContactAccount ZALRELIN.Device.IContactAccountList.Add()
        {
            // The interface member returns a new blank account that is already in the list.
            return CreateAccount();
        }

        public ZALRELIN.Device.IContactAccount Add(string name)
        {
            ContactAccount obNewAccount = CreateAccount();
            // Sets the name after CreateAccount has already added the account.
            obNewAccount.Name = name;
            return obNewAccount;
        }

        public ZALRELIN.Device.IContactAccount Find(string accountName)
        {
            foreach(ZALRELIN.Device.IContactAccount obAccount in this)
            {
                // The comparison ignores case, so "Phone" and "PHONE" find the same account; the
                // first match is returned.
                if ( String.Compare(obAccount.Name, accountName, true) == 0 )
                {
                    return obAccount;
                }
            }

            return null;
        }

        /// <summary>
        /// Forwards interface removal to the collection's RemoveAt.
        /// </summary>
        void ZALRELIN.Device.IContactAccountList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        /// <summary>
        /// Interface indexer that reads the collection's own indexer.
        /// </summary>
        ZALRELIN.Device.IContactAccount ZALRELIN.Device.IContactAccountList.this[int index]
        {
            get { return this[index]; }
        }
        #endregion
    }
}
