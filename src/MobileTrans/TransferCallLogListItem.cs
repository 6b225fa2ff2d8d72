/*
 * Copies call log entries from a source device to a destination device as one transfer step.
 * PrepareTransfer runs the destination's save check. Transfer then prepares the destination (Clear
 * for a clean transfer, otherwise Add) and adds each source call to the destination log. Each
 * entry is saved when item save is supported, and a single list save runs at the end when the
 * destination's flags match. Cancellation or either device going offline stops the copy.
 */
using System;
using System.ComponentModel;
using ZALRELIN.Device;
using MobileTrans.UI;
using DORLAVIO.Localization;

namespace MobileTrans
{
    [DesignerCategory("Code")]
    public class TransferCallLogListItem : TransferListItem
    {
        public TransferCallLogListItem(int initialID, IMobileDevice sourceDevice, IMobileDevice destDevice, IRootTransferTask rootTask)
            : base(initialID, sourceDevice, destDevice, rootTask)
        {
            listType = TransferContent.kTransferContent_Calllog;
        }

        protected override void Init()
        {
			GroupName = ML.GetText("INF_BACKUP_CALLLOG", "Call logs");
            // TotalCount is zero when the source has no call manager.
            TotalCount = sourceDevice.CallManager == null ? 0 : sourceDevice.CallManager.CallLog.Count;
        }

        /// <summary>
        /// Same check as the other list items: runs only when the destination call manager
        /// implements the prepare-save interface, and the base preparation follows.
        /// </summary>
        public override void PrepareTransfer()
        {
            StepState = StepStates.Loading;

            IMobilePrepareSaveSync msync = destDevice.CallManager as IMobilePrepareSaveSync;
            if (msync != null)
            {
                PurposeOfPrepareSave purpose = PurposeOfPrepareSave.Add;
                if (rootTask.CleanBeforeTransfer)
                {
                    purpose = PurposeOfPrepareSave.Clear;
                }
                curTask = msync.CheckSave(purpose, null, null);
                if (curTask != null)
                {
                    curTask.StepChanged += new IAsyncTaskStepEventHandler(OnCheckSaveStepChanged);
                    curTask.WaitDone();
                    curTask = null;
                }
            }
            base.PrepareTransfer();
        }

        public override bool Transfer()
        {
            return TransferCalllog();
        }

        /// <summary>
        /// Returns false after preparation if canceled (no Failed state), on cancellation or
        /// disconnection mid-copy (Failed), or when the list save fails.
        /// </summary>
        private bool TransferCalllog()
        {
            StepState = StepStates.Loading;

            IMobilePrepareSaveSync msync = destDevice.CallManager as IMobilePrepareSaveSync;
            if (msync != null)
            {
                PurposeOfPrepareSave purpose;
                if (rootTask.CleanBeforeTransfer)
                {
                    purpose = PurposeOfPrepareSave.Clear;
                }
                else
                {
                    purpose = PurposeOfPrepareSave.Add;
                }
                curTask = msync.PrepareSave(purpose, null, null);
                if (curTask != null)
                {
                    curTask.WaitDone();
                }
                curTask = null;
            }

            StepState = StepStates.Loaded;


            if (rootTask.IsCanceled)
            {
                return false;
            }
            StepState = StepStates.Start;
            bool supportItemSync = (destDevice.CallManager.CallLog.SupportSyncMethods & MobileSyncMethods.ItemSave) == MobileSyncMethods.ItemSave;
            var sourceCallManager = sourceDevice.CallManager;

            foreach (ICallItem item in sourceCallManager.CallLog)
            {
                if (rootTask.IsCanceled || !destDevice.Connection.IsOnline || !sourceDevice.Connection.IsOnline)
                {
                    StepState = StepStates.Failed;
                    return false;
                }
                // Only number, time, duration and call type are carried over.
                ICallItem callitem = destDevice.CallManager.CallLog.Add(item.Number, item.Time, item.Duration, item.CallType);
				PhoneTransferTrace.Log("[PT] TransferCalllog: sCalllogM.CallLog.Save");

				// Each entry is saved and awaited in turn. Only successful saves step progress,
				// while the save-progress event fires for every entry.
				if (supportItemSync)
				{
					curTask = callitem.Save();
					bool saveResult = curTask.WaitDone();
					curTask = null;
					if (saveResult)
					{
						ShowProgressStep(1, true);
					}
				}
                OnSaveProgress(this, new System.ComponentModel.ProgressChangedEventArgs(0, this));
            }

			// The destination flags masked with ItemAsBatch must equal ListSave exactly. Any other
			// result ends as Finish without a list save, and a successful list save advances
			// progress by the full source count.
			if ((destDevice.CallManager.CallLog.SupportSyncMethods & MobileSyncMethods.ItemAsBatch) == MobileSyncMethods.ListSave)
			{
				IAsyncTask task = destDevice.CallManager.CallLog.Save(OnBatchSave);
				curTask = task;
				if (task != null && task.WaitDone())
				{
					ShowProgressStep(sourceDevice.CallManager.CallLog.Count, true);
					StepState = StepStates.Finish;
				}
				else
				{
					curTask = null;
					StepState = StepStates.Failed;
					return false;
				}
				curTask = null;
			}
			else
			{
				StepState = StepStates.Finish;
			}
            return true;
        }
    }
}
