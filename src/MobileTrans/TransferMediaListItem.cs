/*
 * Media group whose TransferMedia forwards one transfer to curItem, the detail item being
 * processed, passing along this group's root task and devices; curItem must be set first.
 */
using System.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Common;
using DORLAVIO.Localization;
using ZALRELIN;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MobileTrans.UI;

namespace MobileTrans
{
	public class TransferMediaListItem : TransferListItem
	{
		public TransferMediaListItem(int initialID, IMobileDevice srcDevice, IMobileDevice dstDevice, IRootTransferTask rootTask)
			: base(initialID, srcDevice, dstDevice, rootTask)
        {
		}

		protected bool TransferMedia(IFileMedia sourceMedia, IFileMedia destMedia,
			string sourcefileName, string destFileName, IMediaCapacitability destMediaMgr, bool needConvert, bool inTransaction)
		{
			// The transaction flag doubles as batch mode, so a transactional upload advances group
			// progress when it completes.
			curItem.IsBatch = inTransaction;
			return curItem.TransferMedia(rootTask, sourceDevice, destDevice, sourceMedia, destMedia, sourcefileName, destFileName,
				destMediaMgr, needConvert, inTransaction);
        }

		protected void OnMediaProgress(object sender, ProgressChangedEventArgs e)
		{
            curItem.OnMediaProgress(sender, e);
		}

		protected TransferMediaDetailItem curItem;

    }
}
