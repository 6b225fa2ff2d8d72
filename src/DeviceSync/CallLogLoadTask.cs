/*
 * A background task that rebuilds a call manager's call log store from the device's database. It
 * empties the store, reads records through CallLogReader for the given workspace and version,
 * wraps each record in a CallLogItem, and marks the store LOADED.
 */
using ZALRELIN.Device;
using ZALRELIN.Common;

namespace DeviceSync
{
    using ZALRELIN.Device.BlackBerry;

    class CallLogLoadTask : AsyncTask
    {
        private CallManager m_Manager;
        private string m_Workspace;
        private VersionKind m_Version;

        public CallLogLoadTask(CallManager manager, string workspace, VersionKind version, SyncCompletedHandler callback, object userState)
            : base(callback, userState)
        {
            m_Manager = manager;
            m_Workspace = workspace;
            m_Version = version;
        }

        protected override bool OnWork(object workUserState)
        {
            // Clearing first means a reload replaces the entries rather than appending to them.
            m_Manager.CallLogStore.ListClear();

            CallLogReader dbHelper = new CallLogReader(m_Version, m_Workspace);
            foreach (var calllog in dbHelper.ReadCallLogs())
            {
                CallLogItem item = new CallLogItem(m_Manager);
                item.Record = calllog;

                m_Manager.CallLogStore.Add(item);
                // Each item's changes are accepted right after it is added to the store.
                item.AcceptChanges();
            }

            m_Manager.CallLogStore.SyncState = SyncState.LOADED;

            // A missing database or a failed query only makes ReadCallLogs return an empty or
            // shorter list. The task still reports true and the store is still LOADED.
            return true;
        }
    } // end class

} // end namespace
