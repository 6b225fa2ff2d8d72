using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Android.Common.Apk.res.data
{
    /// <summary>
    /// The packages read from one resources.arsc.
    /// </summary>
    public class ResTable
    {
        private List<ResPackage> mainPackages = new List<ResPackage>();

        /// <summary>
        /// Only main packages are listed; nothing reads the others.
        /// </summary>
        public void addPackage(ResPackage package, Boolean main)
        {
            if (main)
                mainPackages.Add(package);
        }

        public List<ResPackage> listMainPackages()
        {
            return mainPackages;
        }
    }
}
