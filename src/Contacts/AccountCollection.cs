/*
 * Keeps a device's contact accounts as a plain list. Callers can look up an account by name, but
 * every attempt to create a new account is rejected. The sync state can be changed only from
 * inside the assembly. The version starts at zero and is read through SyncVersion. Explicit
 * interface members forward removal and indexed reads to the underlying List<T>.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace Contacts
{
    class AccountCollection : List<IContactAccount>, IContactAccountList, IMobileReadSync
    {
        #region Private fields

        private MobileDevice device;
        private SyncState state;
        private int version;

        #endregion

        internal AccountCollection(MobileDevice device)
        {
            this.device = device;
            // This is the value SyncVersion reports, because no other shown member assigns
            // version.
            this.version = 0;
        }

        #region IMobileReadSync Members

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            return null;
        }

        #endregion

        #region IContactAccountList Members

        public IContactAccount Add()
        {
            throw new NotSupportedException();
        }

        public IContactAccount Add(string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Walks the list in order and returns the first name that matches, or null when nothing
        /// matches, including on an empty list. String.Compare with ignoreCase true compares in the
        /// current culture, so a search for "phone" finds an account named "Phone".
        /// </summary>
        public IContactAccount Find(string accountName)
        {
            foreach (IContactAccount account in this)
            {
                if (String.Compare(account.Name, accountName, true) == 0)
                {
                    return account;
                }
            }

            return null;
        }

        public MobileSyncMethods SyncMethods
        {
            get
            {
                return MobileSyncMethods.All;
            }
        }

        #endregion

        #region IMobileReadSync Members


        public SyncState SyncState
        {
            get
            {
                return this.state;
            }
            // The setter is internal, so code in this assembly can mark the list's state while
            // interface callers can only read it.
            internal set
            {
                this.state = value;
            }
        }

        public int SyncVersion
        {
            get
            {
                return this.version;
            }
        }

        public MobileSyncSupports SyncSupports
        {
            get
            {
                return MobileSyncSupports.NoSupports;
            }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            get { return MobileSyncMethods.None; }
        }

        #endregion

        #region Some shadow methods

        /// <summary>
        /// Forwards to List&lt;T&gt;.RemoveAt, so an index outside the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        void IContactAccountList.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }

        /// <summary>
        /// Interface callers get a read-only indexer. Code that holds the concrete list can still
        /// set entries through List&lt;T&gt;.
        /// </summary>
        IContactAccount IContactAccountList.this[int index]
        {
            get
            {
                return this[index];
            }
        }
        #endregion
    }
}
