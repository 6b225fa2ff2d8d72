/*
 * Exceptions for device-side failures that carry an HResult alongside the message. The base type
 * takes any code. Each subclass fixes the code to one ErrorCode value for get-info, set-info or
 * connect failures, read when the exception is constructed.
 */
using System;

namespace ZALRELIN.Device.Symbian
{
    public class SymbianException : Exception
    {
        public SymbianException(int result, string err)
            : base(err)
        {
            HResult = result;
        }
    }

    public class SymbianGetInfoException : SymbianException
    {
        public SymbianGetInfoException(string err)
            : base(ZALRELIN.Device.Symbian.ErrorCode.Get_Info_From_Device_Failed, err)
        {

        }
    }

    public class SymbianSetInfoToDeviceException : SymbianException
    {
        public SymbianSetInfoToDeviceException(string err)
            : base(ZALRELIN.Device.Symbian.ErrorCode.Set_Info_To_Device_Failed, err)
        {

        }
    }

    public class SymbianConnectDeviceException : SymbianException
    {
        public SymbianConnectDeviceException(string err)
            : base(ZALRELIN.Device.Symbian.ErrorCode.Connect_Device_Failed, err)
        {

        }
    }
}
