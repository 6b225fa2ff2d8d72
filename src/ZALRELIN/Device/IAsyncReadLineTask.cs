
namespace ZALRELIN.Device
{
    /// <summary>
    /// 출력 스트림을 읽는 기능을 가진 태스크 인터페이스 입니다.
    /// </summary>
    public interface IAsyncReadLineTask : IAsyncTask
    {
        /// <summary>
        /// Whether a NewOutputLine handler was ever attached.
        /// </summary>
        bool HandledOutput { get; }

        /// <summary>
        /// 출력 스트림을 읽었을 때 발행 됩니다.
        /// </summary>
        event AsyncTaskReadLineEventHandler NewOutputLine;
    }
}
