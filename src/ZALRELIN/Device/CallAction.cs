/*
 * Phone call actions: incoming call, hang up, answering.
 */
namespace ZALRELIN.Device
{
    /// <summary>
    /// 呼叫动作。
    /// </summary>
    public enum CallAction
    {
        CallIn,
        Hangup,
        Answering
    }
}
