/*
 * Gives a backup device one app list and decides what must happen to that list before a save.
 * PrepareSave chooses by purpose. An add needs no preparation. A change loads the list unless it
 * is already marked done. A clear empties the list in place and finishes at once. Capabilities and
 * supported extensions are fixed values.
 */
using System;
using System.Text;
using ZALRELIN.Device;

namespace MobileSync
{
    internal class AppManager : IAppManager, IMobilePrepareSaveSync, IMediaCapacitability
    {
        private BackupMobileDevice device;
        private AppItemList appList;

        public AppManager(BackupMobileDevice device)
        {
            this.device = device;
            appList = new AppItemList(this);
        }

        /// <summary>
        /// Filled once, when the type is first used. SupportFileExtensions returns this same array
        /// instance, so a caller that writes into it changes what every later caller sees.
        /// </summary>
        private static readonly string[] SupportExtensions = new string[] { StringTable.GetString(16), StringTable.GetString(19), StringTable.GetString(26) };
        /// <summary>
        /// Empties the list without loading it first and then calls IncVersion. It finishes at once
        /// with a task that reports success.
        /// </summary>
        public IAsyncTask ClearAll(SyncCompletedHandler callback, object userState)
        {
            appList.ListClear();
            // The list is marked done, so a later PrepareSave for a change does not reload and
            // refill the cleared list.
            this.appList.SyncState = SyncState.Done;
            this.appList.IncVersion();
            return new DummyAsyncTask(true, callback, userState);
        }

        /// <summary>
        /// For example, a change on a list already synced or cleared (state Done) completes at
        /// once, while a change on a list in any other state runs appList.Load, which reports
        /// through the same completed handler. Any other purpose throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public IAsyncTask PrepareSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            switch (purpose)
            {
                case PurposeOfPrepareSave.Add:
                    return new DummyAsyncTask(true, completed, userState);

                case PurposeOfPrepareSave.Change:
                    if (this.appList.SyncState == SyncState.Done)
                    {
                        return new DummyAsyncTask(true, completed, userState);
                    }

                    return appList.Load(completed, userState);

                case PurposeOfPrepareSave.Clear:
                    return ClearAll(completed, userState);

                default:
                    throw new ArgumentOutOfRangeException(StringTable.GetString(1));
            }
        }

        public IAsyncTask CheckSave(PurposeOfPrepareSave purpose, SyncCompletedHandler completed, object userState)
        {
            return null;
             
        }
        #region IMobileDevice Members

        public BackupMobileDevice Device
        {
            get
            {
                return device;
            }
        }

        public IAppItemList Applications
        {
            get
            {
                return appList;
            }
        }
        public bool IsAllowUnMarketInstall
        {
            get { return true; }
        }

        public string[] SupportFileExtensions
        {
            get { return SupportExtensions; }
        }

        public IEncodeParams EncodeParams
        {
            get { return null; }
        }
        #endregion

        #region IMediaCapacitability Members

        public MediaCapacitability Capacitabilities
        {
            get {return MediaCapacitability.ReadWrite|MediaCapacitability.PhysicalDelete;}
        }

        #endregion
    }
}
