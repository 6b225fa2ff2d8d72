using DORLAVIO.Zip;
using System;
namespace ApkDecoder
{
    public class IW
    {
        /// <summary>
        /// Static, so it is shared by all instances. It is forwarded as keepBroken to the table
        /// reader.
        /// </summary>
        public static bool l;
        /// <summary>
        /// Any failure, including "no target package", is rethrown as FW "initialize error" with
        /// the cause kept.
        /// </summary>
        public PW I(System.IO.Stream I)
        {
            PW table = new PW();
            try
            {
                MW package = this.I(I, table);
            }
            catch (Exception ex)
            {
                throw new FW("initialize error", ex);
            }
            return table;
        }
        /// <summary>
        /// One package is taken as is. With two, the second is taken only when the first is named
        /// "android"; for example [android, com.example] gives com.example. Any other count throws
        /// FW.
        /// </summary>
        public MW I(System.IO.Stream I, PW Z)
        {
            MW[] packages = ReadPackages(I, Z, l);
            MW target = null;
            switch (packages.Length)
            {
                case 1:
                    target = packages[0];
                    break;
                case 2:
                    if (packages[0].a_.Equals("android"))
                    {
                        target = packages[1];
                    }
                    break;
            }
            if (target == null)
            {
                throw new FW("cannot find target package in resources.arsc. Change another taskflow");
            }
            Z.Z(target, true);
            return target;
        }
        private MW[] ReadPackages(System.IO.Stream input, PW table, bool keepBroken)
        {
            AX.ZW reader = AX.I(input, false, keepBroken, table);
            return reader.I();
        }
    }
}
