/*
 * Exception for an invalid device state, carrying a fixed resource message.
 */
using System;

namespace Contacts
{
    class DeviceStateException : Exception
    {
        internal DeviceStateException()
            : base(ResStringTable.InvalidDeviceState)
        {
        }
    }
}
