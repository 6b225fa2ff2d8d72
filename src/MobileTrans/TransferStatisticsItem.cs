/*
 * Tracks one category of transferable device data, its item count and load state, and tells
 * listeners when the count is ready. A subclass supplies its capability and manager. LoadStat
 * binds the device, then LoadSourceStat either uses cached statistics at once or starts a task
 * whose completion runs OnLoadStatInner, OnLoadStat and OnStatLoad. The state moves from None to
 * Loading to Loaded, and OnFinishedLoad raises the loaded event only in Loaded. Task step events
 * are moved to the main thread so that password prompts and alerts can use the UI.
 */
using System;

using MonoMac.AppKit;
using MonoMac.Foundation;
using ZALRELIN.Device;

namespace MobileTrans
{
    /// <summary>
    /// Carries a media database error code for a destination device, plus a flag saying whether to
    /// show the error form. CheckMediaDBError raises it through dbErrored.
    /// </summary>
    public class iTunesDBErrorEventArgs : EventArgs
    {
        private IMobileDevice destDevice;
        private int errorCode;
        private bool showErrorForm;

        public iTunesDBErrorEventArgs(IMobileDevice dstDevice, int error, bool showForm)
        {
            this.destDevice = dstDevice;
            this.errorCode = error;
            this.showErrorForm = showForm;
        }

        public IMobileDevice DestDevice
        {
            get
            {
                return destDevice;
            }            
        }

        public int ErrorCode
        {
            get
            {
                return errorCode;
            }            
        }

        public bool ShowErrorForm
        {
            get
            {
                return showErrorForm;
            }
        }
    }
    public class TransferStatisticsItem : NSObject
	{ 
		private string title;
		private int totalCount;
		private UpdateState itemUpdateState;
        protected IMobileDevice device;
        /// <summary>
        /// Holds the task started by the latest load so that CancelTask can stop it.
        /// OnForceLoadStatInner points it at its inner task while it waits.
        /// </summary>
        protected IAsyncTask loadTask;
        protected string errorText;
        /// <summary>
        /// A nonzero iOSMediaDBError marks a recorded media database error. The Showed flag keeps
        /// CheckMediaDBError from raising the event more than once.
        /// </summary>
        protected bool iOSMediaDBErrorShowed;
        protected int iOSMediaDBError;

        private DeviceCapacitabilities capacitabilities;
        public DeviceCapacitabilities Capacitabilities
        {
            get
            {
                // Read lazily from the device: while the cached value is None it is refetched on
                // each get. Reset sets None, so the next read picks up the current device's
                // capabilities.
                if (capacitabilities == DeviceCapacitabilities.None &&
                    device != null)
                {
                    capacitabilities = device.Capacitabilities;
                }
                return capacitabilities;
            }
            set
            {
                capacitabilities = value;
            }
        }


        protected MobileTrans.UI.Transface transUI = null;

        public TransferStatisticsItem(MobileTrans.UI.Transface transUI)
		{
            this.transUI = transUI;
			Reset ();
		}
		
		public void CancelTask(){
			IAsyncTask task = loadTask;
			if (task != null) {
				// task is checked, but loadTask is dereferenced again; another thread clearing
				// loadTask in between would throw here.
				loadTask.Cancel ();
				loadTask = null;
			}
		}
		
		public void Reset(){
			CancelTask ();
			TotalCount = 0;
			// Set by field rather than through ItemUpdateState, so resetting raises no loaded
			// event.
			itemUpdateState = UpdateState.None;
            SaveChecked = true;
            Capacitabilities = DeviceCapacitabilities.None;
		}

        public virtual void ReacquireTotalCount()
        {
 
        }

		#region Public methods
        public virtual DeviceCapacitabilities ItemCapacity
        {
            get
            {
                return DeviceCapacitabilities.None;
            }
        }

        public virtual IMobileReadSync ItemManager
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Devices are compared by reference. The same device keeps its count, error text and
        /// state, so a repeated call keeps a finished load. A new device clears them, with the
        /// state set by field and no event.
        /// </summary>
        public virtual void LoadStat(IMobileDevice sourceDevice, bool forceReload)
        {
            Console.WriteLine("LoadStat ...  ");
            if (sourceDevice != device)
            {
                TotalCount = 0;
                errorText = null;
                device = sourceDevice;
                itemUpdateState = UpdateState.None;
            }
        }

        /// <summary>
        /// Returns true when this item's data can be read, whether from cache, a new task or a load
        /// already running. False means nothing was started and the caller must finish the item
        /// itself.
        /// </summary>
        protected virtual bool LoadSourceStat(bool forceReload)
        {
            IMobileReadSync sourceManager = ItemManager;
            bool ret = false;
            
            try
            {
                // All checks must hold: a manager, a device, every bit of ItemCapacity present in
                // the device capabilities, and Read in the manager's sync support. For example,
                // device bits Contact|other masked with Contact give Contact, so the check passes.
                if (sourceManager != null &&
                    device != null &&
                    (Capacitabilities & ItemCapacity) == ItemCapacity &&
                    (sourceManager.SyncSupports & MobileSyncSupports.Read) == MobileSyncSupports.Read)
                {
                    ret = true;
                    IMobileStatistics statisticsManager = sourceManager as IMobileStatistics;
                    
                    // Without a forced reload, cached data is used synchronously. A plain manager
                    // counts as cached once its SyncState is Loaded, and a statistics manager once
                    // its StatItem is not dirty.
                    if (!forceReload)
                    {
                        if ((statisticsManager == null && sourceManager.SyncState == SyncState.Loaded) ||
                            (statisticsManager != null && !statisticsManager.StatItem.IsDirtied))
                        {
                            Console.WriteLine("LoadSourceStat OnStatLoad [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++", new Object[3] { sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName });
                            OnStatLoad(sourceManager);
                            return ret;
                        }
                    }

                    // A load already in progress is not restarted. The method still returns true,
                    // and the running task will finish the item.
                    if (itemUpdateState != UpdateState.Loading)
                    {
                        Console.WriteLine("LoadSourceStat [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++", new Object[3] { sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName });
                        itemUpdateState = UpdateState.Loading;
                        if (statisticsManager != null)
                        {
                            // With a statistics manager, a forced reload first reloads the
                            // statistics. OnForceLoadStatInner then runs a full Load before the
                            // count is taken.
                            if (forceReload)
                            {
                                Console.WriteLine("LoadSourceStat [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++ 0000", new Object[3] { sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName });    
                                loadTask = statisticsManager.LoadStat(OnForceLoadStatInner, sourceManager);
                            }
                            else
                            {
                                Console.WriteLine("LoadSourceStat [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++ 1111", new Object[3] { sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName });
                                loadTask = statisticsManager.LoadStat(OnLoadStatInner, sourceManager);
                            }
                        }
                        else
                        {
                            Console.WriteLine("LoadSourceStat [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++ 2222", new Object[3] { sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName });
                            loadTask = sourceManager.Load(OnLoadStatInner, sourceManager);
                        }

                        if (loadTask != null)
                        {
                            // Removing the handler before adding it keeps it from being attached
                            // twice if the same task object comes back.
                            loadTask.StepChanged -= new IAsyncTaskStepEventHandler(OnLoadStepChanged);
                            loadTask.StepChanged += new IAsyncTaskStepEventHandler(OnLoadStepChanged);
                        }
                        Console.WriteLine("LoadSourceStat [{0}] sourceManager.SyncState:[{1}] device:[{2}]+++++ 3333", new Object[3] { sourceManager.GetType().Name, sourceManager.SyncState, device.DeviceInfo.DisplayName });
                    }
                }
                else
                {
                    Console.WriteLine("Load Failed.LoadSourceStat:{0},device:{1}", sourceManager, device);
                }
            }
            catch
            {
                // Exceptions are swallowed and ret keeps its value, so a failure after the checks
                // passed still returns true.
                Console.WriteLine("Load exception.LoadSourceStat:{0},device:{1}", sourceManager, device);
            }

            return ret;
        }

        protected void OnLoadStepChanged(object sender, IAsyncTaskStepEventArgs e)
		{
			// The handler runs on the main thread because it can open a password window or an
			// alert sheet.
			InvokeOnMainThread (() => {
				OnSafeCheckSaveStepChanged (sender, e);
			});
		}

		protected void OnSafeCheckSaveStepChanged(object sender, IAsyncTaskStepEventArgs e)
		{
			e.Handled = true;
			switch (e.Name)
			{
			case "BackupWillEncrypt":
				string iosPassWord = transUI.PassWordFromiOSBackupEncryWindow ();
				// An empty or null password cancels the step instead of supplying a value.
				if (!string.IsNullOrEmpty (iosPassWord)) {
					e.UserValue = iosPassWord;
				} else {
					e.Cancel = true;
				}
				break;
			case "ChangeBackupPassword":
				if (e.Status == TaskCompletedStatus.Failure) {
					ShowAlert (MobileTrans.UI.TransferAlertID.kTransferAlertID_iOSBackupEncryptError, "Remove Backup Password Error.");
				}
				break;
			}
		}

		/// <summary>
		/// Shows the alert for alertId as a sheet on the transfer window and blocks until it
		/// closes, returning the response cast to ModalResult.
		/// </summary>
		public ModalResult ShowAlert(MobileTrans.UI.TransferAlertID alertId, string message){
			var alert = transUI.CommonAlert (alertId);
			return (ModalResult)alert.RunSheetModal (transUI.TransferWindow);
		}
		
       	/// <summary>
       	/// Completion callback for a forced statistics reload. It starts a full Load with
       	/// OnLoadStatInner as callback and blocks until that task is done. Meanwhile loadTask
       	/// points at the task so CancelTask can cancel it. Without a manager, the original result
       	/// is passed straight on.
       	/// </summary>
       	protected void OnForceLoadStatInner(object sender, SyncCompletedEventArgs e)
        {
            IMobileReadSync sourceManager = ItemManager;
            if (sourceManager != null)
            {
                IAsyncTask task = sourceManager.Load(OnLoadStatInner, sourceManager);
                loadTask = task;
                task.WaitDone();
                loadTask = null;
            }
            else
            {
                OnLoadStatInner(sender, e);
            }
        }

        private void OnLoadStatInner(Object sender, SyncCompletedEventArgs e)        
        {
            Console.WriteLine("OnLoadStatInner device:{0}", device);
            // The pool drains Cocoa objects autoreleased while the result is handled. A cancelled
            // load is dropped without touching the count or state.
            using (NSAutoreleasePool pool = new NSAutoreleasePool())
            {
                if (!e.Cancelled)
                {
                    OnLoadStat(sender, e);
                }
            }            
        }

        private void OnLoadStat(Object sender, SyncCompletedEventArgs e)
        {
            // With no bound device the result is ignored. UserState holds the manager that was
            // passed when the task was started.
            if (device != null)
            {
                IMobileReadSync sourceManager = (IMobileReadSync)e.UserState;
                if (sourceManager != null)
                {
                    OnStatLoad(sourceManager);
                    OnCheckMediaDB(sourceManager, e);
                }
            }
        }


		protected virtual void OnCheckMediaDB(IMobileReadSync sourceManager, SyncCompletedEventArgs e)
		{
 
		}

        /// <summary>
        /// Subclasses set TotalCount and then call this base to mark the item Loaded. The field is
        /// set directly, so they must call OnFinishedLoad to raise the event.
        /// </summary>
        protected virtual void OnStatLoad(IMobileReadSync sourceManager)
        {
			itemUpdateState = UpdateState.Loaded;
        }

        protected void OnFinishedLoad()
        {
            // Needs a bound device, since its display name is read for the log line.
            Console.WriteLine("OnFinishedLoad [{0}] sourceState [{1}] device[{2}]+++++", new Object[3] { title, itemUpdateState, device.DeviceInfo.DisplayName });

            // The event fires only in the Loaded state; in None or Loading the call does nothing.
            if (itemUpdateState == UpdateState.Loaded)
            {
                if (CollectionLoaded != null)
                {
                    CollectionLoaded(this, System.EventArgs.Empty);
                }

            }
        }
               
        /// <summary>
        /// Reached from the ItemUpdateState setter on each real change, so every property-driven
        /// state change can raise the loaded event.
        /// </summary>
        protected void OnStatusChanged(EventArgs e)
        {
            OnFinishedLoad();
        }

        /// <summary>
        /// Returns whether a media database error is recorded, and raises dbErrored the first time
        /// one is seen. Nothing in this class clears the flag, so later calls only return true.
        /// </summary>
        protected bool CheckMediaDBError(IMobileDevice destDevice, bool showErrorForm)
        {
            bool ret = (this.iOSMediaDBError != 0);
            if (ret && !iOSMediaDBErrorShowed)
            {
                iOSMediaDBErrorShowed = true;
                if (dbErrored != null)
                {
                    dbErrored(this, new iTunesDBErrorEventArgs(destDevice, this.iOSMediaDBError, showErrorForm));
                }
            }
            return ret;
        }

        #endregion

        #region Properties

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.BrowsableAttribute(false)]
        public string Title
        {
            get { return title; }
            set
            {
                if (value != title)
                {
                    title = value;
                }
            }
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.BrowsableAttribute(false)]
        public UpdateState ItemUpdateState
        {
            get { return itemUpdateState; }
            set
            {
                if (value != itemUpdateState)
                {
                    itemUpdateState = value;
                    this.OnStatusChanged(EventArgs.Empty);
                }
            }
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.BrowsableAttribute(false)]
        public  int TotalCount
        {
            get
            {
                // A count of zero or less calls the ReacquireTotalCount hook first, so subclasses
                // can refill it. The base hook does nothing, so 0 is returned unchanged.
                if (totalCount <= 0)
                {
                    ReacquireTotalCount();
                }
                return totalCount; 
            }
            set
            {
                totalCount = value;
            }
        }

        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        [System.ComponentModel.BrowsableAttribute(false)]
        public string ErrorText
        {
            get { return errorText; }
            set { if (value != errorText) errorText = value; }
        } 

        [System.ComponentModel.BrowsableAttribute(false)]
        public bool IsLoaded
        {
            get { return itemUpdateState == UpdateState.Loaded; }
        }

        public bool SaveChecked
        {
            get;
            set;
        }
        #endregion

        #region events and Handlers
        /// <summary>
        /// Add and remove forward to the private CollectionLoaded delegate, which OnFinishedLoad
        /// invokes.
        /// </summary>
        public event EventHandler itemLoaded
        {
            add { CollectionLoaded += value; }
            remove { CollectionLoaded -= value; }
        }
        EventHandler CollectionLoaded;  

        public event iTunesDBErrorHandler dbErrored;
       
        #endregion
    }
}
