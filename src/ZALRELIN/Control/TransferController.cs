using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MobileTrans;
using MobileTrans.UI;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Device;

namespace ZALRELIN.Control
{
	/// <summary>
	/// Copies the chosen contents from the source to the destination (a phone, or the backup archive
	/// in backup mode), one group a content, and shows it on the native transfer window. StartTransfer
	/// runs the window modally while a worker thread copies, and answers 1 when every group finished.
	/// </summary>
	public class TransferController : NSObject, IRootTransferTask
	{
		private readonly IMobileDevice destDevice;
		private readonly IMobileDevice sourceDevice;
		private readonly TransferParam param;
		private readonly int contactLimit;
		private readonly Transface transUI;
		private readonly List<TransferListItem> groups = new List<TransferListItem>();
		private readonly HashSet<TransferDetailItem> tasks = new HashSet<TransferDetailItem>();
		private readonly Dictionary<int, int> finishedCounts = new Dictionary<int, int>();
		private int totalCount;
		private int finishedCount;
		private volatile bool canceled;
		private volatile TransferWorkState state = TransferWorkState.None;

		public TransMode currentMode;

		/// <param name="contactLimit">How many contacts are copied at most: the trial's cap, or Int32.MaxValue.</param>
		public TransferController(IMobileDevice destDevice, IMobileDevice sourceDevice, TransferParam param, int contactLimit, Transface transUI)
		{
			this.destDevice = destDevice;
			this.sourceDevice = sourceDevice;
			this.param = param;
			this.contactLimit = contactLimit;
			this.transUI = transUI;
		}

		public TransferWorkState CurrentState
		{
			get { return state; }
		}

		/// <summary>
		/// Shows the transfer window modally until the copy ends; 1 when every group finished, 0 when one
		/// failed, the devices went away or the transfer was cancelled.
		/// </summary>
		public int StartTransfer()
		{
			state = TransferWorkState.Working;
			int result = 0;
			transUI.TransferWillStart(currentMode);
			Thread worker = new Thread(() =>
			{
				result = Transfer();
				state = TransferWorkState.Completed;
				BeginInvokeOnMainThread(() => EndModal(result));
			});
			worker.IsBackground = true;
			worker.Name = "Transfer";
			worker.Start();
			NSApplication.SharedApplication.RunModalForWindow(transUI.TransferWindow);
			return result;
		}

		/// <summary>
		/// Ends the transfer window's modal run; while an alert runs over it, once the alert has ended.
		/// </summary>
		private void EndModal(int result)
		{
			if (NSApplication.SharedApplication.ModalWindow == transUI.TransferWindow)
			{
				NSApplication.SharedApplication.StopModalWithCode(result);
			}
			else
			{
				ThreadPool.QueueUserWorkItem(unused =>
				{
					Thread.Sleep(100);
					BeginInvokeOnMainThread(() => EndModal(result));
				});
			}
		}

		/// <summary>
		/// Stops the transfer: the running group's task is cancelled and no further group starts.
		/// </summary>
		public void CancelTransfer()
		{
			canceled = true;
			lock (groups)
			{
				foreach (TransferListItem group in groups)
				{
					group.Cancel();
				}
			}
		}

		private int Transfer()
		{
			bool success = true;
			TransferDetailItem.stateChangedNotify += OnTaskStateChanged;
			try
			{
				CreateGroups();
				InvokeOnMainThread(ShowGroups);
				foreach (TransferListItem group in groups)
				{
					if (canceled)
					{
						success = false;
						break;
					}
					if (!IsDevicesOnline)
					{
						success = false;
						InvokeOnMainThread(() => transUI.SetTranferState(TransferState.kTransferState_DeviceDisconnected));
						break;
					}
					success &= TransferGroup(group);
				}
			}
			catch (Exception e)
			{
				// A content that can't be listed ends the transfer before its groups run.
				Loger.Write("Transfer failed", e);
				success = false;
			}
			finally
			{
				TransferDetailItem.stateChangedNotify -= OnTaskStateChanged;
			}
			foreach (TransferListItem group in groups)
			{
				if (group.StepState != StepStates.Finish)
				{
					group.StepState = StepStates.Failed;
				}
			}
			success &= !canceled;
			if (success && currentMode == TransMode.kTransMode_Backup)
			{
				success = SaveDeviceInfo();
			}
			InvokeOnMainThread(() =>
			{
				if (canceled)
				{
					transUI.SetTranferState(TransferState.kTransferState_DidCancel);
				}
				else if (success)
				{
					transUI.SetTransferProgress(1f);
					transUI.SetTranferState(TransferState.kTransferState_Succeed);
				}
			});
			return success ? 1 : 0;
		}

		/// <summary>
		/// A backup keeps the phone's information (the archive's DeviceInfo.list), which its restore
		/// reads when it connects.
		/// </summary>
		private bool SaveDeviceInfo()
		{
			IMobileAssignable info = destDevice.DeviceInfo as IMobileAssignable;
			IMobileWriteSync store = destDevice.DeviceInfo as IMobileWriteSync;
			if (info == null || store == null)
			{
				return true;
			}
			try
			{
				info.Assign(sourceDevice.DeviceInfo);
				IAsyncTask task = store.Save();
				return task == null || task.WaitDone();
			}
			catch (Exception e)
			{
				Loger.Write("The phone's information was not kept in the backup", e);
				return false;
			}
		}

		private bool TransferGroup(TransferListItem group)
		{
			bool done = false;
			try
			{
				group.PrepareTransfer();
				done = !canceled && group.Transfer() && group.StepState == StepStates.Finish;
			}
			catch (Exception e)
			{
				Loger.Write("Transfer of " + group.GroupName + " failed", e);
			}
			finally
			{
				group.Cleanup();
			}
			group.StepState = done ? StepStates.Finish : StepStates.Failed;
			return done;
		}

		/// <summary>
		/// One group for each chosen content that both devices hold; the contacts only while the cap
		/// lets any through.
		/// </summary>
		private void CreateGroups()
		{
			if (param.ContactNeedTransfer && contactLimit > 0 && sourceDevice.ContactManager != null && destDevice.ContactManager != null)
			{
				AddGroup(new TransferContactListItem(groups.Count + 1, sourceDevice, destDevice, this, contactLimit));
			}
			if (param.SMSNeedTransfer && sourceDevice.SmsManager != null && destDevice.SmsManager != null)
			{
				AddGroup(new TransferSmsListItem(groups.Count + 1, sourceDevice, destDevice, this));
			}
			if (param.CallLogNeedTransfer && sourceDevice.CallManager != null && destDevice.CallManager != null)
			{
				AddGroup(new TransferCallLogListItem(groups.Count + 1, sourceDevice, destDevice, this));
			}
			if (param.CalendarNeedTransfer && sourceDevice.CalendarManager != null && destDevice.CalendarManager != null)
			{
				AddGroup(new TransferCalendarListItem(groups.Count + 1, sourceDevice, destDevice, this));
			}
			if (param.PhotoNeedTransfer && sourceDevice.PhotoManager != null && destDevice.PhotoManager != null)
			{
				AddGroup(new TransferPhotoListItem(groups.Count + 1, sourceDevice, destDevice, this));
			}
			if (param.MusicNeedTransfer && sourceDevice.MusicManager != null && destDevice.MusicManager != null)
			{
				AddGroup(new TransferMusicListItem(groups.Count + 1, sourceDevice, destDevice, this));
			}
			if (param.VideoNeedTransfer && sourceDevice.VideoManager != null && destDevice.VideoManager != null)
			{
				AddGroup(new TransferVideoListItem(groups.Count + 1, sourceDevice, destDevice, this));
			}
			if (param.AppNeedTransfer && sourceDevice.AppManager != null && destDevice.AppManager != null)
			{
				AddGroup(new TransferAppListItem(groups.Count + 1, sourceDevice, destDevice, this));
			}
		}

		private void AddGroup(TransferListItem group)
		{
			group.ItemProgressChanged += OnItemProgressChanged;
			lock (groups)
			{
				groups.Add(group);
				tasks.UnionWith(group.SubItems);
			}
			finishedCounts[group.GroupID] = 0;
			totalCount += group.TotalCount;
		}

		private void ShowGroups()
		{
			foreach (TransferListItem group in groups)
			{
				transUI.AddTransferGroup(group.GroupID, group.ListType, group.TotalCount);
				foreach (TransferDetailItem task in group.SubItems)
				{
					transUI.AddTransferTask(task.ID, task.Title, group.GroupID);
				}
			}
			transUI.TransferDidStart();
		}

		private void OnItemProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			TransferDetailItem task = e.UserState as TransferDetailItem;
			if (task != null)
			{
				InvokeOnMainThread(() => transUI.SetTaskProgress(task.ID, e.ProgressPercentage / 100f));
			}
		}

		private void OnTaskStateChanged(object sender, ItemChangedEventArgs e)
		{
			TransferDetailItem task = sender as TransferDetailItem;
			if (task == null || !tasks.Contains(task))
			{
				return;
			}
			TransferTaskState taskState;
			switch (e.ItemState)
			{
				case DetialStepStates.Normal:
					taskState = TransferTaskState.kTransferTaskState_Waiting;
					break;
				case DetialStepStates.Finish:
					taskState = TransferTaskState.kTransferTaskState_TransferSucceed;
					break;
				case DetialStepStates.Failed:
				case DetialStepStates.Cancelled:
					taskState = TransferTaskState.kTransferTaskState_TransferFailed;
					break;
				default:
					taskState = TransferTaskState.kTransferTaskState_Transfering;
					break;
			}
			InvokeOnMainThread(() =>
			{
				transUI.SetTaskState(task.ID, taskState);
				if (taskState == TransferTaskState.kTransferTaskState_TransferFailed && !string.IsNullOrEmpty(task.FailToolTip))
				{
					transUI.SetTaskFailErrorDescription(task.ID, task.FailToolTip);
				}
			});
		}

		#region IRootTransferTask

		public void Cancel()
		{
			CancelTransfer();
		}

		public bool CleanBeforeTransfer
		{
			get { return param.CleanBeforeTransfer; }
		}

		public bool IsCanceled
		{
			get { return canceled; }
		}

		public bool IsDevicesOnline
		{
			get { return sourceDevice.Connection.IsOnline && destDevice.Connection.IsOnline; }
		}

		public string TransferCachePath
		{
			get { return BaseConfig.Instance.WorkingDirectory.TransferCachePath; }
		}

		public Transface TransferUI
		{
			get { return transUI; }
		}

		/// <summary>A group finished <paramref name="step"/> more items: its count and the whole transfer's progress.</summary>
		public void UpdateProgress(int groupID, int step)
		{
			int groupFinished;
			float progress;
			lock (finishedCounts)
			{
				finishedCounts[groupID] += step;
				finishedCount += step;
				groupFinished = finishedCounts[groupID];
				progress = totalCount > 0 ? Math.Min(1f, (float)finishedCount / totalCount) : 0f;
			}
			InvokeOnMainThread(() =>
			{
				transUI.SetGroupFinishItemCount(groupID, groupFinished);
				transUI.SetTransferProgress(progress);
			});
		}

		#endregion
	}
}
