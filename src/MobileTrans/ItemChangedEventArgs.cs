/*
 * Event data carrying an item's ID, its new DetialStepStates value and whether it belongs to a
 * batch, all fixed at construction and exposed read-only.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MobileTrans.UI;

namespace MobileTrans
{
	/// <remarks>modify this structure with caution</remarks>
	public class ItemChangedEventArgs: EventArgs
	{
		int itemID;
		DetialStepStates itemState;
		bool batchState;

		/// <summary>
		/// The two-argument form always reports a non-batch change.
		/// </summary>
		public ItemChangedEventArgs(int nID, DetialStepStates state)
		{
			itemID = nID;
			itemState = state;
			batchState = false;
		}
		public ItemChangedEventArgs(int nID, DetialStepStates state, bool batchMode)
		{
			itemID = nID;
			itemState = state;
			batchState = batchMode;
		}
		public int ItemID
		{
			get
			{
				return itemID;
			}
		}

		public DetialStepStates ItemState
		{
			get
			{
				return itemState;
			}
		}

		public bool IsBatch
		{
			get
			{
				return batchState;
			}
		}
	}
}
