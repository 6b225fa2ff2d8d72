using MonoMac.Foundation;
using MobileTrans.UI;

namespace MobileTrans
{
	/// <summary>
	/// The object that Transface's Delegate is set to: the native window's buttons reach the program here.
	/// Each callback goes on to the MainController method that answers it, in TransfaceHandler.MainController.cs,
	/// which joins the build with MainController.
	/// </summary>
	[Register ("TransfaceHandler")]
	public partial class TransfaceHandler : TransfaceDelegate
	{
	}
}
