using System.IO;
using MonoMac.Foundation;
using MonoMac.AppKit;
using MobileTrans.UI;
using Product.Registration;
using ZALRELIN.Common;
using ZALRELIN.Configuration;
using ZALRELIN.Configuration.MT;

namespace MobileTrans
{
	/// <summary>
	/// The application's delegate. At launch it does the program's one-time setup, makes the native window
	/// layer, gives it the program's delegates and shows its window. It answers the program's registration
	/// questions and holds the register window.
	/// </summary>
	[Register ("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		Transface transUI;
		readonly RegisterHandler registration = new RegisterHandler ();
		RegisterCtl register;
		// Where the register and buy windows were last ordered front from.
		FunctionOrderFrontPlace registerPlace, buyPlace;

		public override void FinishedLaunching (NSObject notification)
		{
			TransUtils.RunOneInstance ();
			// The program's settings: the first config made is BaseConfig.Instance and ZalrelinConfig.AppConfig.
			new ZalrelinConfig (Path.Combine (BaseConfig.MyAppDataPath, "config.ini"));
			CocoaBag.InitializeURLCoder (new URLCoder ());
			TimeZoneConvert.InitializeConverter (new TimeZoneConverter ());
			transUI = TransfaceBinding.Create ();
			// The program's controller drives the window layer and answers its callbacks through the TransfaceHandler.
			var controller = new MainController ();
			controller.InitializeComponent (transUI);
			transUI.Delegate = new TransfaceHandler (controller);
			transUI.CollectDelegate = new TransfaceDataCollectHandler ();
			transUI.ConnectWindow.MakeKeyAndOrderFront (this);
		}

		public bool IsRegistered ()
		{
			return registration.IsRegistered ();
		}

		public string RegEmmail ()
		{
			return registration.RegEmail ();
		}

		public void SetRegisterPlace (FunctionOrderFrontPlace place)
		{
			registerPlace = place;
		}

		public void SetBuyPlace (FunctionOrderFrontPlace place)
		{
			buyPlace = place;
		}

		/// <summary>The register and about window, made when first shown, whose delegate answers from the registration store.</summary>
		public RegisterCtl Register {
			get {
				if (register == null)
					register = new RegisterCtl { Delegate = registration };
				return register;
			}
		}
	}
}
