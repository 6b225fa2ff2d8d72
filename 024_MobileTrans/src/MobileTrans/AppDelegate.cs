using MonoMac.Foundation;
using MonoMac.AppKit;
using MobileTrans.UI;

namespace MobileTrans
{
	/// <summary>
	/// The application's delegate. At launch it does the program's one-time setup, makes the native window
	/// layer, gives it the program's delegate and shows its window.
	/// </summary>
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		Transface transUI;

		public override void FinishedLaunching (NSObject notification)
		{
			TransUtils.RunOneInstance ();
			// With 024: ZalrelinConfig, CocoaBag.InitializeURLCoder and TimeZoneConvert.InitializeConverter here.
			transUI = TransfaceBinding.Create ();
			// With 024: a MainController, given transUI through InitializeComponent, and handed to the TransfaceHandler.
			transUI.Delegate = new TransfaceHandler ();
			transUI.ConnectWindow.MakeKeyAndOrderFront (this);
		}
	}
}
