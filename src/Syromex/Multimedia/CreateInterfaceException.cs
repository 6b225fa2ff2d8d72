using System;
using System.Runtime.InteropServices;

namespace Syromex.Multimedia
{
    /// <summary>
    /// Thrown when an engine object cannot be created; ErrorCode holds the factory's HRESULT.
    /// </summary>
    public class CreateInterfaceException : COMException
    {
        public CreateInterfaceException(string message, int hr)
            : base(message, hr)
        {
        }

        public CreateInterfaceException(Guid clsid, int hr)
            : this(string.Format("Create Interface Object {0} Failed!", clsid.ToString("B")), hr)
        {
        }
    }

    internal static class CommonRes
    {
        internal const string CreateFilterBuilderFail = "Create Interface Object of the filter builder Failed!";
    }
}
