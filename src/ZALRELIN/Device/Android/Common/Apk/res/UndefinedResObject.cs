using System;
namespace ZALRELIN.Device.Android.Common.Apk.res
{
    /// <summary>
    /// Subtype of AndrolibException thrown by the type lookup in ResPackage and the entry lookup in ResType.
    /// </summary>
    public class UndefinedResObject : AndrolibException
    {
        public UndefinedResObject(string I, Exception Z) : base(I, Z)
        {
        }
        public UndefinedResObject(string I) : base(I)
        {
        }
        public UndefinedResObject()
        {
        }
    }
}
