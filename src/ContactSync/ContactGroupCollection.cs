/*
 * Holds the device's contact groups as ContactGroup items built from ContactGroupRecord entries in
 * the host backup. A load adds one group per record, and a sync does nothing and reports success.
 * Adding a group gives it the next id above the highest one in the list. Groups can be found by id
 * or by exact name.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.WinPhone;
using ZALRELIN.Device.WinPhone.Serialization;

namespace ContactSync
{
    class ContactGroupCollection : SyncListBase<ContactGroup, IContactGroup>, IContactGroupList
    {
        ContactManager device;
        /// <summary>
        /// Kept across calls and only ever raised, so an id is not handed out twice even after
        /// groups are removed.
        /// </summary>
        int id;

        public ContactGroupCollection(ContactManager device)
        {
            this.device = device;
        }

        protected override bool ExecuteLoad(AsyncTask task, object userState)
        {
            ContactGroupRecord[] rs = device.Host.Backup.ReadRecords<ContactGroupRecord>();

            foreach (ContactGroupRecord r in rs)
            {
                ContactGroup group = new ContactGroup(device, r);
                ListAdd(group);
                group.AcceptChanges();
            }

            return true;
        }


        protected override bool ExecuteSync(AsyncTask task, object userState)
        {
            return true;
        }

        #region IContactGroupList 成员

        public IContactGroup Add()
        {
            ContactGroup group = new ContactGroup(device);
            // Ids continue after the highest id already held in the list.
            foreach (IContactGroup g in this)
            {
                if (g.Id > id)
                {
                    id = g.Id;
                }
            }
            // Example: groups with ids 1 and 4 give the new group id 5.
            group.Id = (id = id + 1);
            base.Add(group);
            return group;
        }

        public IContactGroup Add(string name)
        {
            // The group is already in the list before its name is set.
            IContactGroup group = Add();
            group.Name = name;
            return group;
        }

        public IContactGroup Find(int id)
        {
            foreach (IContactGroup g in this)
            {
                if (g.Id == id)
                {
                    return g;
                }
            }
            return null;
        }

        public IContactGroup Find(string name)
        {
            foreach (IContactGroup g in this)
            {
                // Plain string equality, so the match is case-sensitive and the first group in
                // list order wins; the method returns null when none matches.
                if (g.Name == name)
                {
                    return g;
                }
            }
            return null;
        }

        #endregion

        #region IContactGroupList 成员

        void IContactGroupList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IContactGroup IContactGroupList.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        #endregion
    }

}
