/*
 * Bit flags selecting which log levels to collect. Default is Trace|Error (17), All is 31.
 */
using System;

namespace ZALRELIN.UI.DataCollectUtil
{
    [Flags()]
    public enum CollectLogLevel : int
    {
        None = 0,
        Trace = 1,
        Debug = 2,
        Info = 4,
        Warn = 8,
        Error = 16,
        Default = Trace | Error,
        All = Trace | Debug | Info | Warn | Error
    }
}
