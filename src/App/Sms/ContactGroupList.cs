/*
 * Manages the device's contact groups as a list that can be loaded from the device and saved back
 * to it. Load sends a query with OnContactGroupsReceived as the handler, which rebuilds the list
 * from the response and calls AcceptChanges on each group. Save bundles the groups returned by
 * GetChanges into one paged task, and that task's completion sets the sync state. RebuildIdIndex
 * builds a dictionary from the manager's group list so that GetById can resolve ids, while
 * FindById and FindByName scan this list directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    class ContactGroupList :
        ZALRELIN.Device.DataItemList<ContactGroup, ZALRELIN.Device.IContactGroup>,
        ZALRELIN.Device.IContactGroupList,
        ZALRELIN.Device.IMobileListSync
    {
        ContactManager contactManager;

        internal ContactGroupList(ContactManager contactManager)
        {
            this.contactManager = contactManager;
            this.device = contactManager.Device;
        }

        AndroidDevice device;
        ZALRELIN.Device.SyncState syncState;
        public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler callback, object userState)
        {
            // Stays Syncing while the query is in flight; OnContactGroupsReceived sets the final
            // state.
            this.syncState = ZALRELIN.Device.SyncState.Syncing;
            return QueryRequests.QueryInfoSecondary(
                this.device.Session,
                this.OnContactGroupsReceived,
                callback,
                userState);
        }

        internal void OnContactGroupsReceived(object sender, ZALRELIN.Device.Android.Protocols.Packets.IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                // The list is cleared only on success, so a failed reload leaves the current
                // groups in place.
                this.ListClear();
                ContactGroupResponse response = args.GetResponse<ContactGroupResponse>();
                if (response.items != null)
                {
                    foreach (ContactGroupNode node in response.items)
                    {
                        ContactGroup group = new ContactGroup(this.contactManager, node);
                        this.ListAdd(group);
                        // Called once the group is in the list, so the state just read from the
                        // device becomes the group's accepted state.
                        group.AcceptChanges();
                    }
                }

                // No version counter is raised here; SyncVersion is read from the base list
                // instead.
                this.syncState = ZALRELIN.Device.SyncState.Synced;
            }
            else
            {
                this.syncState = ZALRELIN.Device.SyncState.SyncError;
            }
        }

        Dictionary<int, ContactGroup> groupsById;
        public void RebuildIdIndex()
        {
            // Capacity is based on this list's Count, but the entries come from
            // contactManager.GroupList. For a duplicate id, the first group seen wins, and only
            // that group's MemberCount is reset to 0.
            this.groupsById = new Dictionary<int, ContactGroup>(this.Count);
            foreach (ContactGroup group in this.contactManager.GroupList)
            {
                if (!this.groupsById.ContainsKey(group.Id))
                {
                    this.groupsById.Add(group.Id, group);
                    group.MemberCount = 0;
                }
            }
        }

        /// <summary>
        /// groupsById is assigned only in RebuildIdIndex, so that method has to run before this
        /// one; an unknown id returns null.
        /// </summary>
        public ContactGroup GetById(int id)
        {
            ContactGroup group = null;
            this.groupsById.TryGetValue(id, out group);
            return group;
        }

        public ZALRELIN.Device.IContactGroup Add()
        {
            ContactGroup group = new ContactGroup(this.contactManager);
            base.Add(group);
            return group;
        }

        public ZALRELIN.Device.IContactGroup Add(string name)
        {
            ContactGroup group = new ContactGroup(this.contactManager, name);
            base.Add(group);
            return group;
        }

        ZALRELIN.Device.IContactGroup ZALRELIN.Device.IContactGroupList.Find(string name)
        {
            return this.FindByName(name);
        }
        /// <summary>
        /// A case-insensitive linear search that returns the first group whose name matches, or
        /// null.
        /// </summary>
        public ContactGroup FindByName(string name)
        {
            foreach (ContactGroup group in this)
            {
                if (string.Compare(group.Name, name, true) == 0)
                {
                    return group;
                }
            }

            return null;
        }

        ZALRELIN.Device.IContactGroup ZALRELIN.Device.IContactGroupList.Find(int id)
        {
            return this.FindById(id);
        }
        /// <summary>
        /// Scans the list itself, so unlike GetById it does not depend on RebuildIdIndex.
        /// </summary>
        public ContactGroup FindById(int id)
        {
            foreach (ContactGroup group in this)
            {
                if (group.Id == id)
                {
                    return group;
                }
            }

            return null;
        }

        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler allCompleted, object userState)
        {
            // Passes a null itemCompleted, so only the overall completion handler is supplied.
            return this.Save(allCompleted, null, userState);
        }
        public ZALRELIN.Device.IAsyncTask Save(ZALRELIN.Device.SyncCompletedHandler allCompleted, ZALRELIN.Device.SyncItemCompletedHandler itemCompleted, object userState)
        {
            // Stays Saving until OnSaveCompleted sets Synced or SyncError.
            this.syncState = ZALRELIN.Device.SyncState.Saving;
            PagedSyncTask task = new PagedSyncTask(this.device.Session, this.OnSaveCompleted, allCompleted, userState);

            // Each group returned by GetChanges adds one page built by its SyncItem; when there
            // are no changes, the task starts with no pages.
            foreach (ContactGroup group in this.GetChanges())
            {
                task.AddPageTask(group.SyncItem(itemCompleted, userState));
            }
            // Started only after every page has been added.
            task.Start();
            return task;
        }

        private void OnSaveCompleted(object sender, ZALRELIN.Device.SyncCompletedEventArgs args)
        {
            // Only SyncResult.Success yields Synced; any other result yields SyncError.
            if (args.Result == ZALRELIN.Device.SyncResult.Success)
            {
                this.syncState = ZALRELIN.Device.SyncState.Synced;
            }
            else
            {
                this.syncState = ZALRELIN.Device.SyncState.SyncError;
            }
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

        public ZALRELIN.Device.MobileSyncSupports SyncSupports
        {
            get
            {
                // Groups support add, change and remove, whereas ContactAccountList reports Change
                // only.
                return ZALRELIN.Device.MobileSyncSupports.Add | ZALRELIN.Device.MobileSyncSupports.Change | ZALRELIN.Device.MobileSyncSupports.Remove;
            }
        }

        void ZALRELIN.Device.IContactGroupList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        ZALRELIN.Device.IContactGroup ZALRELIN.Device.IContactGroupList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        /// <summary>
        /// Exposes the base list's version counter through the read-sync interface.
        /// </summary>
        int ZALRELIN.Device.IMobileReadSync.SyncVersion
        {
            get
            {
                return base.SyncVersion;
            }
        }
    }
}
