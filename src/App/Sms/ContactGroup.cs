/*
 * Represents one contact group as a data item whose fields live in a ContactGroupRecord, either
 * filled from a device node or created locally with a name. Members is computed on demand by
 * scanning the owning manager's contacts. Save and SyncItem turn the item's pending state into an
 * IQ set packet carrying add, remove or update, and Save starts that task on the device session.
 * After an add, the response handler adopts the id the device returned and accepts the changes.
 */
namespace App.Sms {
	
	using System;
	using System.Collections.Generic;
	
	using ZALRELIN.Device.Android.Protocols.Packets;
	using ZALRELIN.Device;

	/// <exclude/>
	internal class ContactGroup : DataItem<ContactGroup.ContactGroupRecord>, IContactGroup, IDataItem, IIntIdKeyDataItem, IAccount, IMobileItemSync
	{

		private ContactManager manager = null;
		
        private int memberCount = 0;

		internal ContactGroup(ContactManager manager)
		{
			this.manager = manager;
		}
		
		internal ContactGroup(ContactManager manager, string name) : this(manager)
		{
			Record.Name = name;
		}
		
		internal ContactGroup(ContactManager manager, ContactGroupNode node) : this(manager)
		{
			Record.CopyFrom(node);
		}

		#region Properties
		public IContact[] Members
		{
			get
			{
				// The Id is read once, and each contact is added at most once thanks to the break,
				// so the cost grows with contacts times their group entries.
				var id = Id;
				var members = new List<IContact>();
				foreach(Contact c in manager.Contacts)
				{
					foreach(var me in c.Groups)
					{
						if (me.GroupId == id) {
							members.Add(c);
							break;
						}
					}
				}
				return members.ToArray();
			}
		}
		#endregion

		#region Ported from DataItem
		public int Id
		{
			get { return Record.Id; }
			set { Record.Id = value; }
		}
		

		public string Name
		{
			get { return Record.Name; }
			set { Record.Name = value; }
		}
		

		public string Note
		{
			get { return Record.Note; }
			set { Record.Note = value; }
		}
		
		
		public string AccountName
		{
			get { return Record.AccountName; }
			set { Record.AccountName = value; }
		}
		

		public string AccountType
		{
			get { return Record.AccountType; }
			set { Record.AccountType = value; }
		}
		
        /// <summary>
        /// This count is stored separately and is not derived from Members.
        /// </summary>
        public int MemberCount
        {
            get { return memberCount; }
            set { memberCount = value; }
        }

		/// <summary>
		/// Note, SystemId, SourceId, Version and Dirty are not carried into the copy.
		/// </summary>
		public object Clone()
		{
			var copy = new ContactGroup(manager, Name);
			copy.Id = Id;
			copy.MemberCount = memberCount;
			copy.AccountName = AccountName;
			copy.AccountType = AccountType;
			return copy;
		}
        #endregion

		#region IMobileItemSync implementation
        public IAsyncTask Save(SyncItemCompletedHandler completed, object userState)
        {
			// When there is nothing to send, SyncItem returns null, so Save starts nothing and
			// returns null.
			var task = SyncItem(completed, userState);
			if (task != null)
			{
				task.Start(manager.Device.Session);
			}
			return task;
		}
		
		public PageReadTask SyncItem(SyncItemCompletedHandler completed, object userState)
        {
            // Added sends an add and hooks OnAddResponse. Deleted or Modified with a nonzero Id
            // sends a remove or an update. With Id 0, a delete is accepted locally and reported as
            // success at once, while a modify is rolled back. Any other state returns null.
            switch (ItemState)
            {
                case DataItemState.Added:
                    return SyncItem(MediaAction.add, new IQResponseEventHandler(OnAddResponse), completed, userState);
                case DataItemState.Deleted:
                    if (Id != 0) return SyncItem(MediaAction.remove, null, completed, userState);
                    AcceptChanges();
                    if (completed != null)
                    {
                        completed(this, new SyncItemCompletedEventArgs(userState, this, SyncResult.Success, 0, string.Empty, SyncItemAction.Modify));
                    }
                    break;
                case DataItemState.Modified:
                    if (Id != 0) return SyncItem(MediaAction.update, null, completed, userState);
                    RejectChanges();
                    break;
            }
            return null;
        }
		
		private PageReadTask SyncItem(MediaAction action, IQResponseEventHandler responseHandler, SyncItemCompletedHandler completed, object userState)
		{
			// For a remove, the node carries only the id, because ToPacketNode fills the other
			// fields only for Added or Modified.
			var node = Record.ToPacketNode(ItemState);
			var packet = new IQPacket(IQPacketType.set, new ContactGroupQuery(action, node));
			return new DataItemSyncTask(this, packet, responseHandler, completed, userState);
		}
		
		private void OnAddResponse(object sender, IQResponseEventArgs e)
		{
			// Pick up the id of this group here
			if (e.State == IQResponseType.response)
			{
				var response = e.GetResponse<ContactGroupResponse>();
				if (response.items != null)
				{
					// Because of the break, only the first returned item is examined, and the Id
					// is replaced only when that item's oldid is nonzero.
					foreach (var item in response.items)
					{
						if (item.oldid != 0)
						{
							// Update the data item with the new value which was assigned when when
							// the current device record was pushed to the remote device
							Id = item.id;
							AcceptChanges();
						}
						break;
					}
				}
			}
		}
		#endregion

		public class ContactGroupRecord : DataRecord
		{
			public int Id;
			public string SystemId;
			public string Name;
			public string Note;
			public string AccountName;
			public string AccountType;
			public string SourceId;
			public int Version;
			public bool Dirty;

			public ContactGroupRecord()
			{
				// A generator seeded from a new GUID's hash gives a provisional non-negative Id
				// until the device assigns one.
				var random = new Random(Guid.NewGuid().GetHashCode());
				Id = random.Next();
			}

			public void CopyFrom(ContactGroupNode node)
			{
				Id = node.id;
				SystemId = node.systemid;
				Name = node.name;
				Note = node.note;
				AccountName = node.accountname;
				AccountType = node.accounttype;
				SourceId = node.sourceid;
				Version = node.version;
				// The node's integer flag maps to true for any nonzero value.
				Dirty = node.dirty != 0;
			}

			public ContactGroupNode ToPacketNode(DataItemState state)
			{
				var node = new ContactGroupNode();
				node.id = Id;
				if (state == DataItemState.Added || state == DataItemState.Modified)
				{
					node.systemid = SystemId;
					node.name = Name;
					node.note = Note;
					node.accountname = AccountName;
					node.accounttype = AccountType;
					node.sourceid = SourceId;
					node.version = Version;
					node.dirty = Dirty ? 1 : 0;
				}
				return node;
			}
		}
	}
}
