using System;
namespace ZALRELIN.Device.Android.Common.Apk.res
{
    /// <summary>
    /// Base error for resource table decoding; AndrolibResources wraps any read failure in it.
    /// </summary>
    public class AndrolibException : Exception
    {
        public AndrolibException()
        {
        }
        public AndrolibException(string message) : base(message)
        {
        }
        public AndrolibException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
