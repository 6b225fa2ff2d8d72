using System;

namespace Contacts
{
	/// <summary>
	/// The Contacts namespace's string resources: its messages and the name of the connectivity suite's main
	/// program. Their resource is not part of this source, so no entry can be read.
	/// </summary>
	internal static class ResStringTable
	{
		private static string Get(string name)
		{
			throw new NotSupportedException("The string resources of the Symbian part are not part of this source (" + name + ").");
		}

		internal static string InvalidDeviceState
		{
			get { return Get("InvalidDeviceState"); }
		}

		internal static string DetectingDevice
		{
			get { return Get("DetectingDevice"); }
		}

		internal static string LoadingDeviceInformation
		{
			get { return Get("LoadingDeviceInformation"); }
		}

		internal static string MobileDeviceErrorFormat
		{
			get { return Get("MobileDeviceErrorFormat"); }
		}

		internal static string SymbianMainBinary
		{
			get { return Get("SymbianMainBinary"); }
		}

		internal static string DllNotFound
		{
			get { return Get("DllNotFound"); }
		}
	}

	/// <summary>
	/// Decodes the Contacts namespace's encoded embedded resource, the hidden string table that StringTable reads.
	/// Its codec and resource are not part of this source, so nothing can be decoded.
	/// </summary>
	internal static class StreamHelper
	{
		internal static byte[] DecryptStream(long key, System.IO.Stream stream)
		{
			throw new NotSupportedException("The hidden string table is not part of this source.");
		}
	}
}
