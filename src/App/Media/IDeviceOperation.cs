/*
 * Declares one interface that bundles IAsyncResult, IDisposable, IRefreshable and several other
 * contracts into a single type, and adds three events.
 */
using System;
using System.Data.SQLite;

using ZALRELIN.Device;
using ZALRELIN.Common;

namespace App.Media
{
    //---------------------------------------------------------------------------
    /// <summary>
    /// 异步任务执行结果处理事件定义
    /// </summary>
    internal interface IDeviceOperation : IAsyncTask, IRefreshable,
                                                            ISyncCallback, IAsyncResult, IAsyncTaskEvents,
                                                            ISyncTaskEvents, IDisposable, IProgressReporter
    {
        /// <summary>
        /// All three events use the non-generic EventHandler, so handlers receive only the sender
        /// and an EventArgs.
        /// </summary>
        event EventHandler StatusChanged;
        event EventHandler Completed;
        event EventHandler Progress;
    }
}
