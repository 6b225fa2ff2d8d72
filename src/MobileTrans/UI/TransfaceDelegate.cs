using System;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace MobileTrans.UI
{
	/// <summary>
	/// The protocol of Transface's Delegate: the messages the native window layer sends when the user acts
	/// on it. The program's subclass overrides each one it answers; the native side sends only those.
	/// </summary>
	[Model]
	[Register ("TransfaceDelegate", true)]
	public class TransfaceDelegate : NSObject
	{
		// The home page and the mode.
		[Export ("changeWorkMode:")]
		public virtual void ChangeWorkMode (TransMode workMode)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("exitTranferPage")]
		public virtual void ExitTranferPage ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		// Restore: the source, the backup list, BlackBerry, iTunes music, iCloud and OneDrive.
		[Export ("setRestoreMode:")]
		public virtual void SetRestoreMode (RestoreMode restoreMode)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("changeRestoreMode:")]
		public virtual void ChangeRestoreMode (RestoreMode restoreMode)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("changeSelectRestore:")]
		public virtual void ChangeSelectRestore (NSDictionary restoreInfo)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("deleteBackupFile:")]
		public virtual void DeleteBackupFile (NSDictionary deleteFile)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("addBlackBerryBackupSearchPath:")]
		public virtual void AddBlackBerryBackupSearchPath (NSString searchPath)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("sendBlackBerry10KeyWithAccount:password:secretKey:")]
		public virtual void SendBlackBerry10KeyWithAccount (string account, string password, string orSecrectKey)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("cancelBB10BackupDecrypt")]
		public virtual void CancelBB10BackupDecrypt ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("changeiTunesMusicSelects:")]
		public virtual void ChangeiTunesMusicSelects (NSArray selects)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("iCloudLogin:password:")]
		public virtual void ICloudLogin (NSString appleID, NSString password)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("iCloudSignOut")]
		public virtual void iCloudSignOut ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("parseiCloudBackupInfo")]
		public virtual void ParseiCloudBackupInfo ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("selectiCloudBackup:")]
		public virtual void selectiCloudBackup (NSDictionary backupfileinfo)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("iCloudBackupDownload:")]
		public virtual void iCloudBackupDownload (NSDictionary backupfileinfo)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("canceliCloudDownload:")]
		public virtual void canceliCloudDownload (NSDictionary backupfileinfo)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("decryptBackupFile:")]
		public virtual void decryptBackupFile (NSDictionary backupfileinfo)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("deleteiCloudBackup:")]
		public virtual void deleteiCloudBackup (NSDictionary backupfileinfo)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("perDownloadedICloudBackupInfos")]
		public virtual NSArray perDownloadedICloudBackupInfos ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("checkLocaliCloudPackage")]
		public virtual bool checkLocaliCloudPackage ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("changeOneDriveBackup:")]
		public virtual void ChangeOneDriveBackup (NSString token)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("getBackupDirPath")]
		public virtual NSString getBackupDirPath ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		// The phones: connecting, choosing among several, flipping source and destination.
		[Export ("reConnectDevice:")]
		public virtual void ReConnectDevice (MobileIdentifier mobile)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("cancelConnectDevice:")]
		public virtual void CancelConnectDevice (MobileIdentifier mobile)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("androidUSBDebugShowAgain")]
		public virtual void androidUSBDebugShowAgain ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("getOtherDevice")]
		public virtual NSArray getOtherDevice ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("deviceSelectChanged:mobile:")]
		public virtual void DeviceSelectChanged (NSDictionary deviceInfo, MobileIdentifier mobile)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("exchangeClicked")]
		public virtual void ExchangeClicked ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("morethanTwoPhoneDoubleClicked")]
		public virtual void MorethanTwoPhoneDoubleClicked ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("getDeviceType:")]
		public virtual MobileSystemType GetDeviceType (MobileIdentifier mobile)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("rebootiOSdevice")]
		public virtual void RebootiOSdevice ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("forceReloadDevice")]
		public virtual void ForceReloadDevice ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		// The copy: contents, wiping the destination first, start and stop, the trial and the device limit.
		[Export ("setTransContent:enabled:")]
		public virtual void SetTransContentEnabled (TransferContent content, bool enabled)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("setClearDestination:")]
		public virtual void SetClearDestination (bool clear)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("copyClicked")]
		public virtual void CopyClicked ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("stopTransfer")]
		public virtual void StopTransfer ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("getDeviceLimit")]
		public virtual int getDeviceLimit ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("hasTryCopyInTrial")]
		public virtual bool HasTryCopyInTrial ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("showTrialRegistWindow:")]
		public virtual void ShowTrialRegistWindow (NSWindow registWindow)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		// Erasing a phone.
		[Export ("wipeDataPrepare:")]
		public virtual void WipeDataPrepare (int taskID)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("wipeDataStart")]
		public virtual void WipeDataStart ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}

		[Export ("wipeDataStop")]
		public virtual void WipeDataStop ()
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}
	}

	/// <summary>
	/// The protocol of Transface's CollectDelegate: the usage counts the native window layer reports, of the
	/// three kinds that DataCollectType names (a common counter, an automatically created one, a custom
	/// string value).
	/// </summary>
	[Model]
	[Register ("TransfaceDataCollectDelegate", true)]
	public class TransfaceDataCollectDelegate : NSObject
	{
		[Export ("dataCollect:target:key:")]
		public virtual void DataCollect (DataCollectType type, string target, string key)
		{
			throw new You_Should_Not_Call_base_In_This_Method ();
		}
	}
}
