using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device
{
    /// <summary>
    /// 규칙을 나타내는 인터페이스 입니다.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("94D4A8CF-B806-4FBD-89F6-DADCC1D92D4C")]
    [ComVisible(true)]
    public interface IAsyncTask : IAsyncResult, IAsyncTaskEvents, ISyncTaskEvents, IDisposable
    {
        /// <summary>
        /// 작업 이름 입니다.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// 태스크의 현재 상태를 나타냅니다. 오류가 발생 한 후에도 작업이 진행 될 수 있으며.
        /// 중간에 작업 해당 상태의 길이는 측정할 경우 보장되지 않습니다.
        /// </summary>
        AsyncTaskState State { get; }

        /// <summary>
        /// 성공 적으로 마쳤는지 확인합니다.
        /// </summary>
        bool IsSuccessCompleted { get; }

        /// <summary>
        /// 작업이 완료되지 않았다면, <see cref="State"/>이 <see cref="AsyncTaskState.Completed"/>이 아닌 상태를 말립니다.
        /// </summary>
        bool CanContinue { get; }

        /// <summary>
        /// 작업이 강제로 종료 되었는지 확인합니다.
        /// </summary>
        bool IsCancelled { get; }

        /// <summary>
        /// 대기 하고 있거나, 실행 완료 될 작업을 요청하여만 중지 시킵니다.
        /// </summary>
        void Cancel();

        /// <summary>
        /// 태스크 모든 스레드가 종료될 때 까지 대기 합니다.
        /// </summary>
        /// <returns>true = 성공, false = 실패</returns>
        bool WaitDone();

        /// <summary>
        /// 지정된 시간까지 대기합니다.
        /// </summary>
        /// <param name="millisecondsTimeout">밀리세컨드 단위로 대기할 시간입니다.</param>
        /// <returns>제한 시간 도과 여부를 반환합니다.</returns>
        bool WaitDone(int millisecondsTimeout);

        /// <summary>
        /// 지정된 시간까지 대기한 후 결과를 반환합니다.
        /// </summary>
        /// <param name="millisecondsTimeout">대기 시간 ( Infinite = 무한 대기 ) 밀리세컨드(mS)</param>
        /// <returns><see cref="IAsyncTaskCompletedEventArgs"/> 의 결과 개체</returns>
        IAsyncTaskCompletedEventArgs WaitResult(int millisecondsTimeout);
    }

  public static class IAsyncTaskHelper {
    /// <summary>
    /// Blocks for up to millisecondsTimeout through WaitResult and returns the Result of its
    /// completion arguments.
    /// </summary>
    public static object WaitResultValue(this IAsyncTask This, int millisecondsTimeout) {
      IAsyncTaskCompletedEventArgs res = This.WaitResult(millisecondsTimeout);
      return res.Result;
    }

    /// <summary>
    /// Same wait, but returns the error code from the completion arguments.
    /// </summary>
    public static int WaitResultErrorCode(this IAsyncTask This, int millisecondsTimeout) {
      IAsyncTaskCompletedEventArgs res = This.WaitResult(millisecondsTimeout);
      return res.ErrorCode;
    }
  }
}
