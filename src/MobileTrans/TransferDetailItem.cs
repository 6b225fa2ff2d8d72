/*
 * Represents one entry inside a TransferListItem group, holding its ID, title, owner ID, state and
 * the object being transferred. Assigning a different Step raises the static stateChangedNotify
 * event with ID, Step and IsBatch, so one subscriber sees changes from every instance. Progress
 * reports, progress steps and main-thread dispatch are all forwarded to the parent item. Cancel
 * stops whatever task a subclass has stored in curTask.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Timers;
using ZALRELIN.Device;
using ZALRELIN.Common;
using DORLAVIO.Localization;
using MonoMac;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace MobileTrans
{
	public delegate void StateChangedHandler(Object sender, ItemChangedEventArgs e);

	public class TransferDetailItem
	{
		int itemID;
		string itemTitle;
		int ownerID;
		DetialStepStates step;
		string failToolTip;
		object transferObject;
		string statusTextPrefix;
		bool isBatch;
		protected TransferListItem parentItem;
		
		/// <summary>
		/// Static, so it is shared by all instances, and a subscribed handler stays referenced
		/// until it is removed explicitly.
		/// </summary>
		public static event StateChangedHandler stateChangedNotify;
		protected IAsyncTask curTask;
		
		public TransferDetailItem(TransferListItem parentItem, int nItemID, string strTitle, int nOwnerID, object transferObj)
		{
			this.parentItem = parentItem;
			itemID = nItemID;
			// A null title becomes empty, so Title and ItemCaption never return null; Step starts
			// as Normal without raising a notification.
			if (strTitle == null)
			{
				itemTitle = string.Empty;
			}
			else
			{
				itemTitle = strTitle;
			}
			ownerID = nOwnerID;
			step = DetialStepStates.Normal;
			transferObject = transferObj;
			ProgressFinished = false;
		}

		#region	Action
		public virtual void Cancel()
		{
			// Reads curTask once, so a concurrent reset to null between the check and the call
			// cannot throw.
			IAsyncTask task = curTask;
			if (task != null)
			{
				task.Cancel();
			}
		}
		#endregion

		#region	Thread Synchroniztion
		public void ShowProgressStep(int step, bool success = true)
		{
			parentItem.ShowProgressStep(step, success);
		}

		protected void OnSaveProgress(object sender, ProgressChangedEventArgs e)
		{
			// The parent group is passed as sender; OnProgress puts this item in the args'
			// UserState so listeners can still tell items apart.
			parentItem.FireSaveProgress(parentItem, e);
		}

		public void InvokeOnMainThread(NSAction action)
		{
			parentItem.InvokeOnMainThread(action);
		}
		#endregion

		#region	Private Members

		#region	UI
		private void UpdateStepState()
		{
			StateChangedHandler handler = stateChangedNotify;
			if (handler != null)
			{
				handler(this, new ItemChangedEventArgs(ID, step, IsBatch));
			}
		}
		private void UpdateStatusText()
		{
           
		}
		public void OnProgress(int percent)
		{
			OnSaveProgress(this, new ProgressChangedEventArgs(percent, this));
		}

		private void lbResult_SizeChanged(object sender, EventArgs e)
		{
		}

		#endregion
		#endregion

		#region Public Properties

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public DetialStepStates Step
		{
			get
			{
				return step;
			}
			set
			{
				if (step != value)
				{
					step = value;
					UpdateStepState();
				}
			}
		}
		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public string StatusTextPrefix
		{
			get
			{
				return statusTextPrefix;
			}
			set
			{
				if (statusTextPrefix != value)
				{
					statusTextPrefix = value;
					UpdateStatusText();
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public string FailToolTip
		{
			get
			{
				return failToolTip;
			}
			set
			{
				failToolTip = value;
				// Unlike Step, this re-raises the state notification on every assignment, even
				// when neither the step nor the text changed.
				UpdateStepState();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[System.ComponentModel.Browsable(false)]
		public object TransferObject
		{
			get
			{
				return transferObject;
			}
			set
			{
				transferObject = value;
			}
		}

		public string ItemCaption
		{
			get
			{
				return itemTitle;
			}
		}
		
		/// <summary>
		/// ID
		/// </summary>
		public int ID
		{
			get
			{
				return itemID;
			}
		}

		public string Title
		{
			get
			{
				return itemTitle;
			}
		}

		public int OwnerID
		{
			get
			{
				return ownerID;
			}
		}

		public bool ProgressFinished
		{
			get;
			set;
		}

		public bool IsBatch
		{
			get
			{
				return isBatch;
			}
			set
			{
				// UpdateStepState reads this, so set it before changing Step when the notification
				// should report batch mode.
				isBatch = value;
			}
		}
		#endregion
	}
}
