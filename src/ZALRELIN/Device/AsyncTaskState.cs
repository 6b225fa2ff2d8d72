using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 태스크의 작업 상태 입니다.
    /// </summary>
    [ComVisible(true)]
    public enum AsyncTaskState
    {
        /// <summary>
        /// Default value before the task is set up.
        /// </summary>
        None = 0,
        /// <summary>
        /// 작업 전
        /// </summary>
        Waiting,
        /// <summary>
        /// 작업 시작 간
        /// </summary>
        Starting,
        /// <summary>
        /// 작업 중
        /// </summary>
        Working,
        /// <summary>
        /// 작업 종료된 상태 입니다.
        /// </summary>
        Completed,        
        /// <summary>
        /// 사용 종료 되었습니다.
        /// </summary>
        End
    };
}
