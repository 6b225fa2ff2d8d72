/*
 * Owns one device's contact data: an account list, a group list, a contact list and a label list,
 * with a single read state for loading them. Load starts a ContactsImportTask for the device's
 * workspace and version and sets the state to LOADING. It also hooks the task's completion, which
 * clears the stored task and sets LOADED or ERROR. WaitForLoad blocks on a running load or starts
 * a new one, and ResetSync returns every list to NOP and empties it.
 */
using ZALRELIN.Device;

namespace DeviceSync
{
    using ZALRELIN.Device.BlackBerry;

    class ContactSyncManager : IContactManager, IMobilePageReadSync, IMobileReadSync
    {
        private MobileDevice m_Device;
        private ContactAccountList m_GoogleContactList;
        private ContactGroupList m_LocalGroupList;
        private ContactList m_LocalContactList;
        private ContactPropertyLabelList m_LabelList;

        private SyncState m_ReadState;
        private IAsyncTask m_PrepareTask;
        private string m_Workspace;

        public ContactSyncManager(MobileDevice manager, string workspace)
        {
            m_Device = manager;
            m_Workspace = workspace;
            m_GoogleContactList = new ContactAccountList(manager);
            m_LocalGroupList = new ContactGroupList(this);
            m_LocalContactList = new ContactList(this, manager);
            m_LabelList = new ContactPropertyLabelList();
        }

        /// <summary>
        /// 联系人获取异步任务
        /// </summary>
        /// <param name="completed">完成回调</param>
        /// <param name="userState">用户参数</param>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Uses a page size of 100 and passes no per-page callback.
            return Load(100, null, completed, userState);
        }

        /// <summary>
        /// 联系人获取异步任务
        /// </summary>
        /// <param name="pageSize">页面大小</param>
        /// <param name="pageCompleted">每页完成回调</param>
        /// <param name="completed">完成回调</param>
        /// <param name="userState">用户参数</param>
        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            // Only a connected device starts the import. Otherwise a plain AsyncTask is returned
            // and the read state stays as it was.
            if (m_Device.IsConnected)
            {
                ContactsImportTask task = new ContactsImportTask(this, m_Device.WorkspacePath, m_Device.VersionKind, completed, userState);
                // The completion handler is attached before Start, so it is in place however
                // quickly the task finishes.
                task.Completed += m_PrepareTask_Completed;
                m_PrepareTask = task;
                m_ReadState = SyncState.LOADING;
                task.Start();
                return task;
            }
            return new AsyncTask();
        }

        public bool WaitForLoad()
        {
            bool ret = false;
            // The task is copied to a local because the completion handler sets m_PrepareTask to
            // null.
            IAsyncTask task = m_PrepareTask;
            if (m_ReadState == SyncState.LOADING && task != null)
            {
                ret = task.WaitDone();
                // A successful wait on the running load ends here. A failed wait falls through,
                // and since the state is then not LOADED, a new load is started below.
                if (ret)
                {
                    return ret;
                }
            }

            // 若加载未运行过，那么现在运行任务
            if (m_ReadState != SyncState.LOADED) // NOP or ERROR
            {
                // This covers NOP, ERROR, and a LOADING wait that came back false. The result is
                // the wait on whatever task Load returns, including the plain task given back when
                // the device is not connected.
                task = Load(null, null);
                return task.WaitDone();
            }
            return ret;
        }

        /// <summary>
        /// The manager state and each list's state go back to NOP before their contents are
        /// cleared. A later WaitForLoad will therefore start a fresh load.
        /// </summary>
        internal void ResetSync()
        {
            m_ReadState = ZALRELIN.Device.SyncState.NOP;
            m_LocalGroupList.SyncState = ZALRELIN.Device.SyncState.NOP;
            m_LocalContactList.SyncState = ZALRELIN.Device.SyncState.NOP;
            m_GoogleContactList.SyncState = ZALRELIN.Device.SyncState.NOP;
            m_GoogleContactList.Clear();
            m_LocalGroupList.ListClear();
            m_LocalContactList.ListClear();
        }

        void m_PrepareTask_Completed(object sender, SyncCompletedEventArgs ex)
        {
            // Clearing the stored task first means WaitForLoad no longer waits on a task that has
            // finished.
            m_PrepareTask = null;
            if (ex.Result == SyncResult.Success)
            {
                m_ReadState = SyncState.LOADED;
            }
            else
            {
                m_ReadState = SyncState.ERROR;
            }
        }

        #region IContactManager Members

        public MobileDevice SyncConnection
        {
            get { return m_Device; }
        }

        public SyncState SyncState
        {
            get { return m_ReadState; }
            set { m_ReadState = value; }
        }
        public int SyncVersion
        {
            // Adds the account, group and contact list versions into one figure, reading the group
            // and contact lists through DataItemListInternal. The label list is not counted.
            get { return m_GoogleContactList.SyncVersion + ((DataItemListInternal)m_LocalGroupList).SyncVersion + ((DataItemListInternal)m_LocalContactList).SyncVersion; }
        }


        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.SYNC_ALL_ITEMS | MobileSyncSupports.SYNC_ONE_ITEM; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Load; }
        }

        public ContactCapacitabilities Capacitabibities
        {
            get { return ContactCapacitabilities.Save | ContactCapacitabilities.Groups | ContactCapacitabilities.CustomLabels; }
        }

        IContactAccountList IContactManager.Accounts
        {
            get { return m_GoogleContactList; }
        }

        public ContactAccountList AccountList
        {
            get { return m_GoogleContactList; }
        }

        public ContactGroupList GroupList
        {
            get { return m_LocalGroupList; }
        }

        IContactGroupList IContactManager.Groups
        {
            get { return m_LocalGroupList; }
        }

        public ContactList ContactList
        {
            get { return m_LocalContactList; }
        }

        IContactList IContactManager.Contacts
        {
            get { return m_LocalContactList; }
        }

        public ContactPropertyLabelList LabelList
        {
            get { return m_LabelList; }
        }

        IContactPropertyLabelList IContactManager.Labels
        {
            get { return m_LabelList; }
        }

        #endregion
    }
}
