/*
 * Keeps the attachments of one SMS item as FileAttachment records, exposed to callers as
 * IAttachment. Add builds each new attachment and gives it an id one above the highest id in the
 * list so far. Load and sync do no work and report success, so the list changes only through Add,
 * Remove, RemoveAt and Clear. The explicit interface members pass straight to the base list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace MobileSync
{
	internal class AttachmentList : DataItemListSyncBase<FileAttachment, IAttachment>, IAttachmentList, ICollection, IEnumerable, IMobileListSync, IMobileSync, IMobileReadSync, IMobileWriteSync
	{
		private SmsItem owner;

		private int idCounter;

		public AttachmentList(SmsItem owner)
		{
			this.owner = owner;
		}

		protected override bool ExecuteLoad(AsyncTask task, object userState)
		{
			return true;
		}

		protected override bool ExecuteSync(AsyncTask task, object userState)
		{
			return true;
		}

		public IAttachment Add(string title, string fileName, string mimeType, MediaType mediaType)
		{
			FileAttachment dataAttachment = new FileAttachment(this.owner, title, fileName, mimeType, mediaType);
			// Ids start at 1 and count up within this list instance only, after the highest id
			// already in it.
			foreach (FileAttachment item in this)
			{
				if (item.Id > idCounter)
				{
					idCounter = (int)item.Id;
				}
			}
			// Example: a fresh list holding ids 3 and 7 moves the counter from 0 to 7, so the new
			// attachment gets 8.
			dataAttachment.Id = idCounter = idCounter + 1;
			base.Add(dataAttachment);
			return dataAttachment;
		}

		public IAttachment Find(object id)
		{
			using (IEnumerator<IAttachment> enumerator = ((IEnumerable<IAttachment>)this).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IAttachment current = enumerator.Current;
					// The ids compare as boxed long values, so a caller must pass a long; a boxed
					// int with the same value does not match. The first match is returned, and
					// null if none matches.
					if (object.Equals(((IObjectIdKeyDataItem)current).Id, id))
					{
						return current;
					}
				}
			}
			return null;
		}

		void IAttachmentList.Clear()
		{
			base.Clear();
		}

		bool IAttachmentList.Remove(IAttachment attachment)
		{
			return base.Remove(attachment);
		}

		void IAttachmentList.RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		IAttachment IAttachmentList.this[int index]
		{
			get
			{
				return base[index];
			}
		}
	}
}
