
namespace ZALRELIN.Device
{
    /// <summary>
    /// 컴포넌트 진행상태를 알림
    /// </summary>
    /// <param name="sender">이벤트 발행자 <see cref="SynchronizationObject"/> 으로의 변환을 하여 Invoke 하여 동기하여 실행하십시오. 동기 실행이 아닐 경우 충돌이 발생 할 수 있습니다. 해당 개체로 등록된 이벤트 함수를 등록 할 수 있습니다. </param>
    /// <param name="e"></param>
    public delegate void CancelableProgressChangedEventHandler(object sender, CancelableProgressChangedEventArgs e);
}
