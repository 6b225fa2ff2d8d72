using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MobileTrans.UI;
using ZALRELIN.Control;

namespace MobileTrans
{
	/// <summary>
	/// TransfaceHandler's callbacks, each forwarded to the MainController method that answers it. The native
	/// side names the phone slot by MobileIdentifier, whose Source and Target are DeviceTypes' Source and
	/// Destination.
	/// </summary>
	public partial class TransfaceHandler
	{
		readonly MainController controller;

		public TransfaceHandler (MainController controller)
		{
			this.controller = controller;
		}

		public override void ChangeWorkMode (TransMode workMode)
		{
			controller.ChangeWorkMode (workMode);
		}

		public override void ExitTranferPage ()
		{
			controller.ExitTranferPage ();
		}

		public override void SetRestoreMode (RestoreMode restoreMode)
		{
			controller.setRestoreMode (restoreMode);
		}

		public override void ChangeRestoreMode (RestoreMode restoreMode)
		{
			controller.ChangeRestoreMode (restoreMode);
		}

		public override void ChangeSelectRestore (NSDictionary restoreInfo)
		{
			controller.ChangeSelectRestore (restoreInfo);
		}

		public override void DeleteBackupFile (NSDictionary deleteFile)
		{
			controller.DeleteBackupFile (deleteFile);
		}

		public override void AddBlackBerryBackupSearchPath (NSString searchPath)
		{
			controller.AddBlackBerryBackupSearchPath (searchPath);
		}

		public override void SendBlackBerry10KeyWithAccount (string account, string password, string orSecrectKey)
		{
			controller.SendBlackBerry10KeyWithAccount (account, password, orSecrectKey);
		}

		public override void CancelBB10BackupDecrypt ()
		{
			controller.CancelBB10BackupDecrypt ();
		}

		public override void ChangeiTunesMusicSelects (NSArray selects)
		{
			controller.ChangeiTunesMusicSelects (selects);
		}

		public override void ICloudLogin (NSString appleID, NSString password)
		{
			controller.ICloudLogin (appleID, password);
		}

		public override void iCloudSignOut ()
		{
			controller.iCloudSignOut ();
		}

		public override void ParseiCloudBackupInfo ()
		{
			controller.ParseiCloudBackupInfo ();
		}

		public override void selectiCloudBackup (NSDictionary backupfileinfo)
		{
			controller.selectiCloudBackup (backupfileinfo);
		}

		public override void iCloudBackupDownload (NSDictionary backupfileinfo)
		{
			controller.iCloudBackupDownload (backupfileinfo);
		}

		public override void canceliCloudDownload (NSDictionary backupfileinfo)
		{
			controller.canceliCloudDownload (backupfileinfo);
		}

		public override void decryptBackupFile (NSDictionary backupfileinfo)
		{
			controller.decryptBackupFile (backupfileinfo);
		}

		public override void deleteiCloudBackup (NSDictionary backupfileinfo)
		{
			controller.deleteiCloudBackup (backupfileinfo);
		}

		public override NSArray perDownloadedICloudBackupInfos ()
		{
			return controller.perDownloadedICloudBackupInfos ();
		}

		public override bool checkLocaliCloudPackage ()
		{
			return controller.checkLocaliCloudPackage ();
		}

		public override void ChangeOneDriveBackup (NSString token)
		{
			controller.ChangeOneDriveBackup (token);
		}

		public override NSString getBackupDirPath ()
		{
			return controller.getBackupDirPath ();
		}

		public override void ReConnectDevice (MobileIdentifier mobile)
		{
			controller.ReConnectDevice ((DeviceTypes) mobile);
		}

		public override void CancelConnectDevice (MobileIdentifier mobile)
		{
			controller.CancelConnectDevice ((DeviceTypes) mobile);
		}

		public override void androidUSBDebugShowAgain ()
		{
			controller.androidUSBDebugShowAgain ();
		}

		public override NSArray getOtherDevice ()
		{
			return controller.getOtherDevice ();
		}

		public override void DeviceSelectChanged (NSDictionary deviceInfo, MobileIdentifier mobile)
		{
			controller.DeviceSelectChanged (deviceInfo, mobile);
		}

		public override void ExchangeClicked ()
		{
			controller.btnExchange_Click (this, EventArgs.Empty);
		}

		public override void MorethanTwoPhoneDoubleClicked ()
		{
			controller.lbMorethanTwoPhone_DoubleClick (this, EventArgs.Empty);
		}

		public override MobileSystemType GetDeviceType (MobileIdentifier mobile)
		{
			return controller.GetDeviceType (mobile);
		}

		public override void RebootiOSdevice ()
		{
			controller.RebootiOSdevice ();
		}

		public override void ForceReloadDevice ()
		{
			controller.ForceReloadDevice ();
		}

		public override void SetTransContentEnabled (TransferContent content, bool enabled)
		{
			controller.SetTransContentEnabled (content, enabled);
		}

		public override void SetClearDestination (bool clear)
		{
			controller.SetClearDestination (clear);
		}

		public override void CopyClicked ()
		{
			controller.btnCopy_Click (this, EventArgs.Empty);
		}

		public override void StopTransfer ()
		{
			controller.StopTransfer ();
		}

		public override int getDeviceLimit ()
		{
			return controller.getDeviceLimit ();
		}

		public override bool HasTryCopyInTrial ()
		{
			return controller.HasTryCopyInTrial;
		}

		public override void ShowTrialRegistWindow (NSWindow registWindow)
		{
			controller.ShowTrialRegistWindow (registWindow);
		}

		public override void WipeDataPrepare (int taskID)
		{
			controller.btnWipeData_prepare (this, EventArgs.Empty, taskID);
		}

		public override void WipeDataStart ()
		{
			controller.btnWipeData_start (this, EventArgs.Empty);
		}

		public override void WipeDataStop ()
		{
			controller.btnWipeData_stop (this, EventArgs.Empty);
		}
	}
}
