using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// The backup's contact groups; nothing is written back.
    /// </summary>
    internal class ContactGroupList : DataItemList<ContactGroup, IContactGroup>, IContactGroupList
    {
        private readonly ContactSyncManager syncManager;

        public ContactGroupList(ContactSyncManager syncManager)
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

        public IContactGroup Add()
        {
            ContactGroup group = new ContactGroup(syncManager);
            Add(group);
            return group;
        }

        public IContactGroup Add(string name)
        {
            ContactGroup group = new ContactGroup(syncManager, name);
            Add(group);
            return group;
        }

        public IContactGroup Find(int id)
        {
            foreach (ContactGroup group in this)
            {
                if (group.Id == id)
                    return group;
            }
            return null;
        }

        public IContactGroup Find(string name)
        {
            foreach (ContactGroup group in this)
            {
                if (group.Name == name)
                    return group;
            }
            return null;
        }

        int IMobileReadSync.SyncVersion
        {
            get { return SyncVersion; }
        }
    }
}
