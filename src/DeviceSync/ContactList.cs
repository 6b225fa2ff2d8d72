using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// The backup's contacts; the manager's import fills the list, and nothing is written back.
    /// </summary>
    internal class ContactList : DataItemList<Contact, IContact>, IContactList
    {
        private readonly ContactSyncManager syncManager;

        public ContactList(ContactSyncManager syncManager, MobileDevice device)
        {
            this.syncManager = syncManager;
        }

        public SyncState SyncState { get; internal set; }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }

        /// <summary>
        /// Loading the list runs the manager's import.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return syncManager.Load(completed, userState);
        }

        /// <summary>
        /// A backup is read only: nothing is saved.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCompleted, object userState)
        {
            return null;
        }

        public IContact Add()
        {
            Contact contact = new Contact(syncManager);
            Add(contact);
            return contact;
        }

        public IContact Add(string givenName, string middleName, string familyName)
        {
            IContact contact = Add();
            contact.GivenName = givenName;
            contact.MiddleName = middleName;
            contact.FamilyName = familyName;
            return contact;
        }

        public IContact Find(int id)
        {
            foreach (Contact contact in this)
            {
                if (contact.Id == id)
                    return contact;
            }
            return null;
        }

        /// <summary>
        /// The first contact holding that phone number exactly.
        /// </summary>
        public IContact FindByNumber(string number)
        {
            foreach (Contact contact in this)
            {
                foreach (IContactNormalProperty phone in contact.PhoneNumbers)
                {
                    if (phone.Value == number)
                        return contact;
                }
            }
            return null;
        }

        int IMobileReadSync.SyncVersion
        {
            get { return SyncVersion; }
        }
    }
}
