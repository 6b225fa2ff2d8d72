using System.Collections.Generic;
using ZALRELIN.Device;

namespace DeviceSync
{
    /// <summary>
    /// The contact accounts of the backup. The import reads none, so the list stays empty unless a
    /// caller adds one.
    /// </summary>
    internal class ContactAccountList : List<IContactAccount>, IContactAccountList
    {
        private readonly MobileDevice device;

        public ContactAccountList(MobileDevice device)
        {
            this.device = device;
        }

        public SyncState SyncState { get; internal set; }

        public int SyncVersion { get; }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }

        /// <summary>
        /// Loading the accounts loads the device's contacts, whose import settles this list.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return device.ContactManager.Load(completed, userState);
        }

        public IContactAccount Find(string accountName)
        {
            return Find(account => account.Name == accountName);
        }

        public IContactAccount Add()
        {
            return Add(string.Empty);
        }

        public IContactAccount Add(string name)
        {
            ContactAccount account = new ContactAccount(name);
            Add(account);
            return account;
        }

        /// <summary>
        /// An account of the phone itself.
        /// </summary>
        private class ContactAccount : IContactAccount
        {
            public ContactAccount(string name)
            {
                Name = name;
            }

            public string Name { get; private set; }

            public string Type
            {
                get { return string.Empty; }
            }

            public AccountKind Kind
            {
                get { return AccountKind.Phone; }
            }

            public bool CanAdd
            {
                get { return false; }
            }
        }
    }
}
