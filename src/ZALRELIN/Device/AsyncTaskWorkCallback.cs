
namespace ZALRELIN.Device
{
    /// <summary>
    /// 실행과 종료를 진행 ( 실행은 Async 이지만 종료 이벤트는 동기를 보장한다 )
    /// 하여 주고 종료 결과에 의해 false로 리턴하면 전체가 작업을 중지 하는데 사용됩니다.
    /// 작업을 강제 종료 할 수는 없으며. 진행이 될 경우 진행 중인 다른 작업들을 강제 종료 됩니다.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="userState"></param>
    /// <returns>처리 중이면 false 를 중단 되어도 true를 처리 완료면 true를</returns>
    public delegate bool AsyncTaskWorkCallback(AsyncTask sender, object userState);
}
