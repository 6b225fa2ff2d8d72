/*
 * Declares the integer-backed enums the UI layer uses for transfer and restore modes, device
 * states and task error codes. Some members set explicit values so that sentinels and code ranges
 * stay fixed.
 */
namespace MobileTrans.UI
{
	public enum TransMode
	{
		/// <summary>
		/// Select is -1, below Phone at 0; the later members count up as 1, 2 and 3.
		/// </summary>
		kTransMode_Select = -1,
		kTransMode_Phone = 0,
		kTransMode_Restore,
		kTransMode_Backup,
		kTransMode_Erase
	}

    public enum RestoreMode
	{
        /// <summary>
        /// None at -1 means no restore source is set; the sources then run 0 through 5 in
        /// declaration order.
        /// </summary>
        kRestoreMode_None = -1,
        kRestoreMode_FromMobileTrans = 0,
        kRestoreMode_FromBlackBerry,
        kRestoreMode_FromiTunesBackup,
        kRestoreMode_FromiTunesMusic,
        kRestoreMode_FromiCloud,
        kRestoreMode_FromOneDriver
	}

	public enum MobileSystemType
	{
		/// <summary>
		/// Unknown is 0, which is also what default(MobileSystemType) yields.
		/// </summary>
		kMobileSystemType_Unknown = 0,
		kMobileSystemType_iOS,
		kMobileSystemType_Android,
	}
	/// <summary>
	/// No explicit values, so members run 0 to 6 in declaration order; reordering changes stored or
	/// compared numbers.
	/// </summary>
	public enum MobileState
	{
        kMobileState_Welcome,
		kMobileState_Connecting,
		kMobileState_ConnectFailed,
		kMobileState_ConnectSucceed,
        kMobileState_WinPhone,
		kMobileState_Selected,
		kMobileState_Recommend,
	}

	public enum MobileIdentifier
	{
		/// <summary>
		/// No explicit values, so Source is 0 and Target is 1.
		/// </summary>
		kMobileIdentifier_Source,
		kMobileIdentifier_Target,
	};

	public enum DataCollectType
	{
		kDataCollectType_Common = 0,
		kDataCollectType_AutoCreated,
		kDataCollectType_CustomString
	}

	public enum KnowedTaskErrorCode
	{
		/// <summary>
		/// Codes fall in blocks where unset members follow their anchor: FileError is 1000, NoSpace
		/// 1001, up to UpdateIncompatible at 1013; the install failures are 2000 and 2001, and
		/// NotSupportCopy is 3000.
		/// </summary>
		kKnowedTaskErrorCode_NoError = 0,
		kKnowedTaskErrorCode_FileError = 1000,
		kKnowedTaskErrorCode_NoSpace,
		kKnowedTaskErrorCode_MissComponent,
		kKnowedTaskErrorCode_ContainerError,
		kKnowedTaskErrorCode_OlderSDK,
		kKnowedTaskErrorCode_SharedUserIncompatible,
		kKnowedTaskErrorCode_Dexpot,
		kKnowedTaskErrorCode_AlreadyExists,
		kKnowedTaskErrorCode_ConflictingProvider,
		kKnowedTaskErrorCode_InconsistentCertificates,
		kKnowedTaskErrorCode_MainfestMalformed,
		kKnowedTaskErrorCode_UnexpectedException,
		kKnowedTaskErrorCode_NoCertificates,
		kKnowedTaskErrorCode_UpdateIncompatible,
        kKnowedTaskErrorCode_InstallFailed_InvalidAPK = 2000,
        kKnowedTaskErrorCode_InstallFailed_MediaUnavilable,
		kKnowedTaskErrorCode_NotSupportCopy = 3000,
	}

	public enum FunctionOrderFrontPlace
	{
		/// <summary>
		/// Members run 0 to 6, with Transfer at 5 and Manual at 6.
		/// </summary>
		kFunctionOrderFrontPlace_GetStarted,
		kFunctionOrderFrontPlace_StartCopy,
		kFunctionOrderFrontPlace_EndCopy,
		kFunctionOrderFrontPlace_MainMenuBeforeCopy,
		kFunctionOrderFrontPlace_MainMenuAfterCopy,
		Transfer,
		Manual,
	}
}
