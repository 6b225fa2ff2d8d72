/*
 * Contract for a disposable call-log database: check that it exists, count and list calls, write a
 * call item with a country code, clear all calls, and commit pending changes.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace Syromex.IOSDatabase.Calllogs
{
    public interface ICallLogDB : IDisposable
    {
        bool Exists { get; }
        int GetCallCount();
        IList<BaseCalllogRecord> GetItems();
        int UpdateCallItem(ZALRELIN.Device.ICallItem item, string countryCode);
        int ClearAll();
        void Commit();
    }
}
