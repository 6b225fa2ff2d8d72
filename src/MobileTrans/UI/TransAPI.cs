/*
 * Declares the managed binding for a native NSObject subclass named Transface, a UI surface that
 * managed code drives through Objective-C messages. Each member's [Export] string is the exact
 * selector sent, and arguments map in order to the selector's colon-separated parts. Calls report
 * device connection, transfer content, group and task state and progress, and ask for alerts and
 * windows. A task names its group through nGroupID, so group and task IDs link the progress calls.
 * Delegate and CollectDelegate are set-only, which hands the native side objects it can call back
 * into.
 */
using System;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using MonoMac.AppKit;

namespace MobileTrans.UI
{
	// @interface Transface : NSObject
	[BaseType (typeof(NSObject))]
	public interface Transface {
		// -(void)addGroupFinishItemCount:(int)nGroupID;
		[Export ("addGroupFinishItemCount:")]
		void AddGroupFinishItemCount (int nGroupID);

		// -(void)addTransferGroup:(int)nGroupID forContent:(TransferContent)nContent itemCount:(int)nSubItemCount;
		[Export ("addTransferGroup:forContent:itemCount:")]
		void AddTransferGroup (int nGroupID, TransferContent nContent, int nSubItemCount);

		// -(void)addTransferTask:(int)nTaskID title:(NSString *)title inGroup:(int)nGroupID;
		[Export ("addTransferTask:title:inGroup:")]
		void AddTransferTask (int nTaskID, string title, int nGroupID);

		/// <summary>
		/// The selector keeps "DidFinished" while the C# name drops "Did"; managed callers use the
		/// C# name, and only the string is sent. The selector has three colons, so errorCode,
		/// pwIsValid and key fill its three parts in that order.
		/// </summary>
		[Export ("BB10PasswordValidOrBackupDecryptDidFinished:passwordIsValid:key:")]
		void BB10PasswordValidOrBackupDecryptFinished(int errorCode, bool pwIsValid, string key);

		// -(void)destionationDidChangeClearState:(bool)bClear;
		[Export ("destionationDidChangeClearState:")]
		void ChangeDestinationClearState (bool bClear);

		// -(void)setFlipEnabled:(bool)bEnabled;
		[Export ("setFlipEnabled:")]
		void ChangeFlipEnabled (bool bEnabled);

		// -(void)mobileDidChangeConnectCount:(int)nCount;
		[Export ("mobileDidChangeConnectCount:")]
		void ChangeMobieConnectCount (int nCount);

		// -(void)mobile:(MobileIdentifier)nMobileID didChangeConnectProgress:(float)fProgress;
		[Export ("mobile:didChangeConnectProgress:")]
		void ChangeMobileConnectProgress (MobileIdentifier nMobileID, float fProgress);

		// -(void)mobile:(MobileIdentifier)nMobileID didChangeIcon:(NSImage *)icon;
		[Export ("mobile:didChangeIcon:")]
		void ChangeMobileIcon (MobileIdentifier nMobileID, NSImage icon);

		/// <summary>
		/// The selector string must match the native method character for character, including
		/// "Deamon". Correcting the spelling here alone would send a selector the native object
		/// does not implement.
		/// </summary>
		[Export ("mobile:didInstallDeamon:")]
		void ChangeMobileInstallDeamon (MobileIdentifier nMobileID, bool isInstall);


		// -(void)mobile:(MobileIdentifier)nMobileID didChangeName:(NSString *)strName;
		[Export ("mobile:didChangeName:")]
		void ChangeMobileName (MobileIdentifier nMobileID, string strName);

		// -(void)mobile:(MobileIdentifier)nMobileID didChangeState:(MobileState)nState;
		[Export ("mobile:didChangeState:")]
		void ChangeMobileState (MobileIdentifier nMobileID, MobileState nState);

		// -(void)mobile:(MobileIdentifier)nMobileID didChangeTotalCapacity:(long)capacity;
		[Export ("mobile:didChangeTotalCapacity:")]
		void ChangeMobileTotalCapacity (MobileIdentifier nMobileID, long capacity);

		// -(void)setTransferEnabled:(bool)bEnabled;
		[Export ("setTransferEnabled:")]
		void ChangeStartCopyEnabled (bool bEnabled);

		// -(NSAlert *)clearDataAlert:(NSArray *)transferContents withPhone:(NSString *)phoneName;
		[Export ("clearDataAlert:withPhone:")]
		NSAlert ClearDataAlert (NSArray transferContents, string phoneName);
		
		/// <summary>
		/// This selector has no colon, so it takes no arguments. Adding a C# parameter would no
		/// longer match it.
		/// </summary>
		[Export ("closeTransferWindow")]
		void CloseTransferWindow ();
		
		/// <summary>
		/// This is the closing counterpart to the openConfirmWipeWindow and openWipeWindowForSE
		/// selectors below. Like CloseTransferWindow, it takes no arguments.
		/// </summary>
		[Export ("closeWipeWindow")]
		void CloseWipeWindow ();


		// -(NSAlert *)commonAlert:(TransferAlertID)nAlertID;
		[Export ("commonAlert:")]
		NSAlert CommonAlert (TransferAlertID nAlertID);

		// -(NSAlert *)commonAlert:(TransferAlertID)nAlertID withString:(NSString *)aString;
		[Export ("commonAlert:withString:")]
		NSAlert CommonAlertWithString (TransferAlertID nAlertID, string aString);

		// -(NSAlert *)confirmContentAlert:(NSString *)sourcePhoneName destinationPhone:(NSString *)destinationPhoneName;
		[Export ("confirmContentAlert:destinationPhone:")]
		NSAlert ConfirmContentAlert (string sourcePhoneName, string destinationPhoneName);

		// -(NSAlert *)connectFailReasonAlert:(MobileSystemType)nType;
		[Export ("connectFailReasonAlert:")]
		NSAlert ConnectFailReasonAlert (MobileSystemType nType);

		/// <summary>
		/// The C# name keeps the selector's lowercase spelling. The bool is sent as the single
		/// argument after the colon.
		/// </summary>
		[Export ("decryptBackupFileResult:")]
		void decryptBackupFileResult (bool success);

		// -(void)deviceDisConnect;
		[Export ("deviceDisConnect")]
		void deviceDisConnectForSE ();

		// -(void)displayChildItem:(BOOL)flag;
		[Export ("displayChildItem:")]
		void DisplayChildItem (bool flag);

		// -(NSWindow *)displayiOSRecoveryModeView:(int)mode;
		[Export ("displayiOSRecoveryModeView:")]
		NSWindow displayiOSRecoveryModeView (int mode);

		/// <summary>
		/// Both strings are converted to NSString when sent. account fills the first selector part
		/// and strPIN fills withPIN:.
		/// </summary>
		[Export ("getBlackBerryPasswordWithAccount:withPIN:")]
		void getBlackBerryPasswordWithAccount (string account, string strPIN);

		/// <summary>
		/// This pairs with ShowAboutPanel further down; both are argument-free selectors.
		/// </summary>
		[Export ("hideAboutPanel")]
		void HideAboutPanel ();

		/// <summary>
		/// Both values are 64-bit longs, filling the iCloudDownloadProgress: and size: parts in
		/// that order.
		/// </summary>
		[Export ("iCloudDownloadProgress:size:")]
		void iCloudDownloadProgress (long progress, long size);

		/// <summary>
		/// The DownloadBackupResult enum is passed as its underlying value, so its members must
		/// line up with the native enum.
		/// </summary>
		[Export ("iCloudDownloadResult:")]
		void iCloudDownloadResult (DownloadBackupResult result);

		/// <summary>
		/// The LogoinAuthResult value is passed through as the enum's underlying value. Its type
		/// name is used as written.
		/// </summary>
		[Export ("iCloudLoginResult:")]
		void iCloudLoginResult (LogoinAuthResult result);

		/// <summary>
		/// [NullAllowed] on each parameter lets callers pass null, which arrives as nil. Without
		/// it, the MonoMac binding generator emits a null check that throws ArgumentNullException.
		/// </summary>
		[Export ("initializeFeedback:userEmail:")]
		void InitializeFeedback ([NullAllowed] NSArray productLogPaths, [NullAllowed] string userEmail);

		/// <summary>
		/// [NullAllowed] lets a null contacts array go through as nil instead of being rejected
		/// before the message is sent.
		/// </summary>
		[Export ("initializeTrialLimit:")]
		void InitializeTrialLimit ([NullAllowed] NSArray contacts);

		// -(void)modeChanged:(TransMode)modeType restore:(RestoreMode)restoreType;
		[Export ("modeChanged:restore:")]
		void modeChanged (TransMode modeType, RestoreMode restoreType);

		// -(void)openConfirmWipeWindow;
		[Export ("openConfirmWipeWindow")]
		void openConfirmWipeWindow ();

		/// <summary>
		/// This selector has no colon, so it takes no arguments. It returns an int straight from
		/// the native method, without conversion.
		/// </summary>
		[Export ("openRestoreWindow")]
		int openRestoreWindow ();

		// -(void)openWipeWindowForSE;
		[Export ("openWipeWindowForSE")]
		void openWipeWindowforSE ();

		/// <summary>
		/// The selector begins with an uppercase letter and its second part is spelled
		/// "Fileinfos:", and both must stay as written. fileinfos is an untyped NSArray, so its
		/// element types are not checked on the managed side.
		/// </summary>
		[Export ("ParseiCloudBackupInfoResult:Fileinfos:")]
		void ParseiCloudBackupInfoResult (ParseBackupInfoResult result, NSArray fileinfos);

		// -(NSString *)passWordFromiOSBackupEncryWindow;
		[Export ("passWordFromiOSBackupEncryWindow")]
		string PassWordFromiOSBackupEncryWindow ();

		// -(NSThread *)registVerifyThread;
		[Export ("registVerifyThread")]
		NSThread RegistVerifyThread ();

		// -(void)content:(TransferContent)nContent didChangeCheckState:(bool)bChecked;
		[Export ("content:didChangeCheckState:")]
		void SetContentChecked (TransferContent nContent, bool bChecked);

		// -(void)content:(TransferContent)nContent didChangeEnable:(bool)bEnable;
		[Export ("content:didChangeEnable:")]
		void SetContentEnable (TransferContent nContent, bool bEnable);

		// -(void)content:(TransferContent)nContent didChangeItemCount:(int)nItemCount;
		[Export ("content:didChangeItemCount:")]
		void SetContentItemCount (TransferContent nContent, int nItemCount);

		// -(void)content:(TransferContent)nContent didChangeState:(TransferContentState)nState;
		[Export ("content:didChangeState:")]
		void SetContentState (TransferContent nContent, TransferContentState nState);

		// -(void)group:(int)nGroupID didChangeFinishItemCount:(int)nFinishedItemCount;
		[Export ("group:didChangeFinishItemCount:")]
		void SetGroupFinishItemCount (int nGroupID, int nFinishedItemCount);

		// -(void)group:(int)nGroupID didChangeState:(TransferGroupState)nState;
		[Export ("group:didChangeState:")]
		void SetGroupState (int nGroupID, TransferGroupState nState);
		
		/// <summary>
		/// The size is passed as a string, not a number, so any formatting is left to the caller.
		/// </summary>
		[Export ("setiTunesMusicSelectSize:")]
		void SetiTunesMusicSelectSize(string size);

		// -(void) setRestoreData:(NSArray *)data;
		[Export ("setRestoreData:")]
		void SetRestoreData (NSArray data);

		// -(void)task:(int)nTaskID didFailWithErrorCode:(KnowedTaskErrorCode)nErrorCode;
		[Export ("task:didFailWithErrorCode:")]
		void SetTaskFailErrorCode (int nTaskID, KnowedTaskErrorCode nErrorCode);

		// -(void)task:(int)nTaskID didFailWithErrorDescription:(NSString *)errorDescription;
		[Export ("task:didFailWithErrorDescription:")]
		void SetTaskFailErrorDescription (int nTaskID, string errorDescription);

		// -(void)task:(int)nTaskID didChangeTransferProgress:(float)fProgress;
		[Export ("task:didChangeTransferProgress:")]
		void SetTaskProgress (int nTaskID, float fProgress);

		// -(void)task:(int)nTaskID didChangeState:(TransferTaskState)nState;
		[Export ("task:didChangeState:")]
		void SetTaskState (int nTaskID, TransferTaskState nState);

		// -(void)transferStateDidChanged:(TransferState)nState;
		[Export ("transferStateDidChanged:")]
		void SetTranferState (TransferState nState);

		// -(void)transferProgressDidChanged:(float)fProgress;
		[Export ("transferProgressDidChanged:")]
		void SetTransferProgress (float fProgress);
		
		/// <summary>
		/// This is the showing counterpart to HideAboutPanel above. It takes no arguments.
		/// </summary>
		[Export ("showAboutPanel")]
		void ShowAboutPanel ();
			
		/// <summary>
		/// The C# name keeps the selector's lowercase first letter. It takes no arguments.
		/// </summary>
		[Export ("showBlackBerryGuide")]
		void showBlackBerryGuide();

		// -(void)transferDidStart;
		[Export ("transferDidStart")]
		void TransferDidStart ();

		// -(int)transferLimitTimes;
		[Export ("transferLimitTimes")]
		int TransferLimitTimes ();
		
		/// <summary>
		/// The four arguments map in order to transferTaskForSE:, status:, progress: and taskID:,
		/// so the C# parameter named value fills the progress: slot. Reordering the parameters
		/// would shift every value into the wrong slot.
		/// </summary>
		[Export ("transferTaskForSE:status:progress:taskID:")]
		void transferTaskForSE (int cate, WipeStatus status, int value, int nTaskID);

		// -(void)transferWillStart:(TransMode)mode;
		[Export ("transferWillStart:")]
		void TransferWillStart (TransMode mode);
		
		/// <summary>
		/// The C# name differs from the selector trialLimitWindowReturnStatus, which is the name
		/// actually sent. The int result comes straight from the native method.
		/// </summary>
		[Export ("trialLimitWindowReturnStatus")]
		int TrialLimitWindowStatusCode();
			
		/// <summary>
		/// The C# name adds "ForSE", but the message sent is the argument-free selector
		/// wipeDeviceWillRestart.
		/// </summary>
		[Export ("wipeDeviceWillRestart")]
		void wipeDeviceWillRestartForSE ();
		
		// @property (nonatomic, retain) NSWindow * androidAuthorizeTipWindow;
		[Export ("androidAuthorizeTipWindow")]
		NSWindow AndroidAuthorizeTipWindow { get; }

		// @property (nonatomic, retain) NSWindow * androidRecommendationWindow;
		[Export ("androidRecommendationWindow")]
		NSWindow AndroidRecommendationWindow { get; }

		// @property (nonatomic, retain) NSWindow * androidReconnectTipWindow;
		[Export ("androidReconnectTipWindow")]
		NSWindow AndroidReconnectTipWindow { get; }

		// @property (nonatomic, retain) TransfaceDataCollectDelegate* collectDelegate;
		[Export ("setCollectDelegate:")]
		TransfaceDataCollectDelegate CollectDelegate { set; }

		// @property (nonatomic, retain) NSWindow * connectWindow;
		[Export ("connectWindow")]
		NSWindow ConnectWindow { get; }

		// @property (assign) TransfaceDelegate* delegate;
		[Export ("setDelegate:")]
		TransfaceDelegate Delegate { set; }

		// @property (assign) NSWindow* feedbackWindow;
		[Export ("feedbackWindow")]
		NSWindow FeedbackWindow { get; }

		// @property (nonatomic, retain) NSWindow * InstallDeamonWindow;
		[Export ("InstallDeamonWindow")]
		NSWindow InstallDeamonWindow { get; }

		// @property (nonatomic, readonly) NSWindow * iOSRecommendationWindow;
		[Export ("iOSRecommendationWindow")]
		NSWindow iOSRecommendationWindow { get; }

		// @property (nonatomic, retain) NSWindow * LGPTPWindow;
		[Export ("LGPTPWindow")]
		NSWindow LGPTPWindow { get; }

		// @property (nonatomic, retain) NSWindow * transferWindow;
		[Export ("transferWindow")]
		NSWindow TransferWindow { get; }

		// @property (nonatomic,readonly,retain) NSWindow * trialLimitWindow;
		[Export ("trialLimitWindow")]
		NSWindow TrialLimitWindow { get; }

		// @property (nonatomic, readonly) NSWindow * USBDebugTipWindow;
		[Export ("USBDebugTipWindow")]
		NSWindow USBDebugTipWindow { get; }
	}
}
