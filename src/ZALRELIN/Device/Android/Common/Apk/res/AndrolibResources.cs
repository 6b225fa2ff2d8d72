using System;
using ZALRELIN.Device.Android.Common.Apk.res.data;
using ZALRELIN.Device.Android.Common.Apk.res.decoder;
namespace ZALRELIN.Device.Android.Common.Apk.res
{
    public class AndrolibResources
    {
        /// <summary>
        /// Static, so it is shared by all instances. It is forwarded as keepBroken to the table
        /// reader.
        /// </summary>
        public static bool keepBroken;
        /// <summary>
        /// Any failure, including "no target package", is rethrown as AndrolibException
        /// "initialize error" with the cause kept.
        /// </summary>
        public ResTable GetResTable(System.IO.Stream input)
        {
            ResTable table = new ResTable();
            try
            {
                ResPackage package = this.LoadMainPackage(input, table);
            }
            catch (Exception ex)
            {
                throw new AndrolibException("initialize error", ex);
            }
            return table;
        }
        /// <summary>
        /// One package is taken as is. With two, the second is taken only when the first is named
        /// "android"; for example [android, com.example] gives com.example. Any other count throws
        /// AndrolibException.
        /// </summary>
        public ResPackage LoadMainPackage(System.IO.Stream input, ResTable table)
        {
            ResPackage[] packages = ReadPackages(input, table, keepBroken);
            ResPackage target = null;
            switch (packages.Length)
            {
                case 1:
                    target = packages[0];
                    break;
                case 2:
                    if (packages[0].Name.Equals("android"))
                    {
                        target = packages[1];
                    }
                    break;
            }
            if (target == null)
            {
                throw new AndrolibException("cannot find target package in resources.arsc. Change another taskflow");
            }
            table.addPackage(target, true);
            return target;
        }
        private ResPackage[] ReadPackages(System.IO.Stream input, ResTable table, bool keepBroken)
        {
            return ARSCDecoder.Decode(input, table, keepBroken);
        }
    }
}
