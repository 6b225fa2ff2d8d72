using System;
using System.Collections.Generic;
using MonoMac.Foundation;
using MobileTrans;
using MobileTrans.UI;
using Syromex.CBS;
using ZALRELIN.Device;

namespace ZALRELIN.Control
{
	/// <summary>The contents' statistics of one source device, one item a content.</summary>
	public class TransferStatisticsList
	{
		internal readonly Dictionary<TransferContent, TransferStatisticsItem> Items = new Dictionary<TransferContent, TransferStatisticsItem>();

		/// <summary>The contents that the source or the destination can't take, as last loaded.</summary>
		internal readonly HashSet<TransferContent> NotSupported = new HashSet<TransferContent>();

		public TransferStatisticsItem StMusic
		{
			get { return Items[TransferContent.kTransferContent_Music]; }
		}
	}

	/// <summary>
	/// The contents of the source device (Device) that can go to the destination (OppositeDevice):
	/// counts them, shows each content's count, state and check box on the native window, keeps the
	/// user's choice and turns it into a TransferParam.
	/// </summary>
	public class TransferItemController : NSObject
	{
		private static readonly TransferContent[] Contents =
		{
			TransferContent.kTransferContent_Contacts, TransferContent.kTransferContent_SMS, TransferContent.kTransferContent_Calllog,
			TransferContent.kTransfercontent_Calendar, TransferContent.kTransferContent_Picture, TransferContent.kTransferContent_Music,
			TransferContent.kTransferContent_Video, TransferContent.kTransferContent_Application,
		};

		private readonly Dictionary<IMobileDevice, TransferStatisticsList> lists = new Dictionary<IMobileDevice, TransferStatisticsList>();

		public Transface transUI;

		/// <summary>Raised when every content of the source has been counted.</summary>
		public event EventHandler DeviceStateLoaded;

		public IMobileDevice Device { get; set; }

		public IMobileDevice OppositeDevice { get; set; }

		/// <summary>Counts the source's contents that <paramref name="destDevice"/> can take as well.</summary>
		public void LoadStatisticsInfo(IMobileDevice destDevice, bool forceReload)
		{
			foreach (TransferContent content in Contents)
			{
				LoadStatistics(content, destDevice, forceReload);
			}
		}

		public void LoadMusicStatisticsInfo(IMobileDevice destDevice, bool forceReload)
		{
			LoadStatistics(TransferContent.kTransferContent_Music, destDevice, forceReload);
		}

		private void LoadStatistics(TransferContent content, IMobileDevice destDevice, bool forceReload)
		{
			if (Device == null)
			{
				return;
			}
			TransferStatisticsList list = GetList(Device);
			if (!Supports(Device, content) || (destDevice != null && !Supports(destDevice, content)))
			{
				list.NotSupported.Add(content);
				transUI.SetContentItemCount(content, 0);
				transUI.SetContentState(content, TransferContentState.kTransferContentState_NotSupport);
				transUI.SetContentEnable(content, false);
				transUI.SetContentChecked(content, false);
				CheckLoaded();
				return;
			}
			list.NotSupported.Remove(content);
			transUI.SetContentState(content, TransferContentState.kTransferContentState_Loading);
			list.Items[content].LoadStat(Device, forceReload);
		}

		/// <summary>
		/// Shows the contents as not yet counted; <paramref name="forced"/> also drops the counts kept
		/// for the source.
		/// </summary>
		public void ResetStatisticsInfo(bool forced)
		{
			TransferStatisticsList list;
			if (forced && Device != null && lists.TryGetValue(Device, out list))
			{
				foreach (TransferStatisticsItem item in list.Items.Values)
				{
					item.Reset();
				}
			}
			foreach (TransferContent content in Contents)
			{
				transUI.SetContentItemCount(content, 0);
				transUI.SetContentState(content, TransferContentState.kTransferContentState_Welcome);
				transUI.SetContentChecked(content, false);
			}
		}

		/// <summary>Every content of the source is counted (or can't be copied).</summary>
		public bool StatLoaded
		{
			get
			{
				if (Device == null)
				{
					return false;
				}
				TransferStatisticsList list = GetList(Device);
				foreach (TransferContent content in Contents)
				{
					if (!list.NotSupported.Contains(content) && !list.Items[content].IsLoaded)
					{
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>At least one content is chosen and has something to copy.</summary>
		public bool HaveCopy
		{
			get
			{
				foreach (TransferContent content in Contents)
				{
					if (IsSelected(content))
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool CanCopyContacts
		{
			get { return IsSelected(TransferContent.kTransferContent_Contacts); }
		}

		public void SetTransferContentChecked(TransferContent content, bool isChecked)
		{
			if (Device != null)
			{
				GetList(Device).Items[content].SaveChecked = isChecked;
			}
		}

		public TransferParam GetTransferParam()
		{
			TransferParam param = new TransferParam();
			param.ContactNeedTransfer = IsSelected(TransferContent.kTransferContent_Contacts);
			param.SMSNeedTransfer = IsSelected(TransferContent.kTransferContent_SMS);
			param.CallLogNeedTransfer = IsSelected(TransferContent.kTransferContent_Calllog);
			param.CalendarNeedTransfer = IsSelected(TransferContent.kTransfercontent_Calendar);
			param.PhotoNeedTransfer = IsSelected(TransferContent.kTransferContent_Picture);
			param.MusicNeedTransfer = IsSelected(TransferContent.kTransferContent_Music);
			param.VideoNeedTransfer = IsSelected(TransferContent.kTransferContent_Video);
			param.AppNeedTransfer = IsSelected(TransferContent.kTransferContent_Application);
			return param;
		}

		/// <summary>Counts the use of each chosen content and how many items it had, for the mode.</summary>
		public void CBSDataCollectTransInfo(TransMode mode)
		{
			string target = mode == TransMode.kTransMode_Backup ? "BackupContent" : mode == TransMode.kTransMode_Restore ? "RestoreContent" : "TransContent";
			foreach (TransferContent content in Contents)
			{
				if (IsSelected(content))
				{
					TransferStatisticsItem item = GetList(Device).Items[content];
					string name = Utils.ProcessCBSData(item.Title);
					ProductClient.CommIncreaseDataCollect(target, name);
					ProductClient.AutoCreatedIncreaseDataCollect(target + "_" + name, Utils.FormatNumbersRegion(item.TotalCount, 100));
				}
			}
		}

		/// <summary>The statistics of a device's contents, or null when it was never counted.</summary>
		public TransferStatisticsList getTransferItemListByDevice(IMobileDevice device)
		{
			TransferStatisticsList list;
			return device != null && lists.TryGetValue(device, out list) ? list : null;
		}

		private TransferStatisticsList GetList(IMobileDevice device)
		{
			TransferStatisticsList list;
			if (!lists.TryGetValue(device, out list))
			{
				list = new TransferStatisticsList();
				list.Items[TransferContent.kTransferContent_Contacts] = new ContactStatisticsItem(transUI);
				list.Items[TransferContent.kTransferContent_SMS] = new ContentStatisticsItem(transUI, "Messages", DeviceCapacitabilities.Sms,
					d => d.SmsManager == null ? null : d.SmsManager.Threads, d => d.SmsManager.SMSCount);
				list.Items[TransferContent.kTransferContent_Calllog] = new ContentStatisticsItem(transUI, "Call logs", DeviceCapacitabilities.CallLog,
					d => d.CallManager == null ? null : d.CallManager.CallLog, d => d.CallManager.CallLog.Count);
				list.Items[TransferContent.kTransfercontent_Calendar] = new ContentStatisticsItem(transUI, "Calendar", DeviceCapacitabilities.Calendar,
					d => d.CalendarManager, d => d.CalendarManager.Events.Count);
				list.Items[TransferContent.kTransferContent_Picture] = new ContentStatisticsItem(transUI, "Photos", DeviceCapacitabilities.Photo,
					d => d.PhotoManager, d => d.PhotoManager.PhotoCount);
				list.Items[TransferContent.kTransferContent_Music] = new ContentStatisticsItem(transUI, "Music", DeviceCapacitabilities.Music,
					d => d.MusicManager, d => d.MusicManager.Musics.Count);
				list.Items[TransferContent.kTransferContent_Video] = new ContentStatisticsItem(transUI, "Videos", DeviceCapacitabilities.Video,
					d => d.VideoManager, d => d.VideoManager.VideoCount);
				list.Items[TransferContent.kTransferContent_Application] = new ContentStatisticsItem(transUI, "Apps", DeviceCapacitabilities.AppManagable,
					d => d.AppManager == null ? null : d.AppManager.Applications, d => d.AppManager.Applications.Count);
				foreach (TransferStatisticsItem item in list.Items.Values)
				{
					item.itemLoaded += OnItemLoaded;
				}
				lists[device] = list;
			}
			return list;
		}

		/// <summary>Shows a counted content: its count, state and check box.</summary>
		private void OnItemLoaded(object sender, EventArgs e)
		{
			TransferStatisticsList list;
			IMobileDevice device = Device;
			if (device == null || !lists.TryGetValue(device, out list))
			{
				return;
			}
			foreach (KeyValuePair<TransferContent, TransferStatisticsItem> pair in list.Items)
			{
				if (pair.Value == sender)
				{
					TransferContent content = pair.Key;
					int count = pair.Value.TotalCount;
					bool selected = IsSelected(content);
					InvokeOnMainThread(() =>
					{
						transUI.SetContentItemCount(content, count);
						transUI.SetContentState(content, TransferContentState.kTransferContentState_LoadSucceed);
						transUI.SetContentEnable(content, count > 0);
						transUI.SetContentChecked(content, selected);
					});
					CheckLoaded();
					return;
				}
			}
		}

		private void CheckLoaded()
		{
			EventHandler handler = DeviceStateLoaded;
			if (handler != null && StatLoaded)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>Chosen, taken by both devices, and counted with something to copy.</summary>
		private bool IsSelected(TransferContent content)
		{
			if (Device == null)
			{
				return false;
			}
			TransferStatisticsList list = GetList(Device);
			TransferStatisticsItem item = list.Items[content];
			return !list.NotSupported.Contains(content) && item.SaveChecked && item.IsLoaded && item.TotalCount > 0;
		}

		/// <summary>The device says it handles the content and has the content's manager.</summary>
		private static bool Supports(IMobileDevice device, TransferContent content)
		{
			switch (content)
			{
				case TransferContent.kTransferContent_Contacts:
					return Has(device, DeviceCapacitabilities.Contact) && device.ContactManager != null;
				case TransferContent.kTransferContent_SMS:
					return Has(device, DeviceCapacitabilities.Sms) && device.SmsManager != null;
				case TransferContent.kTransferContent_Calllog:
					return Has(device, DeviceCapacitabilities.CallLog) && device.CallManager != null;
				case TransferContent.kTransfercontent_Calendar:
					return Has(device, DeviceCapacitabilities.Calendar) && device.CalendarManager != null;
				case TransferContent.kTransferContent_Picture:
					return Has(device, DeviceCapacitabilities.Photo) && device.PhotoManager != null;
				case TransferContent.kTransferContent_Music:
					return Has(device, DeviceCapacitabilities.Music) && device.MusicManager != null;
				case TransferContent.kTransferContent_Video:
					return Has(device, DeviceCapacitabilities.Video) && device.VideoManager != null;
				default:
					return Has(device, DeviceCapacitabilities.AppManagable) && device.AppManager != null;
			}
		}

		private static bool Has(IMobileDevice device, DeviceCapacitabilities capacity)
		{
			return (device.Capacitabilities & capacity) == capacity;
		}
	}

	/// <summary>
	/// The count of one content of the source, read from its manager as ContactStatisticsItem reads the
	/// contacts'.
	/// </summary>
	class ContentStatisticsItem : TransferStatisticsItem
	{
		private readonly DeviceCapacitabilities capacity;
		private readonly System.Func<IMobileDevice, IMobileReadSync> manager;
		private readonly System.Func<IMobileDevice, int> count;

		public ContentStatisticsItem(Transface transUI, string title, DeviceCapacitabilities capacity,
			System.Func<IMobileDevice, IMobileReadSync> manager, System.Func<IMobileDevice, int> count)
			: base(transUI)
		{
			Title = title;
			this.capacity = capacity;
			this.manager = manager;
			this.count = count;
		}

		public override DeviceCapacitabilities ItemCapacity
		{
			get { return capacity; }
		}

		public override IMobileReadSync ItemManager
		{
			get { return device == null ? null : manager(device); }
		}

		public override void LoadStat(IMobileDevice sourceDevice, bool forceReload)
		{
			base.LoadStat(sourceDevice, forceReload);
			if (!LoadSourceStat(forceReload))
			{
				this.ItemUpdateState = UpdateState.Loaded;
				OnFinishedLoad();
			}
		}

		protected override void OnStatLoad(IMobileReadSync sourceManager)
		{
			try
			{
				this.TotalCount = count(device);
			}
			catch
			{
				this.TotalCount = 0;
			}
			base.OnStatLoad(sourceManager);
			OnFinishedLoad();
		}
	}
}
