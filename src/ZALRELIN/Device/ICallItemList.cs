/*
 * Declares the call log collection: Add takes the number, time, duration and call type that
 * ICallItem then exposes as read-only.
 */
using System;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface ICallItemList : ICollection<ICallItem>, IMobileListSync
    {
        ICallItem Add(string number, DateTime time, TimeSpan duration, CallType calltype);

        void RemoveAt(int index);

        ICallItem Find(int id);

        ICallItem this[int index] { get; }
    }
}
