/*
 * Represents one transfer group and owns its list of TransferDetailItem entries. Progress flows up
 * from detail items through FireSaveProgress to the ItemProgressChanged event, while step counts
 * go to rootTask.UpdateProgress keyed by groupID. Task callbacks are moved to the main thread
 * before they touch UI: step prompts open sheets on the transfer window, and group state changes
 * update the group display. Subclasses override Init, Transfer, PrepareTransfer, Cleanup and the
 * size properties; Cancel stops the group's task and then every sub-item's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Common;
using DORLAVIO.Localization;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MobileTrans.UI;

namespace MobileTrans
{
	#region	public delegation
	public delegate void TransferAlertHandler(uint nAlertID, string strMessage, TransferAlertResult result);
	#endregion
	public class TransferListItem
		: NSObject
	{
		#region	Internal fields
		protected int groupID;
		private string groupName;
		private IList<TransferDetailItem> subItems;
		private int totalCount;
		private int progressValue;
		private StepStates stepState;
		#endregion
		
		#region public interface
		/// <summary>
		/// Init runs last, after the devices and rootTask are assigned, but as a virtual call from
		/// the constructor it runs before any derived constructor body.
		/// </summary>
		public TransferListItem(int initialID, IMobileDevice srcDevice, IMobileDevice dstDevice, IRootTransferTask rootTask)
		{
			subItems = new List<TransferDetailItem>();
			groupID = initialID;
			sourceDevice = srcDevice;
			destDevice = dstDevice;
			this.rootTask = rootTask;
			needSpace = 0;
			Init();
		}
		protected virtual void Init()
		{
		   
		}
		#endregion

		public event ProgressChangedEventHandler ItemProgressChanged;

		#region	Private Members
		/// <summary>
		/// All four overloads queue the handler through InvokeOnMainThread; the handler is invoked
		/// without a null check, so callers must pass a non-null one.
		/// </summary>
		public void SafeInvoke(ProgressChangedEventHandler handler, object sender, ProgressChangedEventArgs e)
		{
			InvokeOnMainThread(delegate
			{
				handler(sender, e);
			});
		}
		public void SafeInvoke(SyncCompletedHandler handler, object sender, SyncCompletedEventArgs e)
		{
			InvokeOnMainThread(delegate
			{
				handler(sender, e);
			});
		}
		public void SafeBeginInvoke(ProgressChangedEventHandler handler, object sender, ProgressChangedEventArgs e)
		{
			InvokeOnMainThread(delegate
			{
				handler(sender, e);
			});
		}

		public void SafeBeginInvoke(SyncCompletedHandler handler, object sender, SyncCompletedEventArgs e)
		{
			InvokeOnMainThread(delegate
			{
				handler(sender, e);
			});
		}

		protected void ResetProgress()
		{
			int step = -progressValue;
			ShowProgressStep(step, true);
		}
		/// <param name="step"></param>
		/// <param name="success"></param>
		/// <remarks>支持多线程，无需要转主线程操作</remarks>
		public void ShowProgressStep(int step, bool success = true)
		{
			// Only positive steps have any effect. A successful step advances progressValue before
			// forwarding; a failed one is still forwarded to the root task but leaves CurrentIndex
			// unchanged. Example: with progressValue 3 and step 1, success gives 4 and
			// rootTask.UpdateProgress(groupID, 1), while failure keeps 3 but still sends 1.
			if (step > 0)
			{
				if (success)
				{
					progressValue += step;
				}
				UpdateProgress(step);
			}
		}

		private void UpdateProgress()
		{
		}
		protected virtual void UpdateProgress(int step)
		{
			// Without a root task, progress is only counted locally.
			if (rootTask != null)
			{
				rootTask.UpdateProgress(groupID, step);
			}
		}
		protected void OnLoadProgress(object sender, ProgressChangedEventArgs e)
		{
		}

		protected void OnSafeLoadProgress(object sender, ProgressChangedEventArgs e)
		{
		}

		public virtual bool Transfer()
		{
			return false;
		}

		public virtual void Cleanup()
		{
		}

		/// <summary>
		/// Applies one batch result to every sub-item: Success maps to Finish, Cancelled to
		/// Cancelled, and anything else to Failed.
		/// </summary>
		protected void OnBatchSave(object sender, SyncCompletedEventArgs e)
		{
			DetialStepStates newState;
			switch (e.Result)
			{
				case SyncResult.Success:
					newState = DetialStepStates.Finish;
					break;
				case SyncResult.Cancelled:
					newState = DetialStepStates.Cancelled;
					break;
				default:
					newState = DetialStepStates.Failed;
					break;
			}
			foreach (TransferDetailItem item in SubItems)
			{
				// 设为批项
				item.IsBatch = true;
				// IsBatch is set first so the notification raised by the Step assignment reports
				// batch mode; items already Failed or Cancelled keep that state instead of being
				// overwritten.
				if (item.Step != DetialStepStates.Failed &&
					item.Step != DetialStepStates.Cancelled)
					item.Step = newState;
			}
		}
		/// <summary>
		/// The handling below opens sheets on the transfer window, so it is moved to the main
		/// thread rather than run on the caller's thread.
		/// </summary>
		protected void OnCheckSaveStepChanged(object sender, IAsyncTaskStepEventArgs e)
		{
			InvokeOnMainThread(delegate
			{
				OnSafeCheckSaveStepChanged(sender, e);
			});
		}

		protected void OnSafeCheckSaveStepChanged(object sender, IAsyncTaskStepEventArgs e)
		{
			// Marks every step name as handled, including ones the switch ignores.
			e.Handled = true;
			ModalResult ret;
			switch (e.Name)
			{
				case TransferSteps.BackupWillEncrypt:
					{
						string password = rootTask.TransferUI.PassWordFromiOSBackupEncryWindow();
						// An empty or null password cancels both this step and the whole root
						// task.
						if (!string.IsNullOrEmpty(password))
						{
							e.UserValue = password;
						}
						else
						{
							e.Cancel = true;
							rootTask.Cancel();
						}
					}
					break;
				case TransferSteps.ChangeBackupPassword:
					{
						if (e.Status == TaskCompletedStatus.Failure)
						{
							ShowAlert(TransferAlertID.kTransferAlertID_iOSBackupEncryptError, "Remove Backup Password Error.");
						}
					}
					break;
				case TransferSteps.ChangeSmsApp:
					// While the group is Loading, the user is asked to set the default SMS app; in
					// any other state, to restore the previous default.
					if (StepState == StepStates.Loading)
					{
						ret = ShowSetDefaultSMSMessageBox();
					}
					else
					{
						ret = ShowRestoreDefaultSMSMessageBox();
					}

					// Any result ordered below ModalResult.OK counts as refusal: the step and root
					// task are cancelled and the transfer window is closed.
					if (ret < ModalResult.OK)
					{
						e.Cancel = true;
						rootTask.Cancel();
						rootTask.TransferUI.TransferWindow.Close();
					}

					break;
				case TransferSteps.FindMyiPhone:
					ret = ShowAlert(TransferAlertID.kTransferAlertID_iOSFindMyiPhoneError,
						ML.GetText("INF_Transfer_IOSSMS_FindMyiPhoneError", "Find My iPhone must be disabled before transfer SMS."));
					// Here a refusal cancels the step and the root task but leaves the window
					// open.
					if (ret < ModalResult.OK)
					{
						e.Cancel = true;
                        rootTask.Cancel();
					}

                    break;
				default:
					break;
			}
		}

		public ModalResult ShowAlert(TransferAlertID alertId, string message)
		{
			// Runs the alert as a sheet on the transfer window and converts the returned code to
			// ModalResult.
			NSAlert alert = rootTask.TransferUI.CommonAlert(alertId);
			return (ModalResult)alert.RunSheetModal(rootTask.TransferUI.TransferWindow);
		}

		private ModalResult ShowSetDefaultSMSMessageBox()
		{
			string msgText = ML.GetText("INF_NeedSetSmsApp", "Android 4.4 KitKat must set MobileGo as default sms app to transfer SMS.");
			return ShowAlert(TransferAlertID.kTransferAlertID_AndroidSetDefaultSMSApplication, msgText);
		}

		private ModalResult ShowRestoreDefaultSMSMessageBox()
		{
			string msgText = ML.GetText("INF_NeedRestoreSmsApp", "Please restore default sms app to original.");
			return ShowAlert(TransferAlertID.kTransferAlertID_AndroidRestoreDefaultSMSApplication, msgText);
		}
		
		#endregion

		#region overrideable
		public virtual void Cancel()
		{
			// The group's own task is cancelled before each sub-item's, using the same single read
			// of curTask as TransferDetailItem.Cancel.
			IAsyncTask task = curTask;
			if (task != null)
			{
				task.Cancel();
			}
			foreach (TransferDetailItem item in SubItems)
			{
				item.Cancel();
			}
		}
		#endregion

		internal void FireSaveProgress(object sender, ProgressChangedEventArgs e)
		{
			OnSaveProgress(sender, e);
		}

		/// <summary>
		/// Raises ItemProgressChanged on the calling thread; SafeInvoke exists for handlers that
		/// must run on the main thread.
		/// </summary>
		protected virtual void OnSaveProgress(object sender, ProgressChangedEventArgs e)
		{
			ProgressChangedEventHandler handler = ItemProgressChanged;
			if (handler != null)
			{
				handler(sender, e);
			}
		}

		#region public properties

		/// <summary>
		/// Property of total count
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public int TotalCount
		{
			get
			{
				return totalCount;
			}
			set
			{
				if (totalCount != value)
				{
					totalCount = value;
					UpdateProgress();
				}
			}
		}

		/// <summary>
		/// Property of current index
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public int CurrentIndex
		{
			get
			{
				return progressValue;
			}
			set
			{
				// Sets progressValue directly without sending anything to rootTask, unlike
				// ShowProgressStep.
				if (progressValue != value)
				{
					progressValue = value;
					UpdateProgress();
				}
			}
		}

		/// <summary>
		/// Property of group name
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public string GroupName
		{
			get
			{
				return groupName;
			}
			set
			{
				if (groupName != value)
				{
					groupName = value;
				}
			}
		}
		
		/// <summary>
		/// groupID
		/// </summary>
		public int GroupID
		{
			get
			{
				return groupID;
			}
		}

		private void SetStepHint()
		{
			// Maps the group state to a TransferGroupState on rootTask.TransferUI; a value not
			// listed here leaves the display unchanged.
			switch (stepState)
			{
				case StepStates.Normal:
					rootTask.TransferUI.SetGroupState(this.GroupID, TransferGroupState.kTransferGroupState_Waiting);
					break;
				case StepStates.Start:
					rootTask.TransferUI.SetGroupState(this.GroupID, TransferGroupState.kTransferGroupState_Transfering);
					break;
				case StepStates.Loaded:
					rootTask.TransferUI.SetGroupState(this.GroupID, TransferGroupState.kTransferGroupState_Loaded);
					break;
				case StepStates.Finish:
					rootTask.TransferUI.SetGroupState(this.GroupID, TransferGroupState.kTransferGroupState_Finished);
					break;
				case StepStates.Loading:
					rootTask.TransferUI.SetGroupState(this.GroupID, TransferGroupState.kTransferGroupState_Loading);
					break;
				case StepStates.Synchron:
					rootTask.TransferUI.SetGroupState(this.GroupID, TransferGroupState.kTransferGroupState_Synchroning);
					break;
				case StepStates.Failed:
					rootTask.TransferUI.SetGroupState(this.GroupID, TransferGroupState.kTransferGroupState_Failed);
					break;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public StepStates StepState
		{
			get
			{
				return stepState;
			}
			set
			{
				// Failed is terminal: once it is reached, every later assignment is ignored. The
				// display update is queued through InvokeOnMainThread rather than made inline.
				if (stepState != value && stepState != StepStates.Failed)//事务状态下，记录状态以便最后统一设置状态
				{
					stepState = value;
					this.InvokeOnMainThread(delegate
					{
						SetStepHint();
					});
				}
			}
		}
		/// <summary>
		/// 发送数据之前对数据预处理
		/// 
		/// 可以重载此方法来控制发送顺序，为了优化存储空间的检查，处理转码等
		/// </summary>
		public virtual void PrepareTransfer()
		{

		}

		public virtual long DestTotalSize
		{
			get
			{
				return 0;
			}
		}

		public virtual long TotalSize
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		///	Node list
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public IList<TransferDetailItem> SubItems
		{
			get
			{
				return subItems;
			}
		}
		#endregion
		#region Event handlers
		private void lbProgress_SizeChanged(object sender, EventArgs e)
		{
		}
		#endregion

		public MobileTrans.UI.TransferContent ListType
		{
			get { return listType; }
		}

		/// <summary>
		/// Keeps the enum's default value unless a subclass assigns it.
		/// </summary>
		protected MobileTrans.UI.TransferContent listType = default(MobileTrans.UI.TransferContent);

		public long NeedSpace
		{
			get { return needSpace; }
		}
		protected long needSpace = 0;
		
		protected IMobileDevice sourceDevice;
		protected IMobileDevice destDevice;
		protected IRootTransferTask rootTask;
		/// <summary>
		/// Separate from TransferDetailItem.curTask: this is the group-level task that Cancel
		/// stops.
		/// </summary>
		protected IAsyncTask curTask;
	}
}
