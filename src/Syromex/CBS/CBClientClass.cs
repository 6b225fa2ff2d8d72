/*
 * Two int-backed enums: the kinds of registration check, and their outcomes, which reach callers
 * as the first argument of RegCheckCallBack.
 */
namespace Syromex.CBS
{
        //注册验证类型
        public enum RegCheckType : int
        {
                //启动时验证
                CheckOnStart,
                //注册时验证
                CheckOnRegister,
                //持续验证
                Checkcontinually
                
        }

        //注册验证结果
        public enum RegCheckResult : int
        {
                OK,                     //通过验证
                Warning,                //取消程序启动或注册过程
                Error,                  //注册码验证错误
                /// <summary>
                /// By declaration order, Quit is 3 and Refund is 4.
                /// </summary>
                Quit,
                Refund
        }
}
