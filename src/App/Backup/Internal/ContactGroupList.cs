/*
 * Loads contact groups from the device's stored group records and hands out new groups with
 * increasing ids. OnRead wraps each record in a ContactGroup, adds it through ListAdd, marks it
 * accepted and tracks the highest id seen in lastId. Add builds on that counter, so groups should
 * be read before new ones are added for the new ids to follow the loaded ones. Writing does
 * nothing and reports success.
 */
using System.Collections.Generic;
using ZALRELIN.Common;
using ZALRELIN.Device;

using _IClass = ZALRELIN.Device.BlackBerry.Serialization.ContactGroupRecord;

namespace App.Backup.Internal
{
    internal class ContactGroupList : DataItemCollection<ContactGroup, IContactGroup>, IContactGroupList, ICollection<IContactGroup>, IEnumerable<IContactGroup>, System.Collections.IEnumerable, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync
    {
        private MobileContactManager manager;
        private int lastId;
        
        public ContactGroupList(MobileContactManager manager)
        {
            this.manager = manager;
        }
        protected override bool OnRead(AsyncTask task, object state)
        {
            _IClass[] records = manager.Device.FileManager.ReadRecords<_IClass>();
            // Every group record is added per read; the list is not cleared before it.
            foreach (_IClass record in records)
            {
                ContactGroup group = new ContactGroup(manager, record);
                // Loaded groups go in through ListAdd, while new groups in Add go through
                // base.Add; AcceptChanges right after makes the loaded group its own accepted
                // baseline.
                base.ListAdd(group);
                group.AcceptChanges();
                // Example: records with ids 2, 7 and 4 leave lastId at 7, so the next Add gives id
                // 8.
                if (group.Id > lastId)
                {
                    lastId = group.Id;
                }
            }
            return true;
        }
        protected override bool OnWrite(AsyncTask task, object state) { return true; }

        public IContactGroup Add()
        {
            ContactGroup group = new ContactGroup(manager);
            // Ids continue after the highest id of the loaded groups.
            group.Id = ++lastId;
            base.Add(group);
            return group;
        }
        public IContactGroup Add(string name)
        {
            IContactGroup group = Add();
            group.Name = name;
            return group;
        }
        /// <summary>
        /// Returns the first group with the given id in list order, or null.
        /// </summary>
        public IContactGroup Find(int id)
        {
            foreach (IContactGroup group in this)
            {
                if (group.Id == id)
                {
                    return group;
                }
            }
            return null;
        }
        /// <summary>
        /// Name matching here is exact and case-sensitive, unlike account lookup; the first match
        /// wins and null is returned when none matches.
        /// </summary>
        public IContactGroup Find(string name)
        {
            foreach (IContactGroup group in this)
            {
                if (group.Name == name)
                {
                    return group;
                }
            }
            return null;
        }

        void IContactGroupList.RemoveAt(int index) { base.RemoveAt(index); }
        IContactGroup IContactGroupList.this[int index] { get { return base[index]; } }
    }
}
