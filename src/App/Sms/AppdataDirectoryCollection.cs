/*
 * Keeps the list of data directories for one app item and exposes it through
 * IAppdataDirectoryList. Each new entry shares the app item's file manager. Clear empties the
 * local list and also asks the device to clear the app's data.
 */
namespace App.Sms
{
    using System.Collections.Generic;
    using ZALRELIN.Device;
    using ZALRELIN.Device.Android.Protocols.Packets;

    internal class AppdataDirectoryCollection : DataItemList<AppdataDirectory, IAppdataDirectory>, IAppdataDirectoryList
    {
        #region 构造函数
        private AppItem mDevice;
        public AppdataDirectoryCollection(AppItem device)
        {
            mDevice = device;
        }
        #endregion
        #region IAppdataDirectoryList Members

        /// <summary>
        /// The local list is emptied at once, before the device request finishes, and nothing
        /// restores it if that request fails. The returned task reports the device result to
        /// completed.
        /// </summary>
        public IAsyncTask Clear(SyncCompletedHandler completed, object userState)
        {
            base.ListClear();
            return AppRequests.ClearAppData(mDevice.Context.Session, mDevice.PackageName, IQResponse, completed, userState);
        }

        /// <summary>
        /// Passed to ClearAppData as the IQ response callback. It ignores the response, so only
        /// completed learns the outcome.
        /// </summary>
        private void IQResponse(object sender, IQResponseEventArgs e)
        {
        }

        /// <summary>
        /// The new entry is added to the list and also returned, so the caller can use it through
        /// the interface.
        /// </summary>
        public IAppdataDirectory Add(string directory, StoreMedium storeMedium)
        {
            AppdataDirectory AppdataDirectory = new AppdataDirectory(mDevice.FileManager, storeMedium, directory);
            base.Add(AppdataDirectory);
            return AppdataDirectory;
        }

        bool IAppdataDirectoryList.Remove(IAppdataDirectory item)
        {
            return base.Remove(item);
        }

        void IAppdataDirectoryList.RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        IAppdataDirectory IAppdataDirectoryList.this[int index]
        {
            get { return base[index]; }
        }
        #endregion
    }
}
