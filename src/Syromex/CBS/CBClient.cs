using System.Runtime.InteropServices;

namespace Syromex.CBS
{
        //回调函数类型
        public delegate void RegCheckCallBack(RegCheckResult CheckResult,[MarshalAs(UnmanagedType.LPWStr)] string Message);               

}
