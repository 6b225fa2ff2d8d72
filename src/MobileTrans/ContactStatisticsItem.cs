/*
 * Reports how many contacts the device holds, using the loading path of TransferStatisticsItem.
 * LoadStat binds the device and starts a cached or asynchronous load, and OnStatLoad fills
 * TotalCount and raises the loaded event.
 */
using System;

using MonoMac.Foundation;
using ZALRELIN.Device;

namespace MobileTrans
{
    public class ContactStatisticsItem : TransferStatisticsItem
    {
        public ContactStatisticsItem(MobileTrans.UI.Transface transUI) : base(transUI)
        {
            this.Title = "Contacts";  
        }
        #region Public methods

        public override DeviceCapacitabilities ItemCapacity
        {
            get
            {
                return DeviceCapacitabilities.Contact;
            }
        }

        public override IMobileReadSync ItemManager
        {
            get
            {
                if (device != null)
                    return device.ContactManager;
                return null;
            }
        }
       
        public override void LoadStat(IMobileDevice sourceDevice, bool forceReload)
        {
            base.LoadStat(sourceDevice, forceReload);
            // When the source cannot be read, the item is still marked Loaded so listeners are not
            // left waiting. The setter only notifies on a real state change, so the explicit
            // OnFinishedLoad also covers an item that was already Loaded.
            if (!LoadSourceStat(forceReload))
            {
                this.ItemUpdateState = UpdateState.Loaded;
                OnFinishedLoad();
            }
        }

        protected override void OnStatLoad(IMobileReadSync sourceManager)
        {
            try
            {
                // The bound device's contact manager takes precedence over the manager passed in.
                // Any exception, including a passed manager that is not an IContactManager (the
                // as-cast gives null), leaves a count of 0.
                if (device != null)
                {
                    this.TotalCount = device.ContactManager.Contacts.Count;
                }
                else if (sourceManager != null)
                {
                    this.TotalCount = (sourceManager as IContactManager).Contacts.Count;
                    
                }
            }
            catch
            {
                this.TotalCount = 0;
            }
            base.OnStatLoad(sourceManager);

            Console.WriteLine("OnStatLoad Contact count {0} +++++", TotalCount);

            OnFinishedLoad();
        }
        #endregion
    }
}
