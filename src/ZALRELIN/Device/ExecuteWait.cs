using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
    /// <summary>
    /// How long a run waits before it returns.
    /// </summary>
    [ComVisible(true)] 
    public enum ExecuteWait
    {
        /// <summary>
        /// 특별히 대기하지 않습니다.
        /// </summary>
        None = 0,

        /// <summary>
        /// 작업을 완료 하고 대기 상태로 돌아 갔을 때 종료 합니다.
        /// </summary>
        UntilIdle = 1,
        /// <summary>
        /// 프로세스가 끝났을 때 완전히 종료 합니다.
        /// </summary>
        UntilTerminated = 2,
    }

}
