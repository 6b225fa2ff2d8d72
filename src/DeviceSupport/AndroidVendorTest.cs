/*
 * Declares the delegate shapes used for USB arrival and removal notices and for native iterator
 * and service-notification callbacks. It also holds a helper that picks a fixed command byte
 * sequence according to the vendor id it is given.
 */
using System;
using ZALRELIN.Device.Interop;

namespace DeviceSupport
{
    delegate void UsbArrivalHandler(DeviceRegistry.DeviceEntry usbInfo, bool isArrival);
    delegate void DeviceIteratorCallback(IntPtr refcon, IntPtr iterator);
    delegate void ServiceNotifyCallback(IntPtr refcon, IntPtr service, uint messageType, IntPtr messageArgument);

    internal static class AndroidVendorHelper
    {
        public static bool HasVendorMatch(int vendorId, string usbPath)
        {
            bool result = false;
            byte[] cmdBuffer = null;
            // The int is cast to the vendor enum; an id with no matching case leaves cmdBuffer
            // null and result unchanged.
            switch ((AndroidVenderIds)vendorId)
            {
                case AndroidVenderIds.HUAWEI:
                    cmdBuffer = new byte[] { 0x11, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
                    break;
                case AndroidVenderIds.ZTE:
                    cmdBuffer = new byte[] { 0x85, 0x01, 0x01, 0x01, 0x18, 0x01, 0x01, 0x01, 0x01, 0x01 };
                    break;
                case AndroidVenderIds.Lenovo:
                    cmdBuffer = new byte[] { 0x06, 0xF5, 0x04, 0x02, 0x52, 0x70 };
                    break;
            }
            return result;
        }
    }
}
