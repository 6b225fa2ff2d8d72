/*
 * Builds a device object from a token string, and exchanges an authorization code for an access
 * token over HTTP. The request address is formed once, from resource strings, when the static
 * fields initialize.
 */
using System;
using System.Net;
using ContactSync;
using Newtonsoft.Json.Linq;

namespace ZALRELIN.Device.WinPhone
{
	public class WinphoneManager
	{
		public IMobileDevice CreatDeviceByToken(string strToken)
		{
			// A null or empty token yields null and no device is created.
			if (string.IsNullOrEmpty(strToken))
			{
				return null;
			}
			MtpDevice mtpDevice = new MtpDevice();
			IOneDriveToken oneDriveToken = mtpDevice;
			// The token is assigned before initDevice runs, so it is already in place during
			// initialization.
			oneDriveToken.Token = strToken;
			mtpDevice.initDevice();
			return mtpDevice;
		}
		public static string getAcessToken(string authCode)
		{
			string address = WinphoneManager.AUTH_TOKEN_URI + authCode;
			WebClient webClient = new WebClient();
			string response;
			// Any download or JSON parse failure returns an empty string instead of throwing.
			try
			{
				response = webClient.DownloadString(new Uri(address));
				JObject jobject = JObject.Parse(response);
				return (string)jobject[StringResources.GetString(4973)];
			}
			catch
			{
				return string.Empty;
			}
		}
		private static string CLIENT_ID = StringResources.GetString(4998);
		private static string SECRET_CODE = StringResources.GetString(5031);
		/// <summary>
		/// Static initializers run in textual order, so CLIENT_ID and SECRET_CODE are already set
		/// here.
		/// </summary>
		private static string AUTH_TOKEN_URI = string.Format(StringResources.GetString(5096), CLIENT_ID, SECRET_CODE);
		private static string AUTH_HEADER = string.Format(StringResources.GetString(5426), CLIENT_ID);
		private static string DEVICE_SERIAL_NUMBER = StringResources.GetString(305);
	}
}
