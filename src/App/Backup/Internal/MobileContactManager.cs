using ZALRELIN.Device;

namespace App.Backup.Internal
{
    /// <summary>
    /// The contacts of the backup device. Loading the contact list also fills the groups and the
    /// phone account, so Load reads the contacts.
    /// </summary>
    internal class MobileContactManager : IContactManager
    {
        private BackupDevice device;
        private ContactList contacts;
        private ContactGroupList groups;
        private ContactAccountList accounts;
        private ContactPropertyLabelList labels;

        public MobileContactManager(BackupDevice device)
        {
            this.device = device;
            contacts = new ContactList(this);
            groups = new ContactGroupList(this);
            accounts = new ContactAccountList(this);
            labels = new ContactPropertyLabelList(this);
        }

        public BackupDevice Device
        {
            get { return device; }
        }

        public IContactList Contacts
        {
            get { return contacts; }
        }

        public IContactGroupList Groups
        {
            get { return groups; }
        }

        public IContactAccountList Accounts
        {
            get { return accounts; }
        }

        public IContactPropertyLabelList Labels
        {
            get { return labels; }
        }

        public ContactCapacitabilities Capacitabibities
        {
            get { return ContactCapacitabilities.Groups | ContactCapacitabilities.MultiNickNames | ContactCapacitabilities.MultiDates; }
        }

        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return contacts.Load(completed, userState);
        }

        public SyncState SyncState
        {
            get { return contacts.SyncState; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.Read; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }

        public int SyncVersion
        {
            get { return contacts.SyncVersion + groups.SyncVersion + accounts.SyncVersion; }
        }
    }
}
