/*
 * Owns the calendar list and the event list, and both lists hand their loads back to this manager.
 * A load refills both lists from the connected device: ExecuteLoad clears them, asks the device
 * calendar database to read calendars and events, then wraps each device record in a CalendarItem
 * or CalendarEventItem. Both save methods return null.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.BlackBerry;

namespace DeviceSync
{
    internal class CalendarSyncManager : SyncTaskBase, ZALRELIN.Device.ICalendarManager
    {
        public CalendarSyncManager(MobileDevice device)
        {
            this.device = device;
            this.calendars = new CalendarList(this);
            this.events = new CalendarEventList(this);
        }

        public ZALRELIN.Device.ICalendarList Calendars
        {
            get
            {
                return this.calendars;
            }
        }

        public ICalendarEventList Events
        {
            get
            {
                return this.events;
            }
        }

        private MobileDevice device;
        private CalendarList calendars;
        private CalendarEventList events;

        // IMobileSync
        public MobileSyncMethods SupportSyncMethods
        {
            // Reports both file and serial sync methods, while the two lists each report file
            // only.
            get { return (MobileSyncMethods)(MobileSyncMethods.File | MobileSyncMethods.Serial); }
        }

        public IAsyncTask Save(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        public IAsyncTask BeginSave(SyncCompletedHandler completed, object userState)
        {
            return null;
        }

        protected override bool ExecuteLoad(AsyncTask task, object userState)
        {
            bool ret = false;
            // With no device connected, both lists keep their previous contents and the load
            // returns false.
            if (device.IsConnected)
            {
                calendars.Clear();
                events.Clear();

                // The two arrays read below are taken from the device calendar database after this
                // call.
                device.CalendarDB.GetCalendarListAndEvents();

                foreach (BB10CalendarItem item in device.CalendarDB.BB10CalendarArray)
                {
                    CalendarItem calendar = new CalendarItem(this, item);
                    calendars.Add(calendar);
                }

                foreach (BB10CalendarEventItem item in device.CalendarDB.BB10CalendarEventArray)
                {
                    CalendarEventItem eventItem = new CalendarEventItem(this, item);
                    events.Add(eventItem);
                }

                System.Diagnostics.Trace.Flush();

                // True is returned only after both lists have been refilled.
                ret = true;
            }
            return ret;
        }
    }
}
