/*
 * Holds one device's contacts in memory and keeps them in step with the device through the
 * session. Reads arrive page by page in OnPageLoaded, which rebuilds the list on the first page
 * and raises member counts on the owner's groups for every contact added. Writes queue one save
 * task per changed contact into a single PagedSyncTask. m_SyncState moves from Syncing or Saving
 * to Succeed or Error, and WaitForSync starts a new load whenever it is not Succeed. Lookups by
 * number or id are linear scans over the list.
 */
namespace App.Sms
{
    using System;
    using System.Collections;
    using ZALRELIN.Common;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android;
    using ZALRELIN.Device.Android.Protocols.Packets;

    internal class ContactList : DataItemList<Contact, IContact>, IContactList
    {
        /// <summary>
        /// Passed to every Contact this list builds, and used to reach the group list while
        /// counting members.
        /// </summary>
        private ContactManager m_Owner;
        private AndroidDevice m_Device;      

        private SyncState m_SyncState;
        /// <summary>
        /// Static, so a single id sequence is shared by every ContactList in the process; each Add
        /// seeds a new Random with the last id and keeps its next value.
        /// </summary>
        private static int s_idGen;

        internal ContactList(ContactManager owner, AndroidDevice device)
        {
            m_Owner = owner;
            m_Device = device;
        }


        #region sync

        /// <summary>
        /// Returns true at once only when the state is Succeed. In any other state, including
        /// Syncing or Saving, it starts a new Load with no handlers and returns that task's
        /// WaitDone result.
        /// </summary>
        public bool WaitForSync()
        {
            if (m_SyncState != SyncState.Succeed)
            {
                IAsyncTask task = this.Load(null, null);
                return task.WaitDone(-1);
            }
           

            return true;
        }


        #endregion

        #region read sync

        /// <summary>
        /// Loads in pages of 100 with no per-page handler.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            return LoadPage(100, null, completed, userState);
        }

        public IAsyncTask LoadPage(int pageSize, SyncPageReadHandler pageCompleted,SyncCompletedHandler completed, object userState)
        {
            // Set before the request is sent, so the state reads Syncing until OnPageLoaded
            // records Succeed or Error.
            m_SyncState = SyncState.Syncing;

            IQPacket packet = new IQPacket(IQPacketType.get,
               new ContactQuery(MediaAction.sync, pageSize));

            return m_Device.Session.SendAsync(packet, OnPageLoaded, pageCompleted, completed, userState);
        }

        /// <summary>
        /// Response handler for every page, also used by ContactManager.Load. The list is changed
        /// only while SyncRoot is held.
        /// </summary>
        internal void OnPageLoaded(object sender, IQResponseEventArgs e)
        {
            if (e.State == IQResponseType.response)
            {

                lock (SyncRoot)
                {
                    ContactResponse response = e.GetResponse<ContactResponse>();

                    bool paging = response.IsPaging;
                    // Only the first page clears, so a reload replaces the list and later pages
                    // append to it; the group id index is rebuilt before this load's GetById
                    // calls.
                    if (response.IsFirstPage)
                    {
                        this.ListClear();
                        m_Owner.GroupList.RebuildIdIndex();
                    }

                    ArrayList pageItems = null;

                    if ( response.items != null )
                    {
                        // pageItems exists only for paged responses, so e.PageItems stays null for
                        // a single-shot response or a page with no items.
                        if (response.IsPaging)
                        {
                            pageItems = new ArrayList(response.items.Length);
                        }
                      

                        foreach (ContactResponse.ContactNode onenode in response.items)
                        {
                            Contact contact = new Contact(m_Owner, onenode);
                            this.ListAdd(contact);

                            if (paging)
                            {
                                pageItems.Add(contact);
                            }

                            // Each group id on the contact adds one to that group's MemberCount;
                            // ids with no matching group are skipped.
                            foreach (IContactGroupProperty groupProperty in contact.Groups)
                            {
                                ContactGroup g = m_Owner.GroupList.GetById(groupProperty.GroupId);

                                if (g != null)
                                {
                                    g.MemberCount++;
                                }
                            }

                            contact.AcceptChanges();
                        }
                    }

                    e.PageItems = pageItems;

                    // Set after every successful page, so the state already reads Succeed after
                    // page one even if more pages follow.
                    m_SyncState = SyncState.Succeed;
                }
            }
            else
            {
                // Any response state other than response marks the whole list as Error.
                m_SyncState = SyncState.Error;
            }
        }

        #endregion

        #region write sync

        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            return Save(callback, null, userState);
        }

        /// <summary>
        /// Adds one save task per contact returned by GetChanges, each given the per-item callback;
        /// allCompleted is handed to the PagedSyncTask next to OnSaveCompleted. With no changes the
        /// task starts with nothing queued.
        /// </summary>
        public IAsyncTask Save(SyncCompletedHandler allCompleted, SyncItemCompletedHandler callback, object userState)
        {
            m_SyncState = SyncState.Saving;

            PagedSyncTask aio = new PagedSyncTask(m_Device.Session,
                 OnSaveCompleted, allCompleted, userState);

            foreach (Contact contact in this.GetChanges())
            {
                aio.AddPageTask(contact.CreateSaveTask(callback, userState));
            }


            aio.Start();
            return aio;
        }

        /// <summary>
        /// Only success moves the state on; a failed save leaves it at Saving.
        /// </summary>
        private void OnSaveCompleted(object sender, SyncCompletedEventArgs e)
        {
            if (e.Result == SyncResult.Success)
            {
                m_SyncState = SyncState.Succeed;
            }
            
        }

        #endregion
        
        #region find

        /// <summary>
        /// Returns the first contact, in list order, with any phone number that
        /// PhoneNumberUtils.compare matches to the given number; null when none match.
        /// </summary>
        public IContact FindByNumber(string number)
        {
            foreach (Contact contact in this)
            {
                foreach ( IContactNormalProperty prop in contact.PhoneNumbers)
                {
                    if (PhoneNumberUtils.compare(prop.Value, number, false))
                    {
                        return contact;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan as FindByNumber, but returns the match's FullName, or null.
        /// </summary>
        public string FindFullNameByNumber(string number)
        {
            foreach (Contact contact in this)
            {
                foreach (IContactNormalProperty prop in contact.PhoneNumbers)
                {
                    if (PhoneNumberUtils.compare(prop.Value, number, false))
                    {
                        return contact.FullName;
                    }
                }
            }

            return null;
        }

        IContact IContactList.Find(int id)
        {
            return FindById(id);
        }

        public Contact FindById(int id)
        {
            // Id 0 returns null without scanning; with duplicate ids the first in list order wins.
            if (id != 0)
            {
                foreach (Contact contact in this)
                {
                    if (contact.Id == id)
                    {
                        return contact;
                    }
                }
            }

            return null;
        }

        #endregion

        #region new item

        public IContact Add()
        {
            Contact contact = new Contact(m_Owner);
            
            // Example: the first call in a process seeds Random(0), and the value it draws becomes
            // both this contact's id and the next seed.
            Random rand = new Random(s_idGen);
            s_idGen = rand.Next();
            contact.Id  = s_idGen;

            Add(contact);
            return contact;
        }

        public IContact Add(string givenName, string middleName, string familyName)
        {
            IContact item = Add();
            item.GivenName = givenName;
            item.MiddleName = middleName;
            item.FamilyName = familyName;

            return item;
        }

        #endregion

        #region properties

        /// <summary>
        /// Reports only polling, while SyncSupports still reports read and write.
        /// </summary>
        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.Poll; }
        }

        public SyncState SyncState
        {
            get { return m_SyncState; }
            internal set { m_SyncState = value; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.ReadWrite; }
        }


        void IContactList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IContact IContactList.this[int index]
        {
            get { return base[index]; }
        }

        int IMobileReadSync.SyncVersion
        {
            get { return SyncVersion; }
        }
        
        #endregion
    }
}
