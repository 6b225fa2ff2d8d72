namespace ZALRELIN.Common.Res
{
    /// <summary>
    /// LogCollector's messages.
    /// </summary>
    internal static class Resources
    {
        internal const string LogCollectLogPath = "LogCollector log path: ";
        internal const string LogCollectSetStepInfo = "Step {0}: status {1}, {2}";
        internal const string LogCollectStepBegin = "Step {0} begins: status {1}, {2}";
        internal const string LogCollectStepEnd = "Step {0} ends: status {1}, {2}";
    }
}
