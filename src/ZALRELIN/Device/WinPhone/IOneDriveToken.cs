/*
 * Declares a settable token string that device objects accept before initialization.
 */
using ContactSync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALRELIN.Device.WinPhone;

namespace ZALRELIN.Device.WinPhone
{
	public interface IOneDriveToken
	{
		string Token { get; set; }
	}
}
