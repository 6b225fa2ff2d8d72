using System;
using ZALRELIN.Device.Android.Common.Apk.res.data;

namespace ZALRELIN.Device.Android.Common.Apk.res.decoder
{
    /// <summary>
    /// Turns the resource ids in a binary XML document's attributes into references by name
    /// ("@string/app_name"), looked up in the current package.
    /// </summary>
    public class ResAttrDecoder
    {
        private ResPackage currentPackage;

        public void setCurrentPackage(ResPackage package)
        {
            currentPackage = package;
        }

        /// <summary>
        /// Null when there is no current package or the id is not one of its entries.
        /// </summary>
        internal String DecodeReference(Int32 resourceId)
        {
            if (currentPackage == null)
                return null;
            ResResSpec spec = currentPackage.getResSpec(new ResID(resourceId));
            return spec == null ? null : "@" + spec.getFullName(currentPackage, false);
        }
    }
}
