/*
 * Holds the device's contact accounts as a list filled from a device query. Load marks the list
 * Syncing and sends the query, passing OnAccountsReceived as the response handler. That handler
 * replaces the contents and sets the final sync state. Successful responses also raise
 * SyncVersion, so readers can tell that a reload happened. Adding accounts locally is refused,
 * while lookup, indexing and removal go through the underlying List.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    class ContactAccountList :
            List<ZALRELIN.Device.IContactAccount>,
            ZALRELIN.Device.IContactAccountList
    {
        AndroidDevice device;
        ZALRELIN.Device.SyncState syncState;

        internal ContactAccountList(AndroidDevice device)
        {
            this.device = device;
        }

        public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
        {
            // Set before the query is sent, so SyncState reads Syncing while the request is in
            // flight; OnAccountsReceived later moves it to Synced or SyncError.
            this.syncState = ZALRELIN.Device.SyncState.Syncing;
            return QueryRequests.QueryInfoPrimary(
                this.device.Session,
                this.OnAccountsReceived,
                callback,
                userState);
        }

        internal void OnAccountsReceived(object sender, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                // The list is cleared only on a successful response, so a failed reload keeps the
                // previously loaded accounts.
                this.Clear();
                ContactAccountResponse response = args.GetResponse<ContactAccountResponse>();
                // A null items collection leaves an empty list that is still marked Synced.
                if (response.items != null)
                {
                    foreach (ContactAccountResponse.AccountNode node in response.items)
                    {
                        ContactAccount account = new ContactAccount(node);
                        base.Add(account);
                    }
                }
                // The version is counted only on success; for example, two successful loads with a
                // failure between them leave SyncVersion at 2.
                this.syncVersion++;
                this.syncState = ZALRELIN.Device.SyncState.Synced;
            }
            else
            {
                this.syncState = ZALRELIN.Device.SyncState.SyncError;
            }
        }

        public ZALRELIN.Device.IContactAccount Add()
        {
            throw new NotSupportedException();
        }

        public ZALRELIN.Device.IContactAccount Add(string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A case-insensitive linear search that returns the first match, or null when nothing
        /// matches; for example, "Work" finds an account named "WORK".
        /// </summary>
        public ZALRELIN.Device.IContactAccount Find(string accountName)
        {
            foreach (ZALRELIN.Device.IContactAccount account in this)
            {
                if (string.Compare(account.Name, accountName, true) == 0)
                {
                    return account;
                }
            }

            return null;
        }

        public ZALRELIN.Device.MobileSyncMethods SupportSyncMethods
        {
            get
            {
                return ZALRELIN.Device.MobileSyncMethods.PullPush;
            }
        }

        public ZALRELIN.Device.SyncState SyncState
        {
            get
            {
                return this.syncState;
            }
            internal set
            {
                this.syncState = value;
            }
        }

        int syncVersion;
        public int SyncVersion
        {
            get
            {
                return this.syncVersion;
            }
        }

        public ZALRELIN.Device.MobileSyncSupports SyncSupports
        {
            get
            {
                return ZALRELIN.Device.MobileSyncSupports.Change;
            }
        }


        /// <summary>
        /// Forwards to List&lt;T&gt;.RemoveAt, so an out-of-range index throws
        /// ArgumentOutOfRangeException just as List&lt;T&gt; does.
        /// </summary>
        void ZALRELIN.Device.IContactAccountList.RemoveAt(int index)
        {
            this.RemoveAt(index);
        }

        ZALRELIN.Device.IContactAccount ZALRELIN.Device.IContactAccountList.this[int index]
        {
            get
            {
                return base[index];
            }
        }
    }
}
