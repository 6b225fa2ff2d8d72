/*
 * Declares a call log entry; every property declared here is get-only, including the number,
 * timing, call type, contact link and read flag.
 */
using System;

namespace ZALRELIN.Device
{
    public interface ICallItem : IDataItem, IRWIntIdKeyDataItem, IMobileItemSync
    {
        string Number { get; }

        DateTime Time { get; }

        TimeSpan Duration { get; }

        CallType CallType { get; }

        /// <summary>
        /// ContactId is an int here, while IMsgItem stores its contact id as a string.
        /// </summary>
        int ContactId { get; }

        bool Read { get; }

        string ContactName { get; }
    }
}
