// Stand-in for MonoMac.AppKit.NSWorkspace (and Foundation's NSUrl): opening an address in the user's
// browser is the Mac's; here it prints the address it was asked to open.
using System;
using MonoMac.Foundation;

namespace MonoMac.Foundation
{
	public class NSUrl : NSObject
	{
		readonly string address;

		public NSUrl (string urlString)
		{
			address = urlString;
		}

		public override string ToString ()
		{
			return address;
		}
	}
}

namespace MonoMac.AppKit
{
	public class NSWorkspace : NSObject
	{
		static readonly NSWorkspace shared = new NSWorkspace ();

		public static NSWorkspace SharedWorkspace {
			get { return shared; }
		}

		public bool OpenUrl (NSUrl url)
		{
			Console.WriteLine ("NSWorkspace: openURL: {0}", url);
			return true;
		}
	}
}
