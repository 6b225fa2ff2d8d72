using MonoMac.AppKit;

namespace MobileTrans
{
	/// <summary>
	/// The program's start: Cocoa's application with the program's delegate, then its main loop until the
	/// application terminates.
	/// </summary>
	static class MainClass
	{
		static void Main (string [] args)
		{
			NSApplication.Init ();
			NSApplication.SharedApplication.Delegate = new AppDelegate ();
			NSApplication.Main (args);
		}
	}
}
