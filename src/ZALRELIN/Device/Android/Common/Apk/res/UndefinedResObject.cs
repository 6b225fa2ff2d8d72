using System;
namespace ZALRELIN.Device.Android.Common.Apk.res
{
    /// <summary>
    /// Subtype of AndrolibException thrown by the type lookup in ResPackage and the entry lookup in ResType.
    /// </summary>
    public class UndefinedResObject : AndrolibException
    {
        public UndefinedResObject(string message, Exception innerException) : base(message, innerException)
        {
        }
        public UndefinedResObject(string message) : base(message)
        {
        }
        public UndefinedResObject()
        {
        }
    }
}
