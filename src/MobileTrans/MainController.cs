/*
 * Coordinates the transfer window's source and destination device slots across the phone-to-phone,
 * backup, restore and erase work modes, and drives copying and wiping from them. Each slot is an
 * IConnectControl reference. ChangeWorkMode, ExitTranferPage and ExchangeDevice repoint these
 * references between the two DeviceConnectController instances and the RestoreControl, then rewire
 * their events. Device manager insert and remove notifications are handed to the thread pool,
 * placed into empty slots according to the mode, and reflected in the connected count and content
 * statistics shown by the Transface UI. TransferItemController keeps the per-device statistics
 * that enable the copy button. btnCopy_Click applies registration, trial and per-device limits
 * before it starts a TransferController.
 */
using System;
using System.Collections.Generic;

using MonoMac.Foundation;
using MonoMac.AppKit;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using App.Embedded;
using ZALRELIN;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Configuration.MT;
using ZALRELIN.Device;
using ZALRELIN.Control;
using ZALRELIN.Device.Management;
using ZALRELIN.Device.Backup.Archive;

using MobileTrans.UI;
using ZALRELIN.Device.WinPhone;
using ZALRELIN.Device.IOS;
using ZALRELIN.Control.SE;

namespace MobileTrans
{
  /// <summary>
  /// Implements IRestoreDelegate so the RestoreControl can report iCloud, BlackBerry 10, playlist
  /// and statistics events back here. Several of those callbacks are queued onto the main thread
  /// before they touch the UI.
  /// </summary>
  public class MainController : NSWindowDelegate, IRestoreDelegate
  {
    
    /// <summary>
    /// Shown in the UI as the number of connected phones. It is recomputed from
    /// DeviceManager.Devices on each insert, removal and AutoHostDevices call rather than counted
    /// up and down, and BlackBerry devices are subtracted from it.
    /// </summary>
    private int connectedDeviceCount;
    
    /// <summary>
    /// The two connection controllers always exist. sourceDeviceControl and destDeviceControl point
    /// at them, and ExchangeDevice can swap which controller fills which role.
    /// </summary>
    private DeviceConnectController sourceConnectController;
    private DeviceConnectController destConnectController;    
    /// <summary>
    /// Holds the statistics of the current source/destination pair. Its StatLoaded and HaveCopy
    /// flags decide whether the start-copy button is enabled.
    /// </summary>
    private TransferItemController transStatistician;
    
    /// <summary>
    /// In restore mode, ChangeWorkMode makes this the source slot, so the restore backup plays the
    /// part of the source phone.
    /// </summary>
    private RestoreControl restoreControl;
    /// <summary>
    /// The current source slot. It is sourceConnectController, restoreControl in restore mode, or
    /// destConnectController after an exchange.
    /// </summary>
    private IConnectControl sourceDeviceControl;
    private IConnectControl destDeviceControl;
    private Transface transUI;
    private TransferController transferCtl;
    /// <summary>
    /// Set when the trial-limit sheet returns 1 during btnCopy_Click. It is exposed read-only
    /// through HasTryCopyInTrial and cleared by InitializeComponent.
    /// </summary>
    private bool hasTryCopyInTrial = false;
    /// <summary>
    /// Non-null only while btnCopy_Click shows the trial-limit sheet. ModalWindowWillClose and
    /// ShowTrialRegistWindow compare windows against it to tell that sheet apart.
    /// </summary>
    private NSWindow trialWnd;
    
    /// <summary>
    /// Whether the destination should be emptied before transfer. It becomes CleanBeforeTransfer
    /// except in trial runs. It is reset to false whenever the destination changes: on exit, on
    /// removal of the destination, and on exchange.
    /// </summary>
    private bool bClearDestinationMobile = false;
    
    public event EventHandler WipingDeviceConnect;
    
    /// <summary>
    /// Set by ChangeWorkMode and reset to kTransMode_Select by ExitTranferPage. Most public entry
    /// points check it and do nothing in other modes.
    /// </summary>
    TransMode currentMode;
    
    /// <summary>
    /// A new instance is created by each btnWipeData_prepare call, after the previous one is
    /// disposed. While it reports a wipe in progress, insert and removal handling for Android
    /// sources changes.
    /// </summary>
    ZALRELIN.Control.SE.SEControl seController;
    
    /// <summary>
    /// A device queued to become the erase source. AutoHostDevices consumes it in erase mode,
    /// taking it before any free device.
    /// </summary>
    IMobileDevice shouldEraseDevice;
    /// <summary>
    /// Devices seen announcing an uncancelled reboot while they were a transfer destination.
    /// LoadStatisticsInfo forces one full reload for such a device and then removes it from the
    /// list.
    /// </summary>
    List<IMobileDevice> rebootDevices = new List<IMobileDevice>();
    
    /// <summary>
    /// Keeps the BlackBerry guide from being shown more than once per phone-mode session. It is
    /// cleared on entering phone mode and when no unsupported BlackBerry device remains.
    /// </summary>
    bool blackberryNavShowed = false;
    /// <summary>
    /// True for the duration of btnCopy_Click, including its early returns. FindBlackBerryDevice
    /// stays silent while it is set.
    /// </summary>
    bool isCopying = false;

    public MainController()
    {
      connectedDeviceCount = 0;
      Console.WriteLine("MainController initialize...");
      Initialize();

    }

    /// <summary>
    /// Unsubscribing first means repeated calls, one per ChangeWorkMode, leave a single
    /// subscription on the source and destination controls. It must run after the slot references
    /// are reassigned so the handlers attach to the current controls.
    /// </summary>
    void RegisterDeviceEvents()
    {
      UnRegisterDeviceEvents();

      if (sourceDeviceControl != null)
      {
        sourceDeviceControl.DeviceChanged += OnSourceDeviceChanged;
        sourceDeviceControl.DeviceLoaded += OnSourceDeviceLoaded;
        sourceDeviceControl.DeviceDisConnected += OnSourceDeviceDisConnected;
      }
      if (transStatistician != null)
      {
        transStatistician.DeviceStateLoaded += OnDeviceContentsLoaded;
      }
      if (destDeviceControl != null)
      {
        destDeviceControl.DeviceChanged += OnDestDeviceChanged;
        destDeviceControl.DeviceLoaded += OnDestDeviceLoaded;
        destDeviceControl.DeviceDisConnected += OnDestDeviceDisConnected;
      }  
    }

    /// <summary>
    /// Detaches the slot handlers from whatever controls the slots point at now. ExitTranferPage
    /// calls it before it clears and repoints the slots.
    /// </summary>
    void UnRegisterDeviceEvents()
    {
      if (sourceDeviceControl != null)
      {
        sourceDeviceControl.DeviceChanged -= OnSourceDeviceChanged;
        sourceDeviceControl.DeviceLoaded -= OnSourceDeviceLoaded;
        sourceDeviceControl.DeviceDisConnected -= OnSourceDeviceDisConnected;
      }

      if (destDeviceControl != null)
      {
        destDeviceControl.DeviceChanged -= OnDestDeviceChanged;
        destDeviceControl.DeviceLoaded -= OnDestDeviceLoaded;
        destDeviceControl.DeviceDisConnected -= OnDestDeviceDisConnected;
      }
    }

    
    /// <summary>
    /// Builds the controllers once, from the constructor. The UI is not attached yet;
    /// InitializeComponent does that and must run before any mode change.
    /// </summary>
    void Initialize()
    {
      sourceConnectController = new DeviceConnectController();
      destConnectController = new DeviceConnectController();
      
      transStatistician = new TransferItemController();
      restoreControl = new RestoreControl();
      // Makes this instance the receiver of RestoreControl callbacks, such as iCloudLoginResult
      // and UpdateRestoreData.
      restoreControl.RestoreDelegate = this;

      sourceConnectController.DeviceType = DeviceTypes.Source;
      destConnectController.deviceType = DeviceTypes.Destination;
    }

    /// <summary>
    /// Attaches the Transface to every controller and resets both slots to the connection
    /// controllers. The static DeviceManager events for unsupported devices are removed before they
    /// are added, so a second call leaves one subscription. USB notifications are registered with a
    /// HandleRef that wraps IntPtr.Zero. Each listed modal window gets ModalWindowWillClose on
    /// WillClose, so closing it ends its sheet.
    /// </summary>
    public void InitializeComponent(Transface ui)
    {
      Console.WriteLine("MainController IinitializeComponent...");
      transUI = ui;

      sourceConnectController.transUI = transUI;
      destConnectController.transUI = transUI;
      
      transStatistician.transUI = transUI;
      
      sourceDeviceControl = sourceConnectController;
      destDeviceControl = destConnectController;
      
      hasTryCopyInTrial = false;
      
      #region RegisterDeviceManagerNotification
      DeviceManager.UnsupportDeviceInserted -= OnUnsupportDeviceInserted;
      DeviceManager.UnsupportDeviceRemoved -= OnUnsupportDeviceRemoved;
      DeviceManager.UnsupportDeviceInserted += OnUnsupportDeviceInserted;
      DeviceManager.UnsupportDeviceRemoved += OnUnsupportDeviceRemoved;
      
      DeviceManager.RegisterUSBDevicesNotify(new HandleRef(this, IntPtr.Zero));
      #endregion

      transUI.InstallDeamonWindow.WillClose += ModalWindowWillClose;
      transUI.AndroidAuthorizeTipWindow.WillClose += ModalWindowWillClose;
      transUI.USBDebugTipWindow.WillClose += ModalWindowWillClose;
      transUI.LGPTPWindow.WillClose += ModalWindowWillClose;
      transUI.AndroidRecommendationWindow.WillClose += ModalWindowWillClose;
      transUI.iOSRecommendationWindow.WillClose += ModalWindowWillClose;
      transUI.AndroidReconnectTipWindow.WillClose += ModalWindowWillClose;
      transUI.ConnectWindow.WillClose += ModalWindowWillClose;
    }

    /// <summary>
    /// Maps the UI's RestoreMode onto the BackupFileType that RestoreControl understands. Any mode
    /// not listed, such as kRestoreMode_None, falls back to the same type as
    /// kRestoreMode_FromMobileTrans.
    /// </summary>
    public BackupFileType switchRestoreMode(RestoreMode restoreMode)
    {
      BackupFileType type = BackupFileType.SyroMex;
      if (restoreMode == RestoreMode.kRestoreMode_FromMobileTrans)
      {
        type = BackupFileType.SyroMex;
      }
      else if (restoreMode == RestoreMode.kRestoreMode_FromBlackBerry)
      {
        type = BackupFileType.BlackBerry;
      }
      else if (restoreMode == RestoreMode.kRestoreMode_FromiTunesBackup)
      {
        type = BackupFileType.iTunesBackup;
      }
      else if (restoreMode == RestoreMode.kRestoreMode_FromiTunesMusic)
      {
        type = BackupFileType.iTunesMusic;
      }
      else if (restoreMode == RestoreMode.kRestoreMode_FromiCloud)
      {
        type = BackupFileType.iCloud;
      }
      else if (restoreMode == RestoreMode.kRestoreMode_FromOneDriver)
      {
        type = BackupFileType.oneDrive;
      }
      else
      {
        type = BackupFileType.SyroMex;
      }
      return type;
    }

    /// <summary>
    /// Only sets FileType. Unlike ChangeRestoreMode, it does not notify restoreControl through
    /// restoreModeChanged.
    /// </summary>
    public void setRestoreMode(RestoreMode restoreMode)
    {
      restoreControl.FileType = switchRestoreMode(restoreMode);
    }

    public void ChangeRestoreMode(RestoreMode restoreMode)
    {
      BackupFileType fileType = switchRestoreMode(restoreMode);
      this.restoreControl.restoreModeChanged(fileType);
    }

    /// <summary>
    /// Statistics are cleared with force before the restore list changes, so the old selection's
    /// counts are not shown. The copy button is then re-evaluated.
    /// </summary>
    public void ChangeSelectRestore(NSDictionary restoreInfo)
    {
      this.ResetStatisticsInfo(true);
      restoreControl.restoreListChanged(restoreInfo);
      this.UpdateCopyStatus();
    }

    /// <summary>
    /// Acts only in restore mode. NSString arguments are converted to managed strings, and null
    /// stays null. The outcome arrives later through iCloudLoginResult.
    /// </summary>
    public void ICloudLogin(NSString appleID, NSString password)
    {
      if (this.currentMode == TransMode.kTransMode_Restore)
      {
        this.restoreControl.ICloudLogin(appleID == null ? null : appleID.ToString(), password == null ? null : password.ToString());
      }
    }

    public void iCloudSignOut()
    {
      if (this.currentMode == TransMode.kTransMode_Restore)
      {
        this.restoreControl.iCloudSignOut();
      }
    }

    public void iCloudBackupDownload(NSDictionary backupfileinfo)
    {
      if (this.currentMode == TransMode.kTransMode_Restore)
      {
        this.restoreControl.iCloudBackupDownload(backupfileinfo);
      }
    }

    public void canceliCloudDownload(NSDictionary backupfileinfo)
    {
      if (this.currentMode == TransMode.kTransMode_Restore)
      {
        this.restoreControl.canceliCloudDownload(backupfileinfo);
      }
    }

    public void decryptBackupFile(NSDictionary backupfileinfo)
    {
      if (this.currentMode == TransMode.kTransMode_Restore)
      {
        this.restoreControl.decryptBackupFile(backupfileinfo);
      }
    }

    public void deleteiCloudBackup(NSDictionary backupfileinfo)
    {
      if (this.currentMode == TransMode.kTransMode_Restore)
      {
        this.restoreControl.deleteiCloudBackup(backupfileinfo);
      }
    }

    /// <summary>
    /// Like ChangeSelectRestore, it resets statistics before the selection changes and refreshes
    /// the copy button afterwards, but only in restore mode.
    /// </summary>
    public void selectiCloudBackup(NSDictionary backupfileinfo)
    {
      if (this.currentMode == TransMode.kTransMode_Restore)
      {
        this.ResetStatisticsInfo(true);
        this.restoreControl.selectiCloudBackup(backupfileinfo);
        this.UpdateCopyStatus();
      }
    }

    /// <summary>
    /// Outside restore mode this returns an empty array rather than null, so callers can enumerate
    /// the result without a check.
    /// </summary>
    public NSArray perDownloadedICloudBackupInfos()
    {
      if (this.currentMode == TransMode.kTransMode_Restore)
      {
        return this.restoreControl.perDownloadedICloudBackupInfos();
      }
      return new NSArray();
    }

    public bool checkLocaliCloudPackage()
    {
      return (this.currentMode == TransMode.kTransMode_Restore) && this.restoreControl.checkLocaliCloudPackage();
    }

    public void ParseiCloudBackupInfo()
    {
      if (this.currentMode == TransMode.kTransMode_Restore)
      {
        this.restoreControl.ParseiCloudBackupInfo();
      }
    }

    /// <summary>
    /// This and the four callbacks below may be raised off the main thread by RestoreControl.
    /// BeginInvokeOnMainThread queues the UI update and returns without waiting for it.
    /// </summary>
    public void iCloudLoginResult(RestoreControl ctl, LogoinAuthResult Result)
    {
      this.BeginInvokeOnMainThread(delegate
      {
        this.transUI.iCloudLoginResult(Result);
      });
    }

    public void iCloudDownloadProgress(RestoreControl ctl, long progress, long size)
    {
      this.BeginInvokeOnMainThread(delegate
      {
        this.transUI.iCloudDownloadProgress(progress, size);
      });
    }

    public void iCloudDownloadResult(RestoreControl ctl, DownloadBackupResult Result)
    {
      this.BeginInvokeOnMainThread(delegate
      {
        this.transUI.iCloudDownloadResult(Result);
      });
    }

    public void ParseiCloudBackupInfoResult(RestoreControl ctl, ParseBackupInfoResult Result, NSArray fileinfos)
    {
      this.BeginInvokeOnMainThread(delegate
      {
        this.transUI.ParseiCloudBackupInfoResult(Result, fileinfos);
      });
    }

    public void decryptBackupFileResult(RestoreControl ctl, bool success)
    {
      this.BeginInvokeOnMainThread(delegate
      {
        this.transUI.decryptBackupFileResult(success);
      });
    }

    /// <summary>
    /// Returns the latest backup directory from config only in backup mode with a destination (the
    /// backup-file device) present. Otherwise it returns an empty NSString.
    /// </summary>
    public NSString getBackupDirPath()
    {
      if (this.currentMode == TransMode.kTransMode_Backup && this.destDeviceControl.Device != null)
      {
        return new NSString(BaseConfig.Instance.Backup.LastestDiretory);
      }

      return new NSString(string.Empty);
    }
    
    /// <summary>
    /// In restore mode the raw token goes to restoreControl. In phone or backup mode the token is
    /// exchanged through WinphoneManager, stored on a source that implements IOneDriveToken, and
    /// the statistics are fully reloaded. A null token does nothing in those modes.
    /// </summary>
    public void ChangeOneDriveBackup(NSString strToken)
    {
      if (this.currentMode == TransMode.kTransMode_Restore)
      {
        this.restoreControl.ChangeOnedriveBackup(strToken == null ? null : strToken.ToString());
        this.UpdateCopyStatus();
      }
      else if (this.currentMode == TransMode.kTransMode_Phone || this.currentMode == TransMode.kTransMode_Backup)
      {
        if (strToken != null)
        {
          string token = WinphoneManager.getAcessToken((string)strToken);

          var source = this.sourceDeviceControl.Device as IOneDriveToken;
          source.Token = token;
          this.ResetStatisticsInfo(true);
          this.LoadStatisticsInfo(true);
          this.UpdateCopyStatus();
        }
      }
      
    }

    public void SendBlackBerry10KeyWithAccount(string account, string password, string orSecrectKey)
    {
      this.restoreControl.SendBlackBerry10KeyWithAccount(account, password, orSecrectKey);
    }

    public void CancelBB10BackupDecrypt()
    {
      this.restoreControl.CancelBB10BackupDecrypt();
    }

    /// <summary>
    /// Reboots the destination and then the source, each only when it is connected with the normal
    /// USB tip status. WaitDone blocks until each shutdown call finishes. The platform is not
    /// checked here.
    /// </summary>
    public void RebootiOSdevice()
    {
      IMobileDevice device = this.destDeviceControl.Device;

      if (device != null && device.Connection.Status == DeviceConnectionStatus.Connected &&
         device.Connection.TipStatus == DeviceConnectionTipStatus.NormalUSBConnected)
      {
        device.Connection.Shutdown(DeviceShutdownKind.Reboot, null, null).WaitDone();
      }
      device = this.sourceDeviceControl.Device;

      if (device != null && device.Connection.Status == DeviceConnectionStatus.Connected &&
         device.Connection.TipStatus == DeviceConnectionTipStatus.NormalUSBConnected)
      {
        device.Connection.Shutdown(DeviceShutdownKind.Reboot, null, null).WaitDone();
      }
    }

    /// <summary>
    /// The destination's ifNeedShowAgain flag decides which side asked for the USB-debugging tip
    /// again. If it is not set, the source controller reconnects.
    /// </summary>
    public void androidUSBDebugShowAgain()
    {
      if (this.destConnectController.ifNeedShowAgain)
      {
        this.destConnectController.reConnectDevice();
      }
      else
      {
        this.sourceConnectController.reConnectDevice();
      }
    }

    /// <summary>
    /// Switches the work mode and rebuilds slot wiring. The destination slot is left as it is; only
    /// the source changes, to restoreControl for restore and to the source connection controller
    /// otherwise. Statistics are then reloaded for every mode except erase and kTransMode_Select.
    /// </summary>
    public void ChangeWorkMode(TransMode workMode)
    {
      this.currentMode = workMode;
      
      string workModeString = string.Empty;
      switch (workMode)
      {
        case TransMode.kTransMode_Backup:
        {
          workModeString = "Use_Backup";
          this.sourceDeviceControl = this.sourceConnectController;
          break;
        }
        case TransMode.kTransMode_Restore:
        {
          this.sourceDeviceControl = this.restoreControl;
          workModeString = "Use_Restore";
          break;
        }
        case TransMode.kTransMode_Phone:
        {
          this.sourceDeviceControl = this.sourceConnectController;
          workModeString = "Use_OneClick";
          break;
        }
        case TransMode.kTransMode_Erase:
        {
          this.sourceDeviceControl = this.sourceConnectController;
          workModeString = "Use_Wipe";
          break;
        }
      }
      
      if (!string.IsNullOrEmpty(workModeString))
      {
        // Counts the selected home-screen mode with the data-collection client. kTransMode_Select
        // and any unlisted mode leave the string empty and send nothing.
        Syromex.CBS.ProductClient.CommIncreaseDataCollect("HomeSelect", workModeString);
      }
      
      // Remove-then-add keeps exactly one subscription to the static device events across repeated
      // mode changes. ExitTranferPage removes them again.
      DeviceManager.DeviceInserted -= OnDeviceInserted;
      DeviceManager.DeviceRemoved -= OnDeviceRemoved;
      DeviceManager.DeviceInserted += OnDeviceInserted;
      DeviceManager.DeviceRemoved += OnDeviceRemoved;

      this.restoreControl.ActionWorkModeChange(workMode);
      
      // kTransMode_Select (-1) means no mode is active, as set by ExitTranferPage. No devices are
      // assigned then.
      if (workMode != TransMode.kTransMode_Select)
      {
        // Fills the empty slots from the devices already connected, using the placement rules for
        // the new mode.
        AutoHostDevices();
        if (workMode != TransMode.kTransMode_Erase)
        {
          ResetStatisticsInfo(true);
          LoadStatisticsInfo(true);
        }
      }
      // Runs after AutoHostDevices and the source reassignment, so handlers bind to the controls
      // now in the slots.
      RegisterDeviceEvents();
      
      if (workMode == TransMode.kTransMode_Phone)
      {
        blackberryNavShowed = false;
        // Called synchronously with a null state, so a BlackBerry that is already connected shows
        // its guide right away on entering phone mode.
        FindBlackBerryDevice(null);
      }
    }

    /// <summary>
    /// Returns to the mode-selection page. It detaches slot events, empties both slots and the
    /// statistician, puts both pages back to Welcome, and undoes any swap by ExchangeDevice or the
    /// restore-mode source.
    /// </summary>
    public void ExitTranferPage()
    {
      UnRegisterDeviceEvents();
      sourceDeviceControl.Device = destDeviceControl.Device = null;
      transStatistician.Device = transStatistician.OppositeDevice = null;
      sourceDeviceControl.CurrentPage = ConnectionPageType.Welcome;
      destDeviceControl.CurrentPage = ConnectionPageType.Welcome;
      
      this.sourceConnectController.deviceType = DeviceTypes.Source;
      this.destConnectController.deviceType = DeviceTypes.Destination;

      // Without this, a later ChangeWorkMode after an exchange or restore session would keep the
      // swapped or restore control as a slot.
      this.sourceDeviceControl = this.sourceConnectController;
      this.destDeviceControl = this.destConnectController;

      this.ResetStatisticsInfo(false);

      // Removes the device event subscriptions added in ChangeWorkMode, so insertions on the
      // selection page place nothing.
      DeviceManager.DeviceInserted -= OnDeviceInserted;
      DeviceManager.DeviceRemoved -= OnDeviceRemoved;

      // kTransMode_Select (-1) is the "no mode" marker. getOtherDevice returns null and
      // mode-specific calls do nothing while it is set.
      currentMode = TransMode.kTransMode_Select;
      
      // The clear flag is tied to the destination that is being released.
      bClearDestinationMobile = false;
      this.transUI.ChangeDestinationClearState(false);
    }

    /// <summary>
    /// Applies a user's pick from the list built by getOtherDevice, matching DeviceManager devices
    /// on the same "ID" key. The source can be chosen in phone, backup and erase modes, and the
    /// destination in phone and restore modes. In backup mode, choosing a source also creates a
    /// backup-file destination from it. Statistics of the old pair are reset before assignment and
    /// loaded for the new pair afterwards.
    /// </summary>
    public void DeviceSelectChanged(NSDictionary deviceInfo, MobileIdentifier nMobileID)
    {
      var devices = DeviceManager.Devices.ToArray();
      foreach (var device in devices)
      {
        if (device.Connection.DeviceInfo.Id == deviceInfo.ObjectForKey(new NSString("ID")).ToString())
        {
          if (nMobileID == MobileIdentifier.kMobileIdentifier_Source)
          {
            if (this.currentMode == TransMode.kTransMode_Phone || this.currentMode == TransMode.kTransMode_Backup)
            {
              this.ResetStatisticsInfo(false);
              if (this.currentMode == TransMode.kTransMode_Backup)
              {
                this.destDeviceControl.Device = ZALRELIN.Device.Backup.Archive.BackupFileManager.CreateDevice(device);
              }
              this.sourceDeviceControl.Device = device;
              this.LoadStatisticsInfo(false);
              this.SetControlOppositeDevice(destDeviceControl.Device, sourceDeviceControl.Device);
            }
            else if (this.currentMode == TransMode.kTransMode_Erase)
            {
              this.ResetStatisticsInfo(false);
              this.sourceDeviceControl.Device = device;
              this.LoadStatisticsInfo(false);
              this.SetControlOppositeDevice(destDeviceControl.Device, sourceDeviceControl.Device);
            }
            else
            {
              Console.WriteLine("can't to set source");
            }
          }
          else
          {

            if (this.currentMode == TransMode.kTransMode_Phone || this.currentMode == TransMode.kTransMode_Restore)
            {
              this.destDeviceControl.Device = device;
              this.LoadStatisticsInfo(false);
              this.SetControlOppositeDevice(device, sourceDeviceControl.Device);
            }
            else
            {
              Console.WriteLine("can't to set DEST");
            }

          }
        }
      }
    }

    /// <summary>
    /// Builds the list of devices the user can switch to, as dictionaries with "DisplayName" and
    /// "ID". BlackBerry devices are always left out, and Windows devices are left out in erase
    /// mode. Phone mode excludes both occupied slots; backup and erase exclude the source; the
    /// remaining branch, restore, excludes the destination. It returns null in select mode.
    /// </summary>
    public NSArray getOtherDevice()
    {
      if (currentMode != TransMode.kTransMode_Select)
      {
        var devices = DeviceManager.Devices.ToArray();

        var outDeviceArray = new NSMutableArray();
        foreach (var device in devices)
        {
          if (device.DeviceInfo.OSPlatform == PlatformKind.BlackBerry)
          {
            continue;
          }
          if (this.currentMode == TransMode.kTransMode_Erase)
          {
            if (device.DeviceInfo.OSPlatform == PlatformKind.Windows)
            {
              continue;
            }
          }

          if (currentMode == TransMode.kTransMode_Phone)
          {
            if (sourceDeviceControl.Device == device)
            {
              continue;
            }
            if (destDeviceControl.Device == device)
            {
              continue;
            }
          }
          else if (currentMode == TransMode.kTransMode_Backup || currentMode == TransMode.kTransMode_Erase)
          {
            if (sourceDeviceControl.Device == device)
            {
              continue;
            }
          }
          else
          {
            //restore 
            if (destDeviceControl.Device == device)
            {
              continue;
            }
          }

          NSString[] keys = new NSString[] { new NSString("DisplayName"), new NSString("ID") };

          NSObject[] values = new NSObject[] { new NSString(device.DeviceInfo.DisplayName), new NSString(device.Connection.DeviceInfo.Id) };

          outDeviceArray.Add(NSDictionary.FromObjectsAndKeys(values, keys));
        }
        return outDeviceArray;
      }
      return null;
    }
    
    public void AddBlackBerryBackupSearchPath(NSString searchPath)
    {
      restoreControl.AddBlackBerryBackupSearchPath((string)searchPath);
    }

    public void DeleteBackupFile(NSDictionary deleteFile)
    {
      restoreControl.DeleteBackupFile(deleteFile);
      this.UpdateCopyStatus();
    }

    public void ChangeiTunesMusicSelects(NSArray selects)
    {
      restoreControl.ChangeiTunesMusicSelects(selects);
    }
    
    /// <summary>
    /// BlackBerry phones come in as unsupported USB devices. The guide check is queued on the
    /// thread pool instead of running in the notification callback.
    /// </summary>
    private void OnUnsupportDeviceInserted(IUSBDeviceBaseInfo deviceInfo) 
    {
      if (deviceInfo != null && deviceInfo.OSPlatform == PlatformKind.BlackBerry) 
      {
        ThreadPool.QueueUserWorkItem(FindBlackBerryDevice);
      }
    }
    
    /// <summary>
    /// The removed entry is passed as the one to exclude, so the flag is cleared only when no other
    /// BlackBerry remains, letting the next one show the guide again.
    /// </summary>
    private void OnUnsupportDeviceRemoved(IUSBDeviceBaseInfo deviceInfo) 
    {
      if (deviceInfo != null && deviceInfo.OSPlatform == PlatformKind.BlackBerry && !CheckHasBlackBerryDevice(deviceInfo))
      {
        blackberryNavShowed = false;
      }
    }
    
    /// <summary>
    /// Takes an unused parameter so it can serve as a WaitCallback. The guide appears only in phone
    /// mode, when no copy is running and it has not been shown yet.
    /// </summary>
    private void FindBlackBerryDevice(object param) 
    {
      if (this.currentMode == TransMode.kTransMode_Phone && !isCopying &&
         !blackberryNavShowed && CheckHasBlackBerryDevice(null)) 
      {
        blackberryNavShowed = true;
        if (transUI != null)
        {
          transUI.showBlackBerryGuide();
        }
      }
    }
    
    /// <summary>
    /// Scans ConnectionHub.UnsupportDevices by reference. A null exclude value excludes nothing.
    /// </summary>
    private bool CheckHasBlackBerryDevice(IUSBDeviceBaseInfo excludeDevice) 
    {
      bool hasDevice = false;
      
      foreach(IUSBDeviceBaseInfo info in ConnectionHub.UnsupportDevices) 
      {
        if (info != excludeDevice && info.OSPlatform == PlatformKind.BlackBerry) 
        {
          hasDevice = true;
          break;
        }
      }
      return hasDevice;
    }

    /// <summary>
    /// Devices already in a slot are ignored. The rest are placed on the thread pool by
    /// SafeDeviceInserted.
    /// </summary>
    void OnDeviceInserted(IMobileDevice device)
    {
      Console.WriteLine("OnDeviceInserted... " + device.DeviceInfo.SerialNumber);
      if (device == destDeviceControl.Device || device == sourceDeviceControl.Device)
        return;

      ThreadPool.QueueUserWorkItem(SafeDeviceInserted, device);
    }

    void OnDeviceRemoved(IMobileDevice device)
    {
      Console.WriteLine("OnDeviceRemoved...");
      ThreadPool.QueueUserWorkItem(SafeDeviceRemoved, device);
    }

    /// <summary>
    /// BlackBerry devices only trigger the guide and never take a slot. The slot check is repeated
    /// here because a slot may have been filled after the event was queued.
    /// </summary>
    void SafeDeviceInserted(object state)
    {
      var device = state as IMobileDevice;
      if (device.DeviceInfo.OSPlatform == PlatformKind.BlackBerry)
      {
        if (transUI != null)
        {
          transUI.showBlackBerryGuide();
        }

        return;
      }

      if (device == destDeviceControl.Device || device == sourceDeviceControl.Device)
      {
        return;
      }
      // Phones that arrive together are placed one at a time, so that two never both find a slot empty.
      lock (this)
      try
      {
        Console.WriteLine("SafeDeviceInserted... " + device.DeviceInfo.SerialNumber);
        // Phone mode fills the destination before the source, so the first new phone into two
        // empty slots becomes the destination.
        if (currentMode == TransMode.kTransMode_Phone)
        {
          if (destDeviceControl.Device == null)
          {
            destDeviceControl.Device = device;
          }
          else if (sourceDeviceControl.Device == null)
          {
            sourceDeviceControl.Device = device;
          }
        }
        else if (currentMode == TransMode.kTransMode_Backup)
        {
          // In backup mode the destination is always a backup-file device created from the new
          // source, so a source takes both slots at once.
          if (sourceDeviceControl.Device == null)
          {
            sourceDeviceControl.Device = device;
            destDeviceControl.Device = ZALRELIN.Device.Backup.Archive.BackupFileManager.CreateDevice(device);
          }
        }
        else if (currentMode == TransMode.kTransMode_Restore)
        {
          if (destDeviceControl.Device == null)
          {
            destDeviceControl.Device = device;
          }
        }
        else if (currentMode == TransMode.kTransMode_Erase && device.DeviceInfo.OSPlatform != PlatformKind.Windows)
        {
          // During a wipe, an Android device that reappears is matched to the current source by a
          // case-insensitive PSN comparison after a blocking connect and info load. On a match it
          // replaces the source and is handed back to the wipe controller. Any other device
          // inserted during a wipe is not placed.
          if (seController != null && seController.getDeviceisWipeState())
          {
            if (sourceDeviceControl.Device != null && device.DeviceInfo.OSPlatform == PlatformKind.Android)
            {
              DeviceConnectionHelper.Connect(device);
              device.DeviceInfo.Load(null, null).WaitDone();
              if (device.Connection.DeviceInfo.PSN.ToLower() == sourceDeviceControl.Device.Connection.DeviceInfo.PSN.ToLower())
              {
                sourceDeviceControl.Device = device;
                seController.SEControl_setPara(device, transUI, WipeLevel.LEVEL_MIDDLE);
                seController.SEControl_WipingDeviceConnect(this, EventArgs.Empty);
              }
            }
            return;//drop it
          }
          else if (sourceDeviceControl.Device == null)
          {
            sourceDeviceControl.Device = device;
          }
        }
        // Example: with three devices connected, one of them a BlackBerry, the count becomes 2. In
        // erase mode a connected Windows phone lowers it again, to 1, and the flip control stays
        // enabled while the count is above 0.
        connectedDeviceCount = DeviceManager.Devices.Count;
        foreach (var checkDevice in DeviceManager.Devices)
        {
          if (checkDevice.DeviceInfo.OSPlatform == PlatformKind.BlackBerry)
          {
            connectedDeviceCount--;
            Console.WriteLine("insert blackberry device do not add count");
          }
        }
        Console.WriteLine("after Inserted device count = {0}", connectedDeviceCount);
        if (transUI != null)
        {
          if (currentMode == TransMode.kTransMode_Erase)
          {
            foreach (var checkDevice in DeviceManager.Devices)
            {
              if (checkDevice.DeviceInfo.OSPlatform == PlatformKind.Windows)
              {
                connectedDeviceCount--;
                Console.WriteLine("in eraseMode insert Windows device do not add count");
              }
            }
          }
          transUI.ChangeMobieConnectCount(connectedDeviceCount);
          transUI.ChangeFlipEnabled(connectedDeviceCount > 0);
        }
      }
      catch (Exception) 
      {
        
      }
    }

    /// <summary>
    /// Runs on the thread pool. While an Android source is being wiped, removals are ignored
    /// entirely, leaving the slot and the wipe controller as they are.
    /// </summary>
    void SafeDeviceRemoved(object state)
    {
      var device = state as IMobileDevice;
      Console.WriteLine("SafeDeviceRemoved...");
      try
      {
        if (sourceDeviceControl != null &&
           (sourceDeviceControl.Device != null && sourceDeviceControl.Device.DeviceInfo.OSPlatform == PlatformKind.Android) && seController != null && seController.getDeviceisWipeState())
        {
          return; // do not remove when android erase mode.
        }
      }
      catch
      {
      }

      try
      {
        // Only the slot holding the removed device is cleared, together with the matching side of
        // the statistician. Losing the destination also drops the clear-destination choice.
        if (sourceDeviceControl.Device == device)
        {
          sourceDeviceControl.Device = null;
          transStatistician.Device = null;
        }
        else if (destDeviceControl.Device == device)
        {
          destDeviceControl.Device = null;
          transStatistician.OppositeDevice = null;

          this.bClearDestinationMobile = false;
          this.transUI.ChangeDestinationClearState(false);
        }

        // This raw count is overwritten by AutoHostDevices on the next line, which subtracts
        // BlackBerry devices and may refill the freed slot from the devices still connected.
        connectedDeviceCount = DeviceManager.Devices.Count;

        AutoHostDevices();

        if (seController != null)
        {
          // Notifies the wipe controller of any removal whenever one exists, whatever the mode.
          seController.deviceDisConnectWhenWipe();
        }
        Console.WriteLine("after Remove device count = {0}", connectedDeviceCount);
        if (transUI != null)
        {
          transUI.ChangeMobieConnectCount(connectedDeviceCount);
          transUI.ChangeFlipEnabled(connectedDeviceCount > 0);
        }
      }
      catch (Exception) 
      {
        
      }
    }
    
    void SetControlOppositeDevice(IMobileDevice sourceOppositeDevice, IMobileDevice destOppositeDevice)
    {
    }

    /// <summary>
    /// Places the currently connected devices into empty slots for the current mode. A slot is
    /// filled only while its page is still Welcome. BlackBerry devices trigger the guide instead.
    /// More than two other devices marks the extras as leftovers. The connected count is recomputed
    /// without BlackBerry devices and pushed to the UI before placement.
    /// </summary>
    public void AutoHostDevices()
    {
      var devices = DeviceManager.Devices.ToArray();
      List<IMobileDevice> normalDeviceList = new List<IMobileDevice>();
      foreach (var device in devices)
      {
        if (device.DeviceInfo.OSPlatform != PlatformKind.BlackBerry)
        {
          normalDeviceList.Add(device);
        }
        else if (transUI != null)
        {
          transUI.showBlackBerryGuide();
        }
      }
      var normalDevices = normalDeviceList.ToArray();

      bool hasLeftoverDevice = normalDevices.Length > 2;

      connectedDeviceCount = DeviceManager.Devices.Count;
      foreach (var checkDevice in DeviceManager.Devices)
      {
        if (checkDevice.DeviceInfo.OSPlatform == PlatformKind.BlackBerry)
        {
          connectedDeviceCount--;
          Console.WriteLine("insert blackberry device do not add count");
        }
      }
      if (transUI != null)
      {
        transUI.ChangeMobieConnectCount(connectedDeviceCount);
        transUI.ChangeFlipEnabled(connectedDeviceCount > 0);
      }
      foreach (var device in normalDevices)
      {

        if (currentMode == TransMode.kTransMode_Phone)
        {

          // Backups (PlatformKind.Backup) never take a slot in one-click mode.
          if (device.DeviceInfo.OSPlatform != PlatformKind.Backup)
          {
            if (destDeviceControl.CurrentPage == ConnectionPageType.Welcome)
            {
              // Example: with both slots empty and a Symbian phone first in the list, it skips the
              // destination and goes to the source.
              bool skipDest = sourceDeviceControl.Device == null && device.DeviceInfo.OSPlatform == PlatformKind.Symbian;
              if (!skipDest && sourceDeviceControl.Device != device && destDeviceControl.Device == null)
              {
                destDeviceControl.Device = device;
                continue;
              }
            }

            if (sourceDeviceControl.CurrentPage == ConnectionPageType.Welcome && destDeviceControl.Device != device && sourceDeviceControl.Device == null)
            {
              sourceDeviceControl.Device = device;
            }
            else if (hasLeftoverDevice)
            {
              // A third device that fits no slot is only reported, by manufacturer and model, to
              // the data-collection client.
              Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("ThirdDevice", device.DeviceInfo.Manufacturer + "_" + device.DeviceInfo.Model);
            }
          }
        }
        else if (currentMode == TransMode.kTransMode_Backup)
        {
          // The first device takes the source, and its backup-file twin takes the destination,
          // which is moved straight to the Info page. The loop then stops, so further devices are
          // ignored in this mode.
          if (sourceDeviceControl.CurrentPage == ConnectionPageType.Welcome && sourceDeviceControl.Device == null)
          {
            sourceDeviceControl.Device = device;
            this.SetControlOppositeDevice(destDeviceControl.Device, sourceDeviceControl.Device);
            //make backup file device
            if (sourceDeviceControl.Device != null)
            {
              destDeviceControl.Device = BackupFileManager.CreateDevice(sourceDeviceControl.Device);
              destDeviceControl.CurrentPage = ConnectionPageType.Info;
            }
            break;
          }
        }
        else if (currentMode == TransMode.kTransMode_Restore)
        {
          if (destDeviceControl.CurrentPage == ConnectionPageType.Welcome && destDeviceControl.Device == null)
          {
            destDeviceControl.Device = device;
            this.SetControlOppositeDevice(device, sourceDeviceControl.Device);
            break;
          }
        }
        else if (currentMode == TransMode.kTransMode_Erase)
        {
          if (device.DeviceInfo.OSPlatform != PlatformKind.Windows)
          {
            // A device queued by btnCopy_Click becomes the erase source ahead of any free device.
            // The loop then stops.
            if (shouldEraseDevice != null)
            {
              sourceDeviceControl.Device = shouldEraseDevice;
              shouldEraseDevice = null;
              break;
            }
            if (sourceDeviceControl.CurrentPage == ConnectionPageType.Welcome && sourceDeviceControl.Device == null)
            {
              sourceDeviceControl.Device = device;
              this.SetControlOppositeDevice(destDeviceControl.Device, sourceDeviceControl.Device);
              break;
            }
          }
        }
      }
    }
    
    /// <summary>
    /// A device recorded in rebootDevices gets a forced reload once, since it restarted during the
    /// last transfer. The statistician is pointed at the current pair before loading against the
    /// destination.
    /// </summary>
    void LoadStatisticsInfo(bool forceReload)
    {
      if (rebootDevices.Contains(sourceDeviceControl.Device))
      {
        forceReload = true;
        rebootDevices.Remove(sourceDeviceControl.Device);
      }
      if (transStatistician != null)
      {
        transStatistician.Device = sourceDeviceControl.Device;
        transStatistician.OppositeDevice = destDeviceControl.Device;
        transStatistician.LoadStatisticsInfo(destDeviceControl.Device, forceReload);
      }
    }

    void LoadMusicStatisticsInfo(bool forceReload)
    {
      if (transStatistician != null)
      {
        transStatistician.LoadMusicStatisticsInfo(destDeviceControl.Device, forceReload);
      }
    }

    /// <summary>
    /// The statistician is given the current pair only long enough to reset its data, then both
    /// sides are cleared. A later LoadStatisticsInfo assigns them again.
    /// </summary>
    void ResetStatisticsInfo(bool forced)
    {
      if (transStatistician != null)
      {
        transStatistician.Device = sourceDeviceControl.Device;
        transStatistician.OppositeDevice = destDeviceControl.Device;

        transStatistician.ResetStatisticsInfo(forced);
        transStatistician.Device = null;
        transStatistician.OppositeDevice = null;
        Loger.WriteLine("ResetStatisticsInfo", LogLevel.Info);
      }
    }

    /// <summary>
    /// Copy is enabled only when statistics are loaded, both slot pages are Info or winphone, and
    /// HaveCopy reports that something is selected to copy.
    /// </summary>
    void UpdateCopyStatus()
    {
      var copyEnabled = transStatistician.StatLoaded &&
                        (sourceDeviceControl.CurrentPage == ConnectionPageType.Info || sourceDeviceControl.CurrentPage == ConnectionPageType.winphone) &&
                        (destDeviceControl.CurrentPage == ConnectionPageType.Info || destDeviceControl.CurrentPage == ConnectionPageType.winphone);
      if (copyEnabled)
      {
        copyEnabled &= transStatistician.HaveCopy;
      }

      if (transUI != null)
      {
        transUI.ChangeStartCopyEnabled(copyEnabled);
      }
    }

    /// <summary>
    /// Only clearing the source resets statistics. A new source reloads through
    /// OnSourceDeviceLoaded.
    /// </summary>
    void OnSourceDeviceChanged(object sender, EventArgs e)
    {
      if (sourceDeviceControl.Device == null)
      {
        ResetStatisticsInfo(false);
      }
    }

    /// <summary>
    /// InvokeOnMainThread blocks until statistics reload on the main thread. Erase mode skips
    /// statistics and instead enables the start button and loads storage information asynchronously
    /// for the capacity display.
    /// </summary>
    void OnSourceDeviceLoaded(object sender, EventArgs e)
    {
      this.InvokeOnMainThread(
        delegate
        {
          if (currentMode != TransMode.kTransMode_Erase)
          {
            this.LoadStatisticsInfo(false);
            this.UpdateCopyStatus();
          }
        }
      );
      if (currentMode == TransMode.kTransMode_Erase)
      {
        if (sourceDeviceControl.Device != null)
        {
          this.SetControlOppositeDevice(destDeviceControl.Device, sourceDeviceControl.Device);
          this.transUI.ChangeStartCopyEnabled(true);
          sourceDeviceControl.Device.StorageInfos.Load(GetStorageInfosCompletedHandler, null);
        }
      }
    }
    
    /// <summary>
    /// Completion handler for the storage load started in OnSourceDeviceLoaded. It does nothing if
    /// the mode changed in the meantime.
    /// </summary>
    private void GetStorageInfosCompletedHandler(object sender, SyncCompletedEventArgs e) 
    {
      try
      {
        if (currentMode == TransMode.kTransMode_Erase)
        {
          if (sourceDeviceControl.Device != null)
          {
            var storageInfos = sourceDeviceControl.Device.StorageInfos;
            long capacity = storageInfos.Card.Total;
            if (sourceDeviceControl.Device.DeviceInfo.OSPlatform == PlatformKind.Android)
            {
              // The external card is added only when Major is at most 4 and Minor is below 4. For
              // example, 4.3 adds it, while 4.4 and 5.0 report the main card alone.
              if (sourceDeviceControl.Device.DeviceInfo.OSVersionCode.Major <= 4 && sourceDeviceControl.Device.DeviceInfo.OSVersionCode.Minor < 4)
              {
                capacity += storageInfos.ExternalCard == null ? 0 : storageInfos.ExternalCard.Total;
              }
            }
            this.transUI.ChangeMobileTotalCapacity(MobileIdentifier.kMobileIdentifier_Source, capacity);
          }
        }
      }
      catch (Exception) 
      {
        
      }
    }

    /// <summary>
    /// The statistics reset is queued on the main thread. Erase mode also disables the start button
    /// at once if a source is still set.
    /// </summary>
    void OnSourceDeviceDisConnected(object sender, EventArgs e)
    {
      this.BeginInvokeOnMainThread(
        delegate
        {
          this.ResetStatisticsInfo(false);
          this.UpdateCopyStatus();
        }
      );
      if (currentMode == TransMode.kTransMode_Erase)
      {
        if (sourceDeviceControl.Device != null)
        {
          this.transUI.ChangeStartCopyEnabled(false);
        }
      }
    }
        
    void OnDestDeviceLoaded(object sender, EventArgs e)
    {
      Console.WriteLine("OnDestDeviceLoaded");
      this.InvokeOnMainThread(
        delegate
        {
          this.LoadStatisticsInfo(false);
          this.UpdateCopyStatus();
        }
      );
    }

    /// <summary>
    /// In backup mode the destination is a backup file tied to the source, so it is recreated from
    /// the source when the source still exists and cleared otherwise.
    /// </summary>
    void OnDestDeviceDisConnected(object sender, EventArgs e)
    {
      this.InvokeOnMainThread(
        delegate
        {
          this.UpdateCopyStatus();
        }
      );
      if (currentMode == TransMode.kTransMode_Backup)
      {
        if (sourceDeviceControl.Device != null)
        {
          destDeviceControl.Device = BackupFileManager.CreateDevice(sourceDeviceControl.Device);
        }
        else
        {
          destDeviceControl.Device = null;
        }
      }
    }

    void OnDestDeviceChanged(object sender, EventArgs e)
    {
      this.InvokeOnMainThread(
        delegate
        {
          this.LoadStatisticsInfo(false);
          this.UpdateCopyStatus();
        }
      );
    }

    void OnDeviceContentsLoaded(object sender, EventArgs e)
    {
      this.InvokeOnMainThread(
        delegate
        {
          this.UpdateCopyStatus();
        }
      );
    }

    /// <summary>
    /// Runs on the thread pool from btnExchange_Click. It swaps the two slot references, moves the
    /// source and destination handlers onto the controls now in those roles, and relabels and
    /// redraws both controllers. Statistics are then reset and reloaded in the new direction. The
    /// casts expect both slots to hold DeviceConnectController instances, as they do outside
    /// restore mode.
    /// </summary>
    void ExchangeDevice(object state)
    {
      Console.WriteLine("ExchangeDevice...");
      var oldSourceControl = this.sourceDeviceControl;
      var oldDestControl = this.destDeviceControl;

      this.sourceDeviceControl = oldDestControl;
      this.destDeviceControl = oldSourceControl;
      
      oldSourceControl.DeviceChanged -= OnSourceDeviceChanged;
      oldSourceControl.DeviceLoaded -= OnSourceDeviceLoaded;
      oldSourceControl.DeviceDisConnected -= OnSourceDeviceDisConnected;
      this.sourceDeviceControl.DeviceChanged += new EventHandler(OnSourceDeviceChanged);
      this.sourceDeviceControl.DeviceLoaded += new EventHandler(OnSourceDeviceLoaded);
      this.sourceDeviceControl.DeviceDisConnected += new EventHandler(OnSourceDeviceDisConnected);

      oldDestControl.DeviceChanged -= OnDestDeviceChanged;
      oldDestControl.DeviceLoaded -= OnDestDeviceLoaded;
      oldDestControl.DeviceDisConnected -= OnDestDeviceDisConnected;
      this.destDeviceControl.DeviceChanged += new EventHandler(OnDestDeviceChanged);
      this.destDeviceControl.DeviceLoaded += new EventHandler(OnDestDeviceLoaded);
      this.destDeviceControl.DeviceDisConnected += new EventHandler(OnDestDeviceDisConnected);
      
      var srcControl = this.sourceDeviceControl as DeviceConnectController;
      var dstControl = this.destDeviceControl as DeviceConnectController;

      srcControl.deviceType = DeviceTypes.Source;
      dstControl.deviceType = DeviceTypes.Destination;

      srcControl.RefreshUI();
      dstControl.RefreshUI();
      
      ResetStatisticsInfo(false);
      LoadStatisticsInfo(false);
      UpdateCopyStatus();

      // Clearing belonged to the old destination, so it is turned off after the swap.
      this.bClearDestinationMobile = false;
      this.transUI.ChangeDestinationClearState(this.bClearDestinationMobile);
    }
    
    /// <summary>
    /// Turning clearing off always succeeds. Turning it on with nothing selected is accepted
    /// without a prompt.
    /// </summary>
    public void SetClearDestination(bool bClear)
    {
      bool hasClear = false;
      if (bClear)
      {
        NSArray contents = GetSelectedContent();
        // When content is selected, the user must confirm a warning listing what will be erased. A
        // sheet result of the default button (1) means the user confirmed.
        if (contents.Count > 0)
        {
          string devName = this.destDeviceControl.Device.DeviceInfo.DisplayName;
          var alert = this.transUI.ClearDataAlert(contents, devName);
          var res = alert.RunSheetModal(this.transUI.ConnectWindow);
          if (res == (int)NSAlertButtonReturn.DefaultReturn)
          {
            hasClear = true;
          }
        }
        else
        {
          hasClear = bClear;
        }
      }
      this.bClearDestinationMobile = hasClear;
      this.transUI.ChangeDestinationClearState(hasClear);
    }

    /// <summary>
    /// The exchange runs off the main thread because it reloads statistics.
    /// </summary>
    public void btnExchange_Click(object sender, EventArgs e)
    {
      System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(ExchangeDevice));
    }
    
    /// <summary>
    /// Retries the connection of the chosen side. The cast expects that slot to hold a
    /// DeviceConnectController.
    /// </summary>
    public void ReConnectDevice(DeviceTypes type)
    {   
        if (type == DeviceTypes.Destination)
        {
          DeviceConnectController ctl = destDeviceControl as DeviceConnectController;
          ctl.TryConnectDevice();
        }
        else
        {
          DeviceConnectController ctl = sourceDeviceControl as DeviceConnectController;
          ctl.TryConnectDevice();
        }
    }

    public void CancelConnectDevice(DeviceTypes type)
    {
      if (type == DeviceTypes.Destination)
      {
        DeviceConnectController ctl = destDeviceControl as DeviceConnectController;
        ctl.CancelCurTask();
      }
      else
      {
        DeviceConnectController ctl = sourceDeviceControl as DeviceConnectController;
        ctl.CancelCurTask();
      }
    }

    /// <summary>
    /// Ignored while no source device is set. Otherwise it toggles the content in the statistician
    /// and re-evaluates the copy button.
    /// </summary>
    public void SetTransContentEnabled(TransferContent content, bool enabled)
    {
      if (sourceDeviceControl != null && sourceDeviceControl.Device != null)
      {
        transStatistician.SetTransferContentChecked(content, enabled);
        this.UpdateCopyStatus();
      }
    }

    /// <summary>
    /// Maps a slot's platform to the UI's two-value system type.
    /// </summary>
    public MobileSystemType GetDeviceType(MobileIdentifier nMobileID)
    {

      MobileSystemType currentType = MobileSystemType.kMobileSystemType_Unknown;

      // Platforms other than Apple and Android, and empty slots, report kMobileSystemType_Unknown.
      if (nMobileID == MobileIdentifier.kMobileIdentifier_Target && destDeviceControl.Device != null && destDeviceControl.Device.DeviceInfo != null)
      {
        if (destDeviceControl.Device.DeviceInfo.OSPlatform == PlatformKind.iOS)
        {
          currentType = MobileSystemType.kMobileSystemType_iOS;

        }
        else if (destDeviceControl.Device.DeviceInfo.OSPlatform == PlatformKind.Android)
        {
          currentType = MobileSystemType.kMobileSystemType_Android;
        }
      }
      else if (nMobileID == MobileIdentifier.kMobileIdentifier_Source && sourceDeviceControl.Device != null && sourceDeviceControl.Device.DeviceInfo != null)
      {
        if (sourceDeviceControl.Device.DeviceInfo.OSPlatform == PlatformKind.iOS)
        {
          currentType = MobileSystemType.kMobileSystemType_iOS;
        }
        else if (sourceDeviceControl.Device.DeviceInfo.OSPlatform == PlatformKind.Android)
        {
          currentType = MobileSystemType.kMobileSystemType_Android;
        }
      }
      return currentType;
    }
    
    public void ForceReloadDevice()
    {
      if (sourceDeviceControl.Device != null)
        this.LoadStatisticsInfo(true);
    }
    
    /// <summary>
    /// Trial runs never empty the destination, whatever the user chose.
    /// </summary>
    TransferParam GetTransferParam(bool isTrialVersion)
    {
      TransferParam param = transStatistician.GetTransferParam();
      param.CleanBeforeTransfer = isTrialVersion ? false : bClearDestinationMobile;
      return param;
    }

    /// <summary>
    /// Names default to empty when a slot is empty. The sheet's result is returned as-is, and
    /// btnCopy_Click continues only on 1.
    /// </summary>
    int ShowConfirmInfo()
    {
      string srcDevName = string.Empty;
      string dstDevName = string.Empty;
      if (sourceDeviceControl.Device != null)
      {
        srcDevName = sourceDeviceControl.Device.DeviceInfo.DisplayName;
      }
      if (destDeviceControl.Device != null)
      {
        dstDevName = destDeviceControl.Device.DeviceInfo.DisplayName;
      }
      var alert = transUI.ConfirmContentAlert(srcDevName, dstDevName);
      return alert.RunSheetModal(this.transUI.ConnectWindow);
    }

    /// <summary>
    /// Counts transfers per destination IMEI in a registry string of "IMEI:count|" entries.
    /// Example: with "A:2|B:1|" stored, a transfer to B writes "A:2|B:2|", and a transfer to C
    /// writes "A:2|B:1|C:1|". Nothing is written in backup mode, when unregistered, or when the
    /// destination has no IMEI.
    /// </summary>
    private void saveDeviceInfo(bool IsRegistered)
    {
      if (this.currentMode != TransMode.kTransMode_Backup)
      {
        if (IsRegistered)
        {
          //save device info to Regedit 
          var devInfo = destDeviceControl.Device;
          if (string.IsNullOrEmpty(devInfo.DeviceInfo.IMEI))
          {
            return;
          }
          string DeviceInfoStr = LimitCommonUtil.GetDeviceInfosFromRegedit();
          if (string.IsNullOrEmpty(DeviceInfoStr))
          {
            LimitCommonUtil.SetDeviceInfosFromRegedit(devInfo.DeviceInfo.IMEI + ":" + 1 + "|");
          }
          else
          {
            string[] deviceInfoArray = DeviceInfoStr.Split('|');
            StringBuilder sb = new StringBuilder();
            bool isSameDateIMEI = false;
            foreach (string perDateIMEIS in deviceInfoArray)
            {
              if (!string.IsNullOrEmpty(perDateIMEIS))
              {
                string[] perDateIMEISarry = perDateIMEIS.Split(':');
                if (perDateIMEISarry[0] == devInfo.DeviceInfo.IMEI)
                {
                  int SameDateIMEICount = int.Parse(perDateIMEISarry[1]);
                  SameDateIMEICount++;
                  sb.Append(perDateIMEISarry[0] + ":" + SameDateIMEICount + "|");
                  isSameDateIMEI = true;
                }
                else
                {
                  sb.Append(perDateIMEISarry[0] + ":" + perDateIMEISarry[1] + "|");
                }
              }
            }
            if (!isSameDateIMEI)
            {
              sb.Append(devInfo.DeviceInfo.IMEI + ":" + 1 + "|");
            }
            LimitCommonUtil.SetDeviceInfosFromRegedit(sb.ToString());
          }
        }
      }

    }
    
    /// <summary>
    /// Only registered copies get a wipe controller. Any previous one is disposed, then the new one
    /// is set up for the current source at the middle wipe level and prepared.
    /// </summary>
    public void btnWipeData_prepare(object sender, EventArgs e, int nTaskID)
    {
      var app = NSApplication.SharedApplication.Delegate as AppDelegate;
      bool IsRegistered = app.IsRegistered();
      
      if (IsRegistered)
      {
        if (seController != null)
        {
          seController.Dispose();
        }
        seController = new SEControl();
        seController.eraseTaskID = nTaskID;
        seController.SEControl_setPara(sourceDeviceControl.Device, this.transUI, WipeLevel.LEVEL_MIDDLE);
        seController.prepareWipeData();
      }
    }

    /// <summary>
    /// Starts the wipe prepared in btnWipeData_prepare. It does nothing when unregistered or when
    /// no controller exists.
    /// </summary>
    public void btnWipeData_start(object sender, EventArgs e)
    {
      var app = NSApplication.SharedApplication.Delegate as AppDelegate;
      bool IsRegistered = app.IsRegistered();
      if (IsRegistered)
      {
        if (seController != null)
        {
          seController.SEControl_WipeData(this, EventArgs.Empty);
        }
      }
      
    }

    public void btnWipeData_stop(object sender, EventArgs e)
    {
      seController.ForceClose();
    }

    /// <summary>
    /// Returns 1 after showing the limit alert when the source IMEI is not in the stored list and
    /// the list already has at least the limit's number of entries. Example: with a limit of 5 and
    /// five stored entries, a new IMEI gives 1. Membership is a substring check on the raw string.
    /// </summary>
    public int getDeviceLimit()
    {
      int deviceLimit = 0;
      deviceLimit = transUI.TransferLimitTimes();
      string DeviceInfoStr = LimitCommonUtil.GetDeviceInfosFromRegedit();
      if (!string.IsNullOrEmpty(DeviceInfoStr) &&
          !string.IsNullOrEmpty(this.sourceDeviceControl.Device.DeviceInfo.IMEI) &&
          !DeviceInfoStr.Contains(this.sourceDeviceControl.Device.DeviceInfo.IMEI))
      {
        string[] perDateIMEIS = DeviceInfoStr.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        if (perDateIMEIS.Length >= deviceLimit)
        {
          this.transUI.CommonAlertWithString(TransferAlertID.kTransferAlertID_TransLimit6thDeviceTip, deviceLimit.ToString());
          return 1;
        }
        return 0;
      }
      return 0;
    }

    /// <summary>
    /// Runs a transfer from the current slots. It checks that the backup directory is writable in
    /// backup mode, offers the trial sheet to unregistered users, enforces the per-device limit
    /// outside backup mode, and asks for confirmation when clearing. It then starts a
    /// TransferController and handles the aftermath. isCopying is lowered on each exit path.
    /// </summary>
    public void btnCopy_Click(object sender, EventArgs e)
    {
      isCopying = true;
      
      if (this.currentMode == TransMode.kTransMode_Backup)
      {
        
        string BackupDirectoryPath = ZalrelinConfig.AppConfig.Backup.LastestDiretory;
        if (!string.IsNullOrEmpty(BackupDirectoryPath))
        {
          // A backup directory that cannot be written to aborts before any statistics are sent or
          // dialogs are shown.
          if (!TransferUtils.CheckDiretoryCanWrite(BackupDirectoryPath))
          {
            isCopying = false;
            return;
          }
        }
      }
      CBSDataCollectTransInfo();
      bool IsRegistered = true;
      bool isTrialVersion = true;
      bool isRestoreToWipeMoblie = false;
      // Int32.MaxValue means no contact cap. In a trial it becomes the number of sample contacts
      // offered.
      int copyDevice = Int32.MaxValue;
      var app = NSApplication.SharedApplication.Delegate as AppDelegate;
      app.SetRegisterPlace(FunctionOrderFrontPlace.Transfer);
      app.SetBuyPlace(FunctionOrderFrontPlace.Transfer);
      IsRegistered = app.IsRegistered();
      // A destination connected in Android debug mode counts as a trial run, so registration is
      // not required for it.
      isTrialVersion = destDeviceControl.Device.Connection.Mode == DeviceConnectionMode.AndroidDebugMode;
      if (!IsRegistered && destDeviceControl.Device.Connection.Mode != DeviceConnectionMode.AndroidDebugMode)
      {
        bool isCanCopyOnlyContact = this.transStatistician.CanCopyContacts;
        if (destDeviceControl.Device.DeviceInfo != null && destDeviceControl.Device.DeviceInfo.OSPlatform == PlatformKind.Windows)
        {
          isCanCopyOnlyContact = false;
        }
        // The sheet lists up to five source contacts. None are listed when contacts cannot be
        // copied or the destination runs Windows.
        NSArray contacts = this.GetTrialContacts(sourceDeviceControl.Device, isCanCopyOnlyContact);
        copyDevice = (int)contacts.Count;
        this.transUI.InitializeTrialLimit(contacts);

        trialWnd = this.transUI.TrialLimitWindow;
        trialWnd.WillClose += ModalWindowWillClose;
        TransferUIUtil.SharedInstance().DocWindow = transUI.ConnectWindow;
        // Blocks until the sheet ends. ModalWindowWillClose ends it with
        // TrialLimitWindowStatusCode when the window closes.
        int res = TransferUIUtil.SharedInstance().ShowWindowSheetForrespond(trialWnd);
        // Registration is checked again because the user may have registered from the sheet
        // through ShowTrialRegistWindow. That lifts the contact cap.
        IsRegistered = app.IsRegistered();
        if (IsRegistered)
        {
          copyDevice = Int32.MaxValue;
        }
        else if (res == 1)
        {
          hasTryCopyInTrial = true;
          isTrialVersion = true;
        }
        Console.WriteLine("Trial Limit is closed! + nRet is {0} , free trial is {1}, registered is {2} ", res, isTrialVersion, IsRegistered);
        trialWnd = null;
      }
      
      if (!transStatistician.HaveCopy)
      {
        Console.WriteLine("source device does not have copy contents selected!");
        isCopying = false;
        return;
      }
      
      if (IsRegistered || isTrialVersion)
      {

        if (this.currentMode != TransMode.kTransMode_Backup)
        {
          #region 验证设备 跟 验证邮箱  并返回 可以传输设备的数
          int limitTime = 0;
          limitTime = transUI.TransferLimitTimes();
          string Email = LimitCommonUtil.GetBusinessEmailFromRegedit();
          string limitBusinessTime = ZalrelinConfig.AppConfig.System.BusinesslimitDeviceNum;
          if (!string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(limitBusinessTime))
          {
            Console.WriteLine("get Business limited:{0} email:{1}", limitBusinessTime, Email);
          }
          // When the stored business email matches the registration email and a business limit is
          // configured, that limit replaces the UI's default.
          if (!string.IsNullOrEmpty(Email) && Email.Equals(app.RegEmmail()) && !string.IsNullOrEmpty(limitBusinessTime))
          {
            limitTime = int.Parse(limitBusinessTime);
            Console.WriteLine("set Business limited:{0} email:{1} success", limitBusinessTime, Email);
          }

          string DeviceInfoStr = LimitCommonUtil.GetDeviceInfosFromRegedit();
          if (!string.IsNullOrEmpty(DeviceInfoStr) &&
              !string.IsNullOrEmpty(destDeviceControl.Device.DeviceInfo.IMEI) &&
              !DeviceInfoStr.Contains(destDeviceControl.Device.DeviceInfo.IMEI))
          {
            string[] perDateIMEIS = DeviceInfoStr.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // Example with a limit of 5: four stored IMEIs and a new destination brings a warning.
            // Any button other than result 0 opens the product page and aborts. With five stored,
            // the copy is refused.
            if (perDateIMEIS.Length == limitTime - 1)
            {
              Syromex.CBS.ProductClient.CommIncreaseDataCollect("ShowLimitedDevice", "ShowLimitedDevice");
              var willOutLimit = this.transUI.CommonAlertWithString(TransferAlertID.kTransferAlertID_TransLimit5thDeviceTip, limitTime.ToString());
              if (willOutLimit.RunModal() != 0)
              {
                Syromex.CBS.ProductClient.CommIncreaseDataCollect("ClickBusinessLicense", "ClickBusinessLicense");
                TransferUtils.OpenProductURL("DeviceLimitCountURL");
                isCopying = false;
                return;
              }
            }
            if (perDateIMEIS.Length >= limitTime)
            {
              this.transUI.CommonAlertWithString(TransferAlertID.kTransferAlertID_TransLimit6thDeviceTip, limitTime.ToString());
              isCopying = false;
              return;
            }
          }


          #endregion
        }

        // Without clearing there is no confirmation, so 1 lets the transfer go ahead.
        int respond = 1;
        if (bClearDestinationMobile)
        {

          respond = (int)ShowConfirmInfo();
        }
        
        if (respond == 1)
        {
          // Remove-then-add keeps one Shutdowning handler on the destination across repeated
          // copies, so reboots are recorded once.
          destDeviceControl.Device.Connection.Shutdowning -= Device_Shutdowning;
          destDeviceControl.Device.Connection.Shutdowning += Device_Shutdowning;
          
          if (transferCtl != null)
            transferCtl = null;
          // The constructor takes the destination first and the source second. copyDevice carries
          // the trial contact cap.
          transferCtl = new TransferController(destDeviceControl.Device, sourceDeviceControl.Device, GetTransferParam(isTrialVersion), copyDevice, transUI);
          transferCtl.currentMode = currentMode;
          var ret = transferCtl.StartTransfer();
          // A return of 1 is treated as success. It records the destination IMEI when registered
          // and, when unregistered, shows the register sheet.
          if (ret == 1)
          {
            IMobileDevice src = null;
            IMobileDevice dst = null;
            try
            {
              src = this.sourceDeviceControl.Device;
              dst = this.destDeviceControl.Device;
            }
            catch
            {
              src = null;
              dst = null;
            }
            if (dst != null)
            {
              saveDeviceInfo(IsRegistered);
            }
            

            if (src != null && dst != null)
            {
              
              RecommendType recommentType = RecommendType.None;
              #region pc recommend
              PlatformKind SRC = src.DeviceInfo.OSPlatform;
              PlatformKind NewPhone = dst.DeviceInfo.OSPlatform;
              if (NewPhone == PlatformKind.iOS)
              {
                recommentType = RecommendType.iOS;
              }
              else if (NewPhone == PlatformKind.Android)
              {
                recommentType = RecommendType.Android;
              }
              else if (SRC == PlatformKind.iOS)
              {
                recommentType = RecommendType.iOS;
              }
              else if (SRC == PlatformKind.Android)
              {
                recommentType = RecommendType.Android;
              }

              if (!IsRegistered )
              {
                app.SetRegisterPlace(FunctionOrderFrontPlace.Manual);
                app.SetBuyPlace(FunctionOrderFrontPlace.Manual);
                app.Register.ShowRegisterSheet(this.transUI.ConnectWindow);

              }
              
              #endregion
            }
          }
          // A debug-mode destination is disconnected after the transfer. On failure, the file
          // whose path is the connection Id is deleted, and an empty source restores the UI's
          // target and source states.
          if (destDeviceControl.Device != null && destDeviceControl.Device.Connection.Mode == DeviceConnectionMode.AndroidDebugMode)
          {
            string fileName = destDeviceControl.Device.Connection.DeviceInfo.Id;
            destDeviceControl.Device.Connection.DisConnect(null, null);
            if (ret != 1)
            {
              System.IO.File.Delete(fileName);
              if (sourceDeviceControl.Device == null)
              {
                this.BeginInvokeOnMainThread(
								delegate {
								    transUI.ChangeMobileState(MobileIdentifier.kMobileIdentifier_Target, MobileState.kMobileState_Selected);
									transUI.ChangeMobileState(MobileIdentifier.kMobileIdentifier_Source, MobileState.kMobileState_Recommend);
								});
              }
            }
          }
          
          // isRestoreToWipeMoblie is set to false above and never reassigned here, so
          // shouldEraseDevice is cleared.
          if (isRestoreToWipeMoblie)
          {
            shouldEraseDevice = sourceDeviceControl.Device;
            transUI.modeChanged(TransMode.kTransMode_Erase, RestoreMode.kRestoreMode_None);
          }
          else
          {
            shouldEraseDevice = null;
          }
        }
      }
      isCopying = false;
    }
    
    /// <summary>
    /// Records the sending device once per reboot that is not cancelled. LoadStatisticsInfo uses
    /// this to force a reload.
    /// </summary>
    private void Device_Shutdowning (object sender, DeviceShutdowningEventArgs e)
    {
      if(e.Kind == DeviceShutdownKind.Reboot && !e.Cancel && !this.rebootDevices.Contains(sender as IMobileDevice))
      {
        this.rebootDevices.Add(sender as IMobileDevice);
      }
    }

    /// <summary>
    /// With a transfer still working, the user must confirm cancellation. If the transfer completes
    /// while the alert is open, the state is restored instead of cancelled. With no working
    /// transfer, the transfer window is simply closed.
    /// </summary>
    public void StopTransfer()
    {
      if (transferCtl != null && transferCtl.CurrentState == TransferWorkState.Working)
      {
        transUI.SetTranferState(TransferState.kTransferState_Canceling);
        var alert = transUI.CommonAlert(TransferAlertID.kTransferAlertID_ComfirmCancelTransfer);
        int ret = alert.RunModal();
        if (ret == (int)NSAlertButtonReturn.DefaultReturn && transferCtl.CurrentState != TransferWorkState.Completed)
        {
          transUI.SetTranferState(TransferState.kTransferState_DidCancel);
          transferCtl.CancelTransfer();
          transferCtl = null;
        }
        else
        {
          transUI.SetTranferState(TransferState.kTransferState_CancelRestored);
        }
      }
      else
      {
        transUI.TransferWindow.Close();
      }
    }

    /// <summary>
    /// Runs the registration window modally. If the user registered while the trial sheet is up,
    /// the sheet is closed so btnCopy_Click can continue.
    /// </summary>
    public void ShowTrialRegistWindow(NSWindow registWnd)
    {
      NSApplication.SharedApplication.RunModalForWindow(registWnd);
      AppDelegate app = NSApplication.SharedApplication.Delegate as AppDelegate;
      if (trialWnd != null && app.IsRegistered())
      {
        trialWnd.Close();
      }
    }
    
    /// <summary>
    /// Chooses the recommendation window by platform type and shows it attached to the connect
    /// window. None shows nothing.
    /// </summary>
    void ShowRecommendWindow(RecommendType type)
    {
      if (type == RecommendType.None)
      {
        return;
      }
      NSWindow window = null;
      if (type == RecommendType.Android)
      {
        window = transUI.AndroidRecommendationWindow;
      }
      else if (type == RecommendType.iOS)
      {
        window = transUI.iOSRecommendationWindow;
      }

      if (window != null)
      {
        TransferUIUtil.SharedInstance().DocWindow = transUI.ConnectWindow;
        TransferUIUtil.SharedInstance().ShowWindowSelector(window);
      }
    }
    
    /// <summary>
    /// Sends usage counters: in backup mode, whether the default backup place was kept; in phone
    /// mode, whether a stored backup name contains the source's display name, another backup
    /// exists, or there are none. It needs both slots filled and both directory settings non-empty.
    /// </summary>
    private void CBSDataCollect()
    {
      if (sourceDeviceControl.Device == null || destDeviceControl.Device == null)
        return;
      string currentBackupDir = ZalrelinConfig.AppConfig.Backup.DefaultDirectory;
      string lastBackupDir = ZalrelinConfig.AppConfig.Backup.BackupDirectories[0];
      if (string.IsNullOrEmpty(currentBackupDir) || string.IsNullOrEmpty(lastBackupDir))
      {
        return;
      }
      
      string key = string.Empty;
      if (currentMode == TransMode.kTransMode_Backup)
      {
        if (currentBackupDir.Equals(lastBackupDir, StringComparison.InvariantCultureIgnoreCase))
        {
          key = "DefaultBackupPlace";
        }
        else
        {
          key = "ChangeBackupPlace";
        }
        Syromex.CBS.ProductClient.CommIncreaseDataCollect("BackupPlace", key);
      }
      
      if (currentMode == TransMode.kTransMode_Phone)
      {
        key = string.Empty;
        bool hasSame = false;
        foreach (BackupFileInfo file in BackupFileManager.GetFiles())
        {
          if (!string.IsNullOrEmpty(sourceDeviceControl.Device.DeviceInfo.DisplayName) && file.Name.Contains(sourceDeviceControl.Device.DeviceInfo.DisplayName))
          {
            hasSame = true;
            break;
          }
        }

        if (hasSame)
        {
          key = "SameSourcePhone";
        }
        else
        {
          if (BackupFileManager.GetFiles().Length > 0)
          {
            key = "DifferentSourcePhone";
          }
          else
          {
            key = "NoBackupOneClick";
          }
        }
        if (!string.IsNullOrEmpty(key))
        {
          Syromex.CBS.ProductClient.CommIncreaseDataCollect("BackupButOneClick", key);
        } 
      }
    }

    public void CollectiTunesRestoreTime(DateTime time, string target, string[] keys)
    {
      // Fewer than three keys sends nothing, since each time bucket needs its own key.
      if (keys.Length < 3)
      {
        return;
      }
      string key = string.Empty;
      // TimeSpan.Days counts whole days only. A gap of 20 hours gives 0 and selects keys[0]. A gap
      // of 50 hours gives 2 and selects keys[1]. A gap of 72 hours or more selects keys[2].
      var days = (DateTime.Now - time).Days;
      if (days < 1)
      {
        key = keys[0];//"MusicRestoreFileSameDay";
      }
      else if (days >= 1 && days < 3)
      {
        key = keys[1];//"MusicRestoreFile3Day";
      }
      else
      {
        key = keys[2];//"MusicRestoreFileAfter3Day";
      }
      if (!string.IsNullOrEmpty(key))
      {
        Syromex.CBS.ProductClient.CommIncreaseDataCollect(target, key);
      }
    }

    /// <summary>
    /// Nothing is sent for platforms other than Android and iOS, because the key stays empty.
    /// </summary>
    private void CBSDataCollectBackupInfo(IMobileDevice device, bool isBackup)
    {
      string key = string.Empty;
      string target = string.Empty;
      if (isBackup)
      {
        target = "Backup_OS";
        if (device.DeviceInfo.OSPlatform == PlatformKind.Android)
        {
          key = "Android_Backup";
        }
        else if (device.DeviceInfo.OSPlatform == PlatformKind.iOS)
        {
          key = "iOS_Backup";
        }
      }
      else
      {
        target = "Restore_OS";
        if (device.DeviceInfo.OSPlatform == PlatformKind.Android)
        {
          key = "Android_Restore";
        }
        else if (device.DeviceInfo.OSPlatform == PlatformKind.iOS)
        {
          key = "iOS_Restore";
        }
      }
      
      if (!string.IsNullOrEmpty(target) && !string.IsNullOrEmpty(key))
      {
        Syromex.CBS.ProductClient.CommIncreaseDataCollect(target, key);
      }
    }
    
    /// <summary>
    /// Collected at the start of each copy, before the limit checks. Both slots must be filled.
    /// </summary>
    private void CBSDataCollectTransInfo() 
    {
      IMobileDevice source = this.sourceDeviceControl.Device;
      IMobileDevice dst = this.destDeviceControl.Device;
      if (source != null && dst != null)
      {
        string sourceOS, destOS;
        sourceOS = source.DeviceInfo.OSPlatform.ToString();
        destOS = dst.DeviceInfo.OSPlatform.ToString();
        
        // The tab prefix is part of the value sent, joined with the source and destination
        // platforms as "source_dest".
        Syromex.CBS.ProductClient.CommIncreaseDataCollect("TransOS", string.Format("\t\t\t\t{0}_{1}", sourceOS, destOS));
        
        string sourceName = source.DeviceInfo.DisplayName;
        string destName = dst.DeviceInfo.DisplayName;
        string strInfo = string.Format("\t\t\t\t{0}_{1}_{2}",sourceName,destName,bClearDestinationMobile == false ? "UnClear" : "Clear");
        Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("ClearPhone", strInfo);
        
        transStatistician.CBSDataCollectTransInfo(currentMode);
        CBSDataCollect();
        if (dst.Connection.Mode == DeviceConnectionMode.AndroidDebugMode)
        {
          CBSDataCollectBackupInfo(source, true);
        }

        // A source connected as a backup file means this is a restore, so the destination's
        // platform and the restore file type are reported.
        if (source.Connection.Mode == DeviceConnectionMode.BackupFile)
        {
          CBSDataCollectBackupInfo(dst, false);

          StringBuilder osDataCollect = new StringBuilder(source.DeviceInfo.OSPlatform.ToString());
          osDataCollect.AppendFormat("_{0}", dst.DeviceInfo.OSPlatform.ToString());
          Syromex.CBS.ProductClient.AutoCreatedIncreaseDataCollect("BackupOS_RestoreOS", osDataCollect.ToString());
          string restoreFileType = string.Empty;
          if (this.restoreControl == null)
          {
            return;
          }
          switch (this.restoreControl.FileType)
          {
            case BackupFileType.BlackBerry:
              restoreFileType = "Restore_BlackberryFile";
              break;
            case BackupFileType.SyroMex:
              restoreFileType = "Restore_MobileTransFile";
              break;
            case BackupFileType.iTunesBackup:
              restoreFileType = "Restore_iTunesFile";
              break;
            case BackupFileType.iTunesMusic:
              restoreFileType = "Restore_iTunesMusicFile";
              break;
            case BackupFileType.iCloud:
              restoreFileType = "Restore_iCloudFile";
              break;
            case BackupFileType.oneDrive:
              restoreFileType = "Restore_OneDriveFile";
              break;
          }

          if (!string.IsNullOrEmpty(restoreFileType))
          {
            Syromex.CBS.ProductClient.CommIncreaseDataCollect("RestoreFileSource", restoreFileType);
          }
          // Each iTunes restore type reports how long ago the other type last ran, then stamps its
          // own time. A stored date of 1971-01-01 is treated as not yet recorded and skips the
          // report.
          if (this.restoreControl.FileType == BackupFileType.iTunesBackup)
          {
            if (ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesMusicTime != new System.DateTime(1971, 1, 1))
            {
              var currentTime = ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesMusicTime;
              CollectiTunesRestoreTime(currentTime, "iTunesMusicHowLongiTunesFile", 
                new string[]{"MusicRestoreFileSameDay", "MusicRestoreFile3Day", "MusicRestoreFileAfter3Day"});
            }
            ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesTime = System.DateTime.Now;
          }
          else if (this.restoreControl.FileType == BackupFileType.iTunesMusic)
          {
            if (ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesTime != new System.DateTime(1971, 1, 1))
            {
              var currentTime = ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesTime;
              CollectiTunesRestoreTime(currentTime, "iTunesFileHowLongiTunesMusic", 
                new string[]{"FileRestoreMusicSameDay", "FileRestoreMusic3Day", "FileRestoreMusicAfter3Day"});
            }
            ZalrelinConfig.AppConfig.RestoreiTunes.RestoreiTunesMusicTime = System.DateTime.Now;
          }
        }
      }
    }

    /// <summary>
    /// Loads contacts synchronously if they are not up to date, then returns at most five names. A
    /// false flag returns none, and a device without a contact manager gives an empty array.
    /// </summary>
    NSArray GetTrialContacts(IMobileDevice device, bool CanCopy)
    {
      NSMutableArray result = new NSMutableArray();
      if (device.ContactManager == null)
      {
      }
      else
      {
        if (device.ContactManager.SyncState != SyncState.UpToDate)
        {
          var task = device.ContactManager.Load(null, null);
          task.WaitDone();
        }
        int validCount = CanCopy == false ? 0 : 5;
        var count = device.ContactManager.Contacts.Count < validCount ? device.ContactManager.Contacts.Count : validCount;
        for (int i = 0; i < count; ++i)
        {
          var contact = device.ContactManager.Contacts[i];
          var contactName = contact.FullName;
          // For contacts without a name, the first phone number is used, then the first email. If
          // neither exists, an empty name is added.
          if (string.IsNullOrEmpty(contactName))
          {
            if (contact.PhoneNumbers.Count > 0)
            {
              contactName = contact.PhoneNumbers[0].Value;
            }
            else if (contact.Emails.Count > 0)
            {
              contactName = contact.Emails[0].Value;
            }
          }
          result.Add(new NSString(contactName ?? string.Empty));
        }
      }
      return result;
    }

    /// <summary>
    /// Builds the list of selected content kinds as numeric TransferContent codes in string form.
    /// SetClearDestination uses it to decide whether to warn.
    /// </summary>
    NSArray GetSelectedContent()
    {
      TransferParam param = GetTransferParam(false);
      NSMutableArray result = new NSMutableArray();
      if (param.AppNeedTransfer)
      {
        result.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Application)));
      }
      if (param.CallLogNeedTransfer)
      {
        result.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Calllog)));
      }
      if (param.ContactNeedTransfer)
      {
        result.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Contacts)));
      }
      if (param.CalendarNeedTransfer)
      {
        result.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransfercontent_Calendar)));
      }
      if (param.MusicNeedTransfer)
      {
        result.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Music)));
      }
      if (param.PhotoNeedTransfer)
      {
        result.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Picture)));
      }
      if (param.SMSNeedTransfer)
      {
        result.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_SMS)));
      }
      if (param.VideoNeedTransfer)
      {
        result.Add(new NSString(string.Format("{0}", (int)TransferContent.kTransferContent_Video)));
      }
      return result;
    }

    public bool HasTryCopyInTrial
    {
      get
      {
        return hasTryCopyInTrial;
      }
    }

    /// <summary>
    /// Sends the destination controller as the sender, so OnSwitchDeviceClick switches that slot.
    /// </summary>
    public void lbMorethanTwoPhone_DoubleClick(object sender, EventArgs e)
    {
      OnSwitchDeviceClick(destDeviceControl, e);
    }

    /// <summary>
    /// Switching happens only when more than two devices are connected, so a spare device exists.
    /// </summary>
    void OnSwitchDeviceClick(object sender, EventArgs e)
    {
      int deviceCount = DeviceManager.Devices.Count;
      if (deviceCount > 2)
      {
        var deviceCtl = (DeviceConnectController)sender;
        deviceCtl.SwitchToAnotherDevice(sourceDeviceControl.Device, destDeviceControl.Device);
      }
    }

    /// <summary>
    /// Forces a full statistics reload for the current pair.
    /// </summary>
    void miRefreshContent_Click(object sender, EventArgs e)
    {
      LoadStatisticsInfo(true);
    }
    
    /// <summary>
    /// An iOS device counts as unknown when its USB interface status is Unknown. The cast expects
    /// the connection's info to implement IUSBDeviceBaseInfo.
    /// </summary>
    private bool isUnknownIOSDevice(IMobileDevice device)
    {
      IUSBDeviceBaseInfo usbInfo = device.Connection.DeviceInfo as IUSBDeviceBaseInfo;
      if (device.DeviceInfo.OSPlatform == PlatformKind.iOS && usbInfo.ExpectInterfaceStatus == DeviceNodeStatus.Unknown)
      {
        return true;
      }
      
      return false;
    }
    
    /// <summary>
    /// Registered for the WillClose events in InitializeComponent and btnCopy_Click. The trial
    /// sheet ends with the UI's status code, which btnCopy_Click reads. The listed tip windows end
    /// their sheets plainly. Closing the main connect window quits the application.
    /// </summary>
    public void ModalWindowWillClose(object sender, EventArgs e)
    {
      NSNotification notif = sender as NSNotification;
      NSWindow window = notif.Object as NSWindow;
      if (window == trialWnd)
      {
        NSApplication.SharedApplication.EndSheet(window, this.transUI.TrialLimitWindowStatusCode());
      }
      else if (window == transUI.AndroidAuthorizeTipWindow ||
               window == transUI.AndroidRecommendationWindow ||
               window == transUI.iOSRecommendationWindow ||
               window == transUI.USBDebugTipWindow ||
               window == transUI.AndroidReconnectTipWindow || window == transUI.LGPTPWindow || window == transUI.InstallDeamonWindow)
      {
        NSApplication.SharedApplication.EndSheet(window);
      }
      else if (window == transUI.ConnectWindow)
      {
        NSApplication.SharedApplication.Terminate(this);
      }
    }

    /// <summary>
    /// Marks the music statistics of the restore source as not updated before the playlist
    /// selection changes.
    /// </summary>
    public void SelectedPlaylistItemWillChange(RestoreControl ctl)
    {
      var statistics = this.transStatistician.getTransferItemListByDevice(ctl.Device);
      if (statistics != null)
      {
        statistics.StMusic.ItemUpdateState = UpdateState.None;
      }
    }

    public void SelectedPlaylistItemDidChange(RestoreControl ctl, int count, long size)
    {
      var statistics = this.transStatistician.getTransferItemListByDevice(ctl.Device);
      if (statistics != null)
      {
        statistics.StMusic.TotalCount = count;
      }
      // The size is formatted with a base of 1000, so 1500000 bytes counts as 1.5 million, not in
      // binary units.
      this.transUI.SetiTunesMusicSelectSize(TransferUtils.GetFileSizeStr(size, 1000L));
    }

    public void MusicStateWillReset(RestoreControl ctl)
    {
      var statistics = this.transStatistician.getTransferItemListByDevice(ctl.Device);
      if (statistics != null)
      {
        statistics.StMusic.ItemUpdateState = UpdateState.None;
      }
    }

    public void MusicStateDidReset(RestoreControl ctl)
    {

    }

    /// <summary>
    /// Shows the encrypted-backup alert for BlackBerry and iTunes backups only. Other types show
    /// nothing.
    /// </summary>
    public void ShowBackupFileEncryptedAlert(RestoreControl ctl, BackupFileType type)
    {
      if (type == BackupFileType.BlackBerry)
      {
        var passwordAlert = transUI.CommonAlert(TransferAlertID.kTransferAlertID_BlackBerryBackupFileEncrypted);
        passwordAlert.RunModal();
      }

      if (type == BackupFileType.iTunesBackup)
      {
        var alert = transUI.CommonAlert(TransferAlertID.kTransferAlertID_iTunesBackupFileEncrypted);
        alert.RunModal();
      }
    }

    public void ShowiTunesOpenedAlert(RestoreControl ctl)
    {
      var alert = transUI.CommonAlert(TransferAlertID.kTransferAlertID_CloseiTunesTip);
      alert.RunModal();
    }

    /// <summary>
    /// A null list is replaced by an empty array before the UI update is queued on the main thread.
    /// </summary>
    public void UpdateRestoreData(RestoreControl ctl, NSArray restoreData)
    {
      if (restoreData == null)
      {
        restoreData = new NSArray();
      }
      this.BeginInvokeOnMainThread(delegate
      {
        this.transUI.SetRestoreData(restoreData);
      });
    }

    public void ResetStatisticsInformation(RestoreControl ctl)
    {
      this.ResetStatisticsInfo(false);
    }

    public void ReloadStatisticsInformation(RestoreControl ctl)
    {
      this.LoadStatisticsInfo(false);
    }

    /// <summary>
    /// Used when restore data changes: a forced reset followed by a load with the caller's force
    /// flag.
    /// </summary>
    public void ReloadStatisticsInformation(RestoreControl ctl, bool forceReload)
    {
      this.ResetStatisticsInfo(true);
      this.LoadStatisticsInfo(forceReload);
    }

    /// <summary>
    /// Marks music as loading in the UI before asking the statistician to reload only the music
    /// counts against the destination.
    /// </summary>
    public void ReloadMusicStatisticsInformation(RestoreControl ctl, bool forceReload)
    {
      this.transUI.SetContentState(TransferContent.kTransferContent_Music, TransferContentState.kTransferContentState_Loading);
      this.LoadMusicStatisticsInfo(forceReload);
    }

    public void GetBlackBerryPasswordWithAccount(RestoreControl ctl, string account, string password)
    {
      this.transUI.getBlackBerryPasswordWithAccount(account, password);
    }

    /// <summary>
    /// Passes the BlackBerry 10 password check or decryption outcome straight to the UI on the
    /// calling thread.
    /// </summary>
    public void BB10PasswordValidOrBackupDecryptFinished(RestoreControl ctl, int errorCode, bool pwIsValid, string key)
    {
      this.transUI.BB10PasswordValidOrBackupDecryptFinished(errorCode, pwIsValid, key);
    }
  }
}
