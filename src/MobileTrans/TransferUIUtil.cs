/*
 * Shows windows as sheets on a shared document window and waits for their result, through one
 * process-wide instance. ShowWindowSheetForrespond begins the sheet and runs a modal loop on
 * DocWindow. SheetWindowDidEnd records the code and stops that loop, and ShowModalWindow routes
 * the whole sequence through the main thread.
 */
using System;

using MonoMac.Foundation;
using MonoMac.ObjCRuntime;
using MonoMac.AppKit;

namespace MobileTrans
{
	public class TransferUIUtil : NSObject
	{
		private TransferUIUtil ()
		{
		}
		
		static volatile TransferUIUtil _instance = null;
		static readonly object lockHelper = new Object();
		public static TransferUIUtil SharedInstance()
		{
			// Double-checked locking; the volatile field lets the outer check see a fully built
			// instance.
			if(_instance == null){
				lock(lockHelper){
					if(_instance == null)
					{
						_instance = new TransferUIUtil();
					}
				}
			}
			return _instance;
		}
		
		public NSWindow DocWindow{ get; set;}
		
		public int ShowModalWindow(NSWindow window)
		{
			int result = 0;
			lock (this)
			{
				// InvokeOnMainThread waits for the block, so result holds the sheet's code on
				// return. If the current modal window already has an attached sheet, nothing is
				// shown and 0 is returned.
				InvokeOnMainThread (() => {
					NSWindow modalWindow = NSApplication.SharedApplication.ModalWindow;
					if (modalWindow == null || modalWindow.AttachedSheet == null)
					{
						result = ShowWindowSheetForrespond (window);
					}
				});
			}
			return result;
		}
		
		[Export("ShowWindowSelector:")]
		public void ShowWindowSelector(NSObject window){
			if (DocWindow == null)
				return;
			NSWindow sheet = window as NSWindow;
			NSApplication.SharedApplication.BeginSheet (sheet, DocWindow);
		}
		
		public int ShowModalWindowSelector(NSObject window){
			NSWindow modalWindow = window as NSWindow;
			return NSApplication.SharedApplication.RunModalForWindow (modalWindow);
		}
		
		int sheetRetCode;
		[Export("ShowWindowSheetForrespond:")]
		public int ShowWindowSheetForrespond(NSObject window){
			if (DocWindow == null)
				return 0;
			sheetRetCode = 0;
			NSWindow sheet = window as NSWindow;
			NSApplication.SharedApplication.BeginSheet (sheet, 
			                                            DocWindow,
			                                            this,
			                                            new Selector ("sheetDidEnd:returnCode:contextInfo:"),
			                                            IntPtr.Zero);
			// The loop on DocWindow ends when SheetWindowDidEnd calls StopModalWithCode, so
			// sheetRetCode is already set when it is returned.
			NSApplication.SharedApplication.RunModalForWindow (DocWindow);
			return sheetRetCode;
		}
		
		[Export("sheetDidEnd:returnCode:contextInfo:")]
		public void SheetWindowDidEnd (NSWindow sheet, int retCode, IntPtr contextInfo)
		{
			sheetRetCode = retCode;
			sheet.OrderOut (this);
			NSApplication.SharedApplication.StopModalWithCode (retCode);
		}
		
	}
}
