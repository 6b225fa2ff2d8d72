/*
 * Declares the enumerations for the transfer screen: which kinds of content a transfer covers,
 * progress states at the group, content-load, task and whole-transfer level, a wipe status, and
 * numeric IDs for alerts. Only TransferContent is a set of bit flags; the rest are plain
 * sequential values.
 */
namespace MobileTrans.UI
{
    /// <summary>
    /// Each member is a distinct bit, so kinds combine with bitwise OR. For example, Contacts | SMS
    /// gives 3, and all eight kinds together give 255.
    /// </summary>
    public enum TransferContent
    {
        /// <summary>
        /// Zero sets no bits, so it means no content was selected.
        /// </summary>
        kTransferContent_None			= 0,
        kTransferContent_Contacts		= 1 << 0,
        kTransferContent_SMS			= 1 << 1,
        kTransferContent_Calllog		= 1 << 2,
        kTransferContent_Application	= 1 << 3,
        kTransferContent_Picture		= 1 << 4,
        kTransferContent_Music			= 1 << 5,
        kTransferContent_Video			= 1 << 6,
        kTransfercontent_Calendar		= 1 << 7,
    };

    public enum TransferGroupState
    {
        /// <summary>
        /// Unknown is -1 so that Waiting falls on zero and the later members count up from there,
        /// ending with Failed at 6.
        /// </summary>
        kTransferGroupState_Unknown = -1,
        kTransferGroupState_Waiting,
        kTransferGroupState_Transfering,
        kTransferGroupState_Finished,
        kTransferGroupState_Loading,
        kTransferGroupState_Loaded,
        kTransferGroupState_Synchroning,
        kTransferGroupState_Failed
    };

    public enum TransferContentState
    {
        /// <summary>
        /// Welcome is 0, so a field of this type that has not been assigned reads as Welcome.
        /// </summary>
        kTransferContentState_Welcome,
        kTransferContentState_Loading,
        kTransferContentState_LoadFailed,
        kTransferContentState_LoadSucceed,
        kTransferContentState_NotSupport
    };

    public enum WipeStatus
    {
        kWipeStatus_None,
        kWipeStatus_Wiping,
        kWipeStatus_Wait,
        kWipeStatus_Success,
        kWipeStatus_Failed

    }

    public enum TransferState
    {
        /// <summary>
        /// The blank line before iOS8WaitTypePassword does not affect numbering. DidCancel is 6,
        /// iOS8WaitTypePassword is 7 and CancelRestored is 8.
        /// </summary>
        kTransferState_Unknown		= -1,
        kTransferState_Normal		= 0,
        kTransferState_DeviceDisconnected,
        kTransferState_Succeed,
        kTransferState_iOSRebooting,
        kTransferState_WillCancel,
        kTransferState_Canceling,
        kTransferState_DidCancel,

        kTransferState_iOS8WaitTypePassword,
        kTransferState_CancelRestored
    };

    public enum TransferTaskState
    {
        /// <summary>
        /// default(TransferTaskState) is Waiting (0), not Unknown, because Unknown is -1.
        /// </summary>
        kTransferTaskState_Unknown = -1,
        kTransferTaskState_Waiting,
        kTransferTaskState_Transfering,
        kTransferTaskState_TransferFailed,
        kTransferTaskState_TransferSucceed,
        kTransferTaskState_Copying,
        kTransferTaskState_StartWaiting
    };
    public enum TransferAlertID
    {
        /// <summary>
        /// Numbering starts at 1, so 0 has no named alert. Each later ID adds one, up to
        /// iTunesVersionLess114 at 34. Inserting a member mid-list shifts every value after it.
        /// </summary>
        kTransferAlertID_ComfirmCancelTransfer = 1,

        // Android.
        kTransferAlertID_AndroidSetDefaultSMSApplication,
        kTransferAlertID_AndroidRestoreDefaultSMSApplication,

        // iOS.
        kTransferAlertID_iOSMusicPrivacyError,
        kTransferAlertID_iOSFindMyiPhoneError,
        kTransferAlertID_iOSBackupEncryptError,

        kTransferAlertID_SpaceNotEnoughError,
        kTransferAlertID_CloseiCloud,
        kTransferAlertID_InstalliTunes,
        kTransferAlertID_TransferSuccess,

        kTransferAlertID_iOS7Authorization,

        // iOS read failed
        kTransferAlertID_iOSReadMusicFailed,
        kTransferAlertID_iOSUnkeepPasscode,

        // Android install unknown sources apk
        kTransferAlertID_AllowUnmarketInstall,
        kTransferAlertID_AllowReinstallApplication,

        kTransferAlertID_iTunesDBError,
        kTransferAlertID_iTunesCDBError,

        kTransferAlertID_DiskNotEnoughError,

        kTransferAlertID_iOSUnkeepPasscodeSMSTransfer,
        kTransferAlertID_iTunesBackupFileEncrypted,

        kTransferAlertID_BlackBerryBackupFileEncrypted,

        kTransferAlertID_CloseiTunesTip,
        kTransferAlertID_BackupSpaceNotEnoughError,

        kTransferAlertID_TransLimit5thDeviceTip,
        kTransferAlertID_TransLimit6thDeviceTip,

        kTransferAlertID_SEiTunesVersionLess107,
        kTransferAlertID_SEAndroidinternalStorage,
        kTransferAlertID_JumpToSE,

        kTransferAlertID_DeviceDisconnect,

        kTransferAlertID_SE_iOSFindMyiPhoneError,
        kTransferAlertID_SE_iOSUnkeepPasscodeError,
        kTransferAlertID_SE_iOSBackupEncryptError,
        kTransferAlertID_iOSUnkeepPasscodeSMSLoad,
        kTransferAlertID_iTunesVersionLess114
    }
}
