/*
 * Device error that carries its code as HResult; the one-argument form builds its message by
 * formatting the code into a resource string.
 */
using System;

namespace Contacts
{
    class MobileDeviceException : Exception
    {
        internal MobileDeviceException(int errorCode)
            : base(string.Format(ResStringTable.MobileDeviceErrorFormat, errorCode))
        {
            HResult = errorCode;
        }

        internal MobileDeviceException(int errorCode, string message)
            : base(message)
        {
            HResult = errorCode;
        }
    }
}
