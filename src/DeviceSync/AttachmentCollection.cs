/*
 * Holds the attachments of one SMS message and exposes them through the attachment-list interface.
 * New attachments are built with the owning message and then appended here. Lookups, removals and
 * indexing are passed to the base list. The owning message sets SyncState to Load after filling
 * the list from stored records. Load starts an AsyncTask that carries the caller's callback and
 * user state.
 */
using System.Collections.Generic;
using ZALRELIN.Device;

namespace DeviceSync
{
    class AttachmentCollection : DataItemList<SmsAttachment, IAttachment>, IAttachmentList
    {
        /// <summary>
        /// The message handed to every attachment created here, so each new attachment can read
        /// that message's id and attachment count.
        /// </summary>
        private SmsItem parent;
        private SyncState _SyncState;
        public AttachmentCollection(SmsItem parent) : base()
        {
            this.parent = parent;
        }

        IAttachment IAttachmentList.Add(string title, string fileName, string mimeType, MediaType mediaType)
        {
            return CreateAttachment (title, fileName, mimeType, mediaType);
        }

        public SmsAttachment CreateAttachment(string title, string fileName, string mimeType, MediaType mediaType)
        {
            SmsAttachment item = new SmsAttachment(this.parent, title, fileName, mimeType, mediaType);

            // The item is appended only after it is constructed. When the parent's Attachments is
            // this collection, the SmsAttachment constructor therefore reads the count from before
            // this item was added.
            this.Add (item);

            return item;
        }

		public IAsyncTask Load(SyncCompletedHandler callback, object userState)
		{
			AsyncTask task = new AsyncTask(callback, userState);

			task.Start();

			return task;
        }
        public IAsyncTask Save(SyncCompletedHandler callback, object userState)
        {
            // Forwards with no per-item callback.
            return Save(callback, null, userState);
        }
        public IAsyncTask Save(SyncCompletedHandler completed, SyncItemCompletedHandler itemCallback, object userState)
        {
            return null;
        }

        /// <summary>
        /// Compares boxed ids with object.Equals, which checks value, not reference identity; two
        /// separately boxed equal ints match.
        /// </summary>
        public IAttachment Find(object id)
        {
            // Linear scan in list order. The first item whose id matches wins, and null means no
            // id matched.
            foreach (var item in this)
            {
                if (object.Equals((item as IObjectIdKeyDataItem).Id, id))
                {
                    return item;
                }
            }

            return null;
        }

        void IAttachmentList.Clear()
        {
            base.Clear();
        }

        bool IAttachmentList.Remove(IAttachment item)
        {
            return base.Remove(item);
        }

        void IAttachmentList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IAttachment IAttachmentList.this[int index] => base[index];

        public SmsItem OwnerItem => this.parent;

        public MobileSyncMethods SupportSyncMethods
        {
            get { return  MobileSyncMethods.Sync | MobileSyncMethods.Async; }
        }

        /// <summary>
        /// The setter is internal, so only code in this assembly, such as SmsItem after loading,
        /// can change the state.
        /// </summary>
        public SyncState SyncState { get => _SyncState; internal set => _SyncState = value;  }
        public MobileSyncSupports SyncSupports => MobileSyncSupports.Read;

        int IMobileReadSync.SyncVersion => base.SyncVersion;
    }
}
