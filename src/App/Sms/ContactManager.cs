/*
 * Coordinates contact data for one device: it owns the account, group, contact and label lists and
 * runs multi-step loads and clears through PagedSyncTask. Load queues an account query, a group
 * query and a paged contact query, in that order, into a single task whose result
 * OnOneTypeLoadCompleted records. m_SyncState and _sync_task_ref track that load so WaitForSync
 * can wait on it rather than start another. ClearAll removes contacts and then groups on the
 * device, emptying each local list only when its step gets a response. PrepareSave picks the step
 * that must run before a save, based on its purpose.
 */
namespace App.Sms
{
    using System;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;
    using ZALRELIN.Device.Android.Protocols.Packets;

	internal class ContactManager : IContactManager
	{
        private AndroidDevice m_Device;

        private ContactAccountList m_Accounts;
        private ContactGroupList m_Groups;
        private ContactList m_Contacts;
        private ContactPropertyLabelList m_ContactPropertyLabels;
        private SyncState m_SyncState;
        /// <summary>
        /// The load task in progress: set in Load before Start and cleared in
        /// OnOneTypeLoadCompleted.
        /// </summary>
        private IAsyncTask _sync_task_ref;


        public ContactManager(AndroidDevice device)
        {
            m_Device = device;
            m_Accounts = new ContactAccountList(device);
            // Groups and contacts both get this manager, which is how ContactList reaches
            // GroupList while counting members.
            m_Groups = new ContactGroupList(this);
            m_Contacts = new ContactList(this, device);
            m_ContactPropertyLabels = new ContactPropertyLabelList();
        }       

		#region sync

		public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            // Uses pages of 50, unlike ContactList.Load, which uses 100.
            return Load(50, null, completed, userState);
		}

        public IAsyncTask Load(int pageSize, SyncPageReadHandler pageCompleted, SyncCompletedHandler completed, object userState)
        {
            PagedSyncTask aio = new PagedSyncTask(m_Device.Session,
                new SyncCompletedHandler(OnOneTypeLoadCompleted), completed, userState);

            //account
            IQPacket packet = new IQPacket(IQPacketType.get,
                new IQQuery(EmbeddedStrings.DecodeString(1707)));

            aio.AddPacketWithCount(packet, m_Accounts.OnAccountsReceived, userState, 3);

            //group
            packet = new IQPacket(IQPacketType.get,
                new IQQuery(EmbeddedStrings.DecodeString(1722)));

            aio.AddPacketWithCount(packet, m_Groups.OnContactGroupsReceived, userState, 9);

            //contact
            packet = new IQPacket(IQPacketType.get,
                new ContactQuery(MediaAction.sync, pageSize));

            // The contact step reuses ContactList.OnPageLoaded, so pages fill m_Contacts and
            // pageCompleted is passed along with each page.
            aio.AddPacketWithReadHandler(packet, m_Contacts.OnPageLoaded, pageCompleted, userState, 100);

            // State and task reference are set before Start so that WaitForSync finds this task as
            // soon as the load is running.
            m_SyncState = SyncState.Syncing;
            _sync_task_ref = aio;

            aio.Start();

            return aio;
        }

        /// <summary>
        /// Trace: while Syncing with a task, it waits and returns true if that wait succeeds. If
        /// the wait fails, there is no task, or the state is None or Error, it starts a new Load
        /// and returns that wait's result; only Succeed returns true without a load.
        /// </summary>
        public bool WaitForSync()
        {
            bool result = false;

            // Read once into a local because OnOneTypeLoadCompleted sets the field to null when
            // the load ends.
            IAsyncTask task = _sync_task_ref;

            if (m_SyncState == SyncState.Syncing)
            {
                if (task != null)
                {
                    result = task.WaitDone();
                    if (result)
                    {
                        return result;
                    }
                }
            }

            if (m_SyncState != SyncState.Succeed)
            {
                IAsyncTask t = this.Load(null, null);
                return t.WaitDone();
            }


            // Reached when already synced, so the data is available.
            return true;
        }

        /// <summary>
        /// Puts the manager and all three lists back to None and empties accounts, groups and
        /// contacts; labels are left as they are. After this, WaitForSync and PrepareSave(Change)
        /// both run a full Load.
        /// </summary>
        internal void ResetSync()
        {
            m_SyncState = SyncState.None;
            m_Contacts.SyncState = SyncState.None;
            m_Accounts.SyncState = SyncState.None;
            m_Groups.SyncState = SyncState.None;

            m_Accounts.Clear();
            m_Groups.ListClear();
            m_Contacts.ListClear();
        }

		/// <summary>
		/// Called once for the whole multi-step load; it drops the task reference before recording
		/// the result, whatever that result is.
		/// </summary>
		private void OnOneTypeLoadCompleted(object origin, SyncCompletedEventArgs e)
		{
            _sync_task_ref = null;

            if (e.Result == SyncResult.Success)
            {
                m_SyncState = SyncState.Succeed;
            }
            else
            {
                m_SyncState = SyncState.Error;
            }
		}

		#endregion

		#region write sync

		/// <summary>
		/// Queues an account fetch, then a contact remove, then a group remove. ClearAll itself
		/// leaves m_SyncState alone until OnClearCompleted records the result.
		/// </summary>
		public IAsyncTask ClearAll(SyncCompletedHandler completed, object  userState)
		{
            PagedSyncTask serial = new PagedSyncTask(Session, OnClearCompleted, completed, userState);

            //get account
            serial.AddPacket(new IQPacket(IQPacketType.get,
               new IQQuery(EmbeddedStrings.DecodeString(1707))),
               m_Accounts.OnAccountsReceived, userState);

            serial.AddPacket(new IQPacket(IQPacketType.set,
              new MediaIQQuery(EmbeddedStrings.DecodeString(1747), MediaAction.remove)),
              OnRemoveContactsCompleted, userState);

            serial.AddPacket(new IQPacket(IQPacketType.set,
             new MediaIQQuery(EmbeddedStrings.DecodeString(1722), MediaAction.remove)),
                 OnRemoveGroupsCompleted, userState);

            serial.Start();

            return serial;
		
		}

        private void OnClearCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                m_SyncState = SyncState.Succeed;
            }
            else
            {
                m_SyncState = SyncState.Error;
            }
        }

        /// <summary>
        /// Local groups are emptied only when the device answered with a response; otherwise they
        /// stay and the group list is marked Error.
        /// </summary>
        private void OnRemoveGroupsCompleted(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                m_Groups.ListClear();

                m_Groups.SyncState = SyncState.Succeed;
            }
            else
            {
                m_Groups.SyncState = SyncState.Error;
            }
        }


        /// <summary>
        /// Same pattern as for groups: local contacts are cleared only after the device confirms
        /// with a response.
        /// </summary>
        private void OnRemoveContactsCompleted(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {
                m_Contacts.ListClear();

                m_Contacts.SyncState = SyncState.Succeed;
            }
            else
            {
                m_Contacts.SyncState = SyncState.Error;
            }
        }

        #endregion

        #region some reusable pattern

        /// <summary>
        /// Add needs nothing and gets a finished DummyAsyncTask. Change reuses the data when the
        /// manager state is Succeed and otherwise runs a full Load. Clear runs ClearAll. Any other
        /// value throws.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:            
                    return new DummyAsyncTask(true, completed, userState);
        
                case PurposeOfPrepareSave.Change:
                    if (SyncState == SyncState.Succeed)
                    {
                        //we have loaded already
                        return new DummyAsyncTask(true, completed, userState);
                    }                        
                    return this.Load(completed, userState);

                case PurposeOfPrepareSave.Clear:
                    return this.ClearAll(completed, userState);
            }

            throw new ArgumentOutOfRangeException("purpose");	
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        #endregion
    

        #region properties

        public AndroidDevice Device
        {
            get { return m_Device; }
        }

        public DeviceSession Session
        {
            get { return m_Device.Session; }
        }

        public SyncState SyncState
        {
            get { return m_SyncState; }
        }

        /// <summary>
        /// Sum of the three lists' versions, so a change in any one of them changes this value.
        /// </summary>
        public int SyncVersion
        {
            get { return m_Accounts.SyncVersion + m_Groups.SyncVersion + m_Contacts.SyncVersion; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            // Whole-set load plus saving single items, unlike ContactList, which reports only
            // polling.
            get { return MobileSyncMethods.Load | MobileSyncMethods.ItemSave; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.ReadWrite; }
        }

        public ContactCapacitabilities Capacitabibities
        {
            get
            {
                return ContactCapacitabilities.MultiAccount
                    | ContactCapacitabilities.CanReadNote | ContactCapacitabilities.CanReadPhoto
                    | ContactCapacitabilities.CanWriteNote | ContactCapacitabilities.CanWritePhoto;
            }
        }

        IContactAccountList IContactManager.Accounts
        {
            get { return m_Accounts; }
        }

        public ContactAccountList AccountList
		{
			get { return m_Accounts; }
		 }

        IContactGroupList IContactManager.Groups
        {
            get { return m_Groups; }
        }

        public ContactGroupList GroupList
        {
            get { return m_Groups; }
        }

        IContactList IContactManager.Contacts
        {
            get { return m_Contacts; }
        }

        public ContactList Contacts
		{
			get { return m_Contacts; }
		}

        IContactPropertyLabelList IContactManager.Labels
        {
            get { return m_ContactPropertyLabels; }
        }
		
		public ContactPropertyLabelList LabelList
		{
			get { return m_ContactPropertyLabels; }
		}
		#endregion
	}
}
