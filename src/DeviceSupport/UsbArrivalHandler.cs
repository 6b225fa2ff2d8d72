/*
 * Callback signature for device connect and disconnect notifications, marshalled with Cdecl.
 */
using System.Runtime.InteropServices;
using ZALRELIN.Serialization;
namespace DeviceSupport
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void UsbArrivalHandler(DeviceRegistry.DeviceEntry iPhone, bool connected);
}
