using MonoMac.Foundation;
using Product.Registration;
using Product.Registration.Manager;

namespace MobileTrans
{
	/// <summary>
	/// The object that the register window's (RegisterCtl's) Delegate is set to, and that the program asks
	/// whether it is registered: each answer comes from the product's registration store, IMRegisterMgr.
	/// </summary>
	[Register ("RegisterHandler")]
	public class RegisterHandler : RegisterCtlDelegate
	{
		readonly IMRegisterMgr manager = new IMRegisterMgr ();

		public override bool IsRegistered ()
		{
			return manager.IsRegistered ();
		}

		public override string RegEmail ()
		{
			return manager.RegEmail ();
		}

		public override string RegSN ()
		{
			return manager.RegSN ();
		}

		public override int RemainDays ()
		{
			return manager.RemainDays ();
		}

		public override bool RegisterEmail (string email, string sn)
		{
			return manager.RegisterEmail (email, sn);
		}
	}
}
