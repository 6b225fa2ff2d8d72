using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ZALRELIN.Device;
using DORLAVIO.Localization;
using MobileTrans.UI;

namespace MobileTrans
{
	/// <summary>
	/// The groups of the contents that have no item of their own (contacts, messages, photos, music,
	/// videos, apps), written as TransferCalendarListItem and TransferCallLogListItem do theirs.
	/// </summary>
	static class TransferContentHelper
	{
		/// <summary>
		/// Asks the destination to prepare its list: cleared first when the transfer cleans, else added to.
		/// </summary>
		public static void PrepareSave(object destManager, IRootTransferTask rootTask)
		{
			IMobilePrepareSaveSync msync = destManager as IMobilePrepareSaveSync;
			if (msync != null)
			{
				IAsyncTask task = msync.PrepareSave(rootTask.CleanBeforeTransfer ? PurposeOfPrepareSave.Clear : PurposeOfPrepareSave.Add, null, null);
				if (task != null)
				{
					task.WaitDone();
				}
			}
		}

		/// <summary>Loads a source list that is not loaded yet.</summary>
		public static void Load(IMobileReadSync manager)
		{
			if (manager != null && manager.SyncState != SyncState.Loaded)
			{
				manager.Load(null, null).WaitDone();
			}
		}

		public static bool SupportItemSave(IMobileSync list)
		{
			return (list.SupportSyncMethods & MobileSyncMethods.ItemSave) == MobileSyncMethods.ItemSave;
		}

		public static void CopyNormal<T>(IContactNormalPropertyList<T> from, IContactNormalPropertyList<T> to) where T : IContactNormalProperty
		{
			if (from != null && to != null)
			{
				foreach (T property in from)
				{
					to.Add(property.Name, property.Value);
				}
			}
		}

		/// <summary>Copies a contact's names and properties onto the destination's new contact.</summary>
		public static void CopyContact(IContact source, IContact dest)
		{
			IMobileAssignable assignable = dest as IMobileAssignable;
			if (assignable != null)
			{
				assignable.Assign(source);
				return;
			}
			dest.FullName = source.FullName;
			dest.FormalName = source.FormalName;
			dest.Prefix = source.Prefix;
			dest.Suffix = source.Suffix;
			dest.GivenPronunciation = source.GivenPronunciation;
			dest.MiddlePronunciation = source.MiddlePronunciation;
			dest.FamilyPronunciation = source.FamilyPronunciation;
			dest.PictureData = source.PictureData;
			dest.Favorited = source.Favorited;
			CopyNormal(source.PhoneNumbers, dest.PhoneNumbers);
			CopyNormal(source.Emails, dest.Emails);
			CopyNormal(source.Websites, dest.Websites);
			CopyNormal(source.Sips, dest.Sips);
			if (source.IMAddresses != null && dest.IMAddresses != null)
			{
				foreach (IContactIMProperty im in source.IMAddresses)
				{
					dest.IMAddresses.Add(im.Name, im.Value).ServiceProvider = im.ServiceProvider;
				}
			}
			if (source.Addresses != null && dest.Addresses != null)
			{
				foreach (IAddressProperty address in source.Addresses)
				{
					IAddressProperty copy = dest.Addresses.Add(address.Name);
					copy.Country = address.Country;
					copy.Province = address.Province;
					copy.City = address.City;
					copy.Street = address.Street;
					copy.Address = address.Address;
					copy.PostalCode = address.PostalCode;
					copy.POBox = address.POBox;
				}
			}
			if (source.Organizations != null && dest.Organizations != null)
			{
				foreach (IOrganizationProperty organization in source.Organizations)
				{
					IOrganizationProperty copy = dest.Organizations.Add(organization.Name, organization.Company, organization.Title);
					copy.Department = organization.Department;
					copy.Job = organization.Job;
				}
			}
			if (source.NickNames != null && dest.NickNames != null)
			{
				foreach (IContactStringProperty nickName in source.NickNames)
				{
					dest.NickNames.Add(nickName.Value);
				}
			}
			if (source.Notes != null && dest.Notes != null)
			{
				foreach (IContactStringProperty note in source.Notes)
				{
					dest.Notes.Add(note.Value);
				}
			}
			if (source.Dates != null && dest.Dates != null)
			{
				foreach (IContactDateProperty date in source.Dates)
				{
					dest.Dates.Add(date.Name, date.Value);
				}
			}
		}
	}

	/// <summary>
	/// Contacts: the first <c>contactLimit</c> contacts of the source (a trial copies as many as its
	/// window offered).
	/// </summary>
	[DesignerCategory("Code")]
	public class TransferContactListItem : TransferListItem
	{
		private readonly int contactLimit;

		public TransferContactListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask, int contactLimit)
			: base(initialID, sourceDevice, destDevice, rootTask)
		{
			listType = TransferContent.kTransferContent_Contacts;
			this.contactLimit = contactLimit;
			GroupName = ML.GetText("INF_BACKUP_CONTACT", "Contacts");
			TotalCount = Math.Min(sourceDevice.ContactManager.Contacts.Count, contactLimit);
		}

		public override bool Transfer()
		{
			StepState = StepStates.Loading;
			TransferContentHelper.Load(sourceDevice.ContactManager);
			if (rootTask.IsCanceled)
			{
				return false;
			}
			TransferContentHelper.PrepareSave(destDevice.ContactManager, rootTask);
			StepState = StepStates.Loaded;
			if (rootTask.IsCanceled)
			{
				return false;
			}
			StepState = StepStates.Start;
			IContactList contacts = sourceDevice.ContactManager.Contacts;
			IContactList destContacts = destDevice.ContactManager.Contacts;
			bool supportItemSave = TransferContentHelper.SupportItemSave(destContacts);
			int count = Math.Min(contacts.Count, contactLimit);
			for (int i = 0; i < count; i++)
			{
				if (rootTask.IsCanceled || !rootTask.IsDevicesOnline)
				{
					StepState = StepStates.Failed;
					return false;
				}
				IContact contact = contacts[i];
				IContact copy = destContacts.Add(contact.GivenName, contact.MiddleName, contact.FamilyName);
				TransferContentHelper.CopyContact(contact, copy);
				if (supportItemSave)
				{
					curTask = copy.Save();
					bool saved = curTask.WaitDone();
					curTask = null;
					if (saved)
					{
						ShowProgressStep(1, true);
					}
				}
				OnSaveProgress(this, new ProgressChangedEventArgs(0, this));
			}
			if (!supportItemSave)
			{
				curTask = destContacts.Save(OnBatchSave, null);
				bool saved = curTask != null && curTask.WaitDone();
				curTask = null;
				if (!saved)
				{
					StepState = StepStates.Failed;
					return false;
				}
				ShowProgressStep(count, true);
			}
			StepState = StepStates.Finish;
			return true;
		}
	}

	/// <summary>
	/// Text messages, thread by thread. An Android destination is asked to make the program its
	/// messaging app before the copy and to give the role back after it (the ChangeSmsApp step).
	/// </summary>
	[DesignerCategory("Code")]
	public class TransferSmsListItem : TransferListItem
	{
		public TransferSmsListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask)
			: base(initialID, sourceDevice, destDevice, rootTask)
		{
			listType = TransferContent.kTransferContent_SMS;
		}

		protected override void Init()
		{
			GroupName = ML.GetText("INF_BACKUP_SMS", "Messages");
			TotalCount = sourceDevice.SmsManager.SMSCount;
		}

		public override void PrepareTransfer()
		{
			StepState = StepStates.Loading;
			CheckSave(rootTask.CleanBeforeTransfer ? PurposeOfPrepareSave.Clear : PurposeOfPrepareSave.Add);
			base.PrepareTransfer();
		}

		private void CheckSave(PurposeOfPrepareSave purpose)
		{
			IMobilePrepareSaveSync msync = destDevice.SmsManager as IMobilePrepareSaveSync;
			if (msync != null)
			{
				curTask = msync.CheckSave(purpose, null, null);
				if (curTask != null)
				{
					curTask.StepChanged += new IAsyncTaskStepEventHandler(OnCheckSaveStepChanged);
					curTask.WaitDone();
					curTask = null;
				}
			}
		}

		public override bool Transfer()
		{
			try
			{
				return TransferMessages();
			}
			finally
			{
				if (!rootTask.IsCanceled && rootTask.IsDevicesOnline)
				{
					CheckSave(PurposeOfPrepareSave.RestoreSave);
				}
			}
		}

		private bool TransferMessages()
		{
			ISmsThreadList threads = sourceDevice.SmsManager.Threads;
			ISmsThreadList destThreads = destDevice.SmsManager.Threads;
			TransferContentHelper.Load(threads);
			if (rootTask.IsCanceled)
			{
				return false;
			}
			TransferContentHelper.PrepareSave(destDevice.SmsManager, rootTask);
			StepState = StepStates.Loaded;
			if (rootTask.IsCanceled)
			{
				return false;
			}
			StepState = StepStates.Start;
			bool supportItemSave = TransferContentHelper.SupportItemSave(destThreads);
			int copied = 0;
			for (int i = 0; i < threads.Count; i++)
			{
				ISmsThread thread = threads[i];
				if (thread.Items.Count < thread.MessageCount)
				{
					thread.Load(null, null).WaitDone();
				}
				ISmsThread destThread = destThreads.Find(thread.Numbers) ?? destThreads.Add(thread.Id, thread.Numbers, thread.Time);
				for (int j = 0; j < thread.Items.Count; j++)
				{
					if (rootTask.IsCanceled || !rootTask.IsDevicesOnline)
					{
						StepState = StepStates.Failed;
						return false;
					}
					ISmsItem message = thread.Items[j];
					ISmsItem copy = destThread.Items.Add(message.SmsType, message.Number, message.Body);
					copy.Subject = message.Subject;
					copy.Time = message.Time;
					copy.SendState = message.SendState;
					copy.Read = message.Read;
					copy.Locked = message.Locked;
					copied++;
					if (supportItemSave)
					{
						curTask = copy.Save();
						bool saved = curTask.WaitDone();
						curTask = null;
						if (saved)
						{
							ShowProgressStep(1, true);
						}
					}
					OnSaveProgress(this, new ProgressChangedEventArgs(0, this));
				}
			}
			if (!supportItemSave)
			{
				curTask = destThreads.Save(OnBatchSave, null);
				bool saved = curTask != null && curTask.WaitDone();
				curTask = null;
				if (!saved)
				{
					StepState = StepStates.Failed;
					return false;
				}
				ShowProgressStep(copied, true);
			}
			StepState = StepStates.Finish;
			return true;
		}
	}

	/// <summary>
	/// Files (photos, music, videos, apps): one item a file, each sent through TransferMedia, converted
	/// first when the destination does not take its format.
	/// </summary>
	[DesignerCategory("Code")]
	public abstract class TransferFileListItem : TransferMediaListItem
	{
		protected TransferFileListItem(int initialID, IMobileDevice srcDevice, IMobileDevice dstDevice, IRootTransferTask rootTask)
			: base(initialID, srcDevice, dstDevice, rootTask)
		{
		}

		/// <summary>The source's manager of this content, which is loaded when it is not yet.</summary>
		protected abstract IMobileReadSync SourceManager { get; }

		protected abstract IMediaCapacitability DestManager { get; }

		/// <summary>The destination's list that is saved after the files, where it saves as a whole.</summary>
		protected virtual IMobileSync DestList
		{
			get { return DestManager as IMobileSync; }
		}

		protected abstract IEnumerable<IFileMedia> SourceFiles();

		/// <summary>The destination's new file for a source file, or null when it can't take one.</summary>
		protected abstract IFileMedia AddDestFile(IFileMedia source);

		protected virtual bool CanConvert
		{
			get { return false; }
		}

		/// <summary>Lists the source's files, one item (a task on the window) each.</summary>
		protected override void Init()
		{
			TransferContentHelper.Load(SourceManager);
			foreach (IFileMedia media in SourceFiles())
			{
				SubItems.Add(new TransferMediaDetailItem(this, groupID * 1000000 + SubItems.Count + 1, media.FileName, groupID, media));
			}
			TotalCount = SubItems.Count;
		}

		public override bool Transfer()
		{
			StepState = StepStates.Loading;
			IMediaCapacitability destManager = DestManager;
			TransferContentHelper.PrepareSave(destManager, rootTask);
			StepState = StepStates.Loaded;
			if (rootTask.IsCanceled)
			{
				return false;
			}
			StepState = StepStates.Start;
			IMobileTransaction transaction = destManager as IMobileTransaction;
			IMobileSync destSync = DestList;
			bool inTransaction = transaction != null && destSync != null &&
				(destSync.SupportSyncMethods & MobileSyncMethods.Transaction) == MobileSyncMethods.Transaction && transaction.BeginTransaction();
			bool success = true;
			foreach (TransferDetailItem item in SubItems)
			{
				if (rootTask.IsCanceled)
				{
					success = false;
					break;
				}
				curItem = (TransferMediaDetailItem)item;
				IFileMedia source = (IFileMedia)item.TransferObject;
				IFileMedia dest = AddDestFile(source);
				if (dest == null)
				{
					item.Step = DetialStepStates.Failed;
					success = false;
					continue;
				}
				item.TransferObject = dest;
				bool done = TransferMedia(source, dest, source.FileName, source.FileName, destManager, CanConvert && NeedConvert(source, destManager), inTransaction);
				if (!inTransaction)
				{
					ShowProgressStep(1, done);
				}
				success &= done;
			}
			curItem = null;
			if (inTransaction)
			{
				if (rootTask.IsCanceled)
				{
					transaction.Rollback();
					return false;
				}
				curTask = transaction.Commit();
				success &= curTask == null || curTask.WaitDone();
				curTask = null;
			}
			else if (destSync is IMobileWriteSync && !TransferContentHelper.SupportItemSave(destSync))
			{
				curTask = ((IMobileWriteSync)destSync).Save();
				success &= curTask == null || curTask.WaitDone();
				curTask = null;
			}
			StepState = success ? StepStates.Finish : StepStates.Failed;
			return success;
		}

		/// <summary>True when the destination names the formats it takes and the file's is not one of them.</summary>
		private static bool NeedConvert(IFileMedia media, IMediaCapacitability destManager)
		{
			string[] extensions = destManager.SupportFileExtensions;
			if (extensions == null || extensions.Length == 0)
			{
				return false;
			}
			string extension = Path.GetExtension(media.FileName).TrimStart('.');
			return Array.FindIndex(extensions, e => string.Equals(e.TrimStart('.'), extension, StringComparison.OrdinalIgnoreCase)) < 0;
		}
	}

	[DesignerCategory("Code")]
	public class TransferPhotoListItem : TransferFileListItem
	{
		public TransferPhotoListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask)
			: base(initialID, sourceDevice, destDevice, rootTask)
		{
			listType = TransferContent.kTransferContent_Picture;
			GroupName = ML.GetText("INF_BACKUP_PHOTO", "Photos");
		}

		protected override IMobileReadSync SourceManager
		{
			get { return sourceDevice.PhotoManager; }
		}

		protected override IMediaCapacitability DestManager
		{
			get { return destDevice.PhotoManager; }
		}

		protected override IEnumerable<IFileMedia> SourceFiles()
		{
			foreach (IPhotoFolder folder in sourceDevice.PhotoManager.Folders)
			{
				foreach (IPhoto photo in folder.Items)
				{
					yield return photo;
				}
			}
		}

		protected override IFileMedia AddDestFile(IFileMedia source)
		{
			IPhotoFolderList folders = destDevice.PhotoManager.Folders;
			IPhotoFolder folder = folders.CameraFolder ?? folders.Add(Path.GetDirectoryName(source.Path), MediaFolderCategory.Camera);
			return folder == null ? null : folder.Items.Add(source.FileName);
		}
	}

	[DesignerCategory("Code")]
	public class TransferMusicListItem : TransferFileListItem
	{
		public TransferMusicListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask)
			: base(initialID, sourceDevice, destDevice, rootTask)
		{
			listType = TransferContent.kTransferContent_Music;
			GroupName = ML.GetText("INF_BACKUP_MUSIC", "Music");
		}

		protected override bool CanConvert
		{
			get { return true; }
		}

		protected override IMobileReadSync SourceManager
		{
			get { return sourceDevice.MusicManager; }
		}

		protected override IMediaCapacitability DestManager
		{
			get { return destDevice.MusicManager; }
		}

		protected override IEnumerable<IFileMedia> SourceFiles()
		{
			foreach (IAudio audio in sourceDevice.MusicManager.Musics)
			{
				yield return audio;
			}
		}

		protected override IFileMedia AddDestFile(IFileMedia source)
		{
			return destDevice.MusicManager.Musics.Add(source.FileName);
		}
	}

	[DesignerCategory("Code")]
	public class TransferVideoListItem : TransferFileListItem
	{
		public TransferVideoListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask)
			: base(initialID, sourceDevice, destDevice, rootTask)
		{
			listType = TransferContent.kTransferContent_Video;
			GroupName = ML.GetText("INF_BACKUP_VIDEO", "Videos");
		}

		protected override bool CanConvert
		{
			get { return true; }
		}

		protected override IMobileReadSync SourceManager
		{
			get { return sourceDevice.VideoManager; }
		}

		protected override IMediaCapacitability DestManager
		{
			get { return destDevice.VideoManager; }
		}

		protected override IEnumerable<IFileMedia> SourceFiles()
		{
			foreach (IVideoFolder folder in sourceDevice.VideoManager.Folders)
			{
				foreach (IVideo video in folder.Items)
				{
					yield return video;
				}
			}
		}

		protected override IFileMedia AddDestFile(IFileMedia source)
		{
			IVideoFolderList folders = destDevice.VideoManager.Folders;
			IVideoFolder folder = folders.CameraFolder ?? folders.Add(Path.GetDirectoryName(source.Path), MediaFolderCategory.Camera);
			return folder == null ? null : folder.Items.Add(source.FileName);
		}
	}

	/// <summary>The user's apps (system apps stay behind), installed on the destination.</summary>
	[DesignerCategory("Code")]
	public class TransferAppListItem : TransferFileListItem
	{
		public TransferAppListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask)
			: base(initialID, sourceDevice, destDevice, rootTask)
		{
			listType = TransferContent.kTransferContent_Application;
			GroupName = ML.GetText("INF_BACKUP_APP", "Apps");
		}

		protected override IMobileReadSync SourceManager
		{
			get { return sourceDevice.AppManager.Applications; }
		}

		protected override IMediaCapacitability DestManager
		{
			get { return destDevice.AppManager; }
		}

		protected override IMobileSync DestList
		{
			get { return destDevice.AppManager.Applications; }
		}

		protected override IEnumerable<IFileMedia> SourceFiles()
		{
			foreach (IDeviceAppItem app in sourceDevice.AppManager.Applications)
			{
				if (!app.IsSystem)
				{
					yield return app;
				}
			}
		}

		protected override IFileMedia AddDestFile(IFileMedia source)
		{
			return destDevice.AppManager.Applications.Add(source.FileName);
		}
	}
}
