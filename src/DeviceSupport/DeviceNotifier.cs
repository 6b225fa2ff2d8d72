/*
 * Tracks USB devices through IOKit matching notifications serviced by a CoreFoundation run loop on
 * a thread-pool thread. It caches device entries by registry path and maps native handles back to
 * paths. Start tears down any existing port under the lock and queues RunLoopThread, which creates
 * the port, attaches its source to that thread's run loop, registers add and remove callbacks and
 * then blocks in the loop. Added devices are registered and reported unless internal; removed
 * devices are found by native handle, reported, then have their handle closed. Stop removes the
 * source, destroys the port and ends the run loop, and syncRoot guards both dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ZALRELIN.Apple.CoreFoundation;
using ZALRELIN.Device.Interop.Mac;
using ZALRELIN.Serialization;

namespace DeviceSupport
{
	/// <summary>
	/// Helper class for USB device notifications.
	/// </summary>
	internal static class DeviceNotifier
	{
        /// <summary>
        /// Created on the run-loop thread by StartNotifications; Stop tests its validity to decide
        /// whether there is anything to tear down.
        /// </summary>
        private static SafeIoObjectHandle notificationPort = null;
        /// <summary>
        /// Run loop of the pool thread that owns the notification source, kept so Stop can remove
        /// the source and stop the loop from another thread.
        /// </summary>
        private static IntPtr runLoop = IntPtr.Zero;
        /// <summary>
        /// The callback delegates live in static fields so they stay reachable while native code
        /// holds function pointers to them; a collected delegate would leave IOKit calling freed
        /// memory.
        /// </summary>
        private static DeviceIteratorCallback deviceAddedCallback = null;
        private static DeviceIteratorCallback deviceRemovedCallback = null;
        /// <summary>
        /// Second listener, replaced by Start only when a non-null handler is passed, so a later
        /// Start(null) keeps the previous one.
        /// </summary>
        private static DeviceRegistry.DeviceArrivalHandler arrivalHandler;
        private static WaitCallback runLoopCallback = null;

        private static readonly Object syncRoot = new Object();
        /// <summary>
        /// Entries are added by RegisterDevice and never removed here, so after a removal
        /// FindDevice still returns the entry, with its Handle set to null.
        /// </summary>
        private static Dictionary<string, DeviceRegistry.DeviceEntry>
            devicesByPath = new Dictionary<string, DeviceRegistry.DeviceEntry>();
        /// <summary>
        /// Reverse map from native object value to path, needed because removal notifications
        /// deliver only the object, not its path.
        /// </summary>
        private static Dictionary<IntPtr, string>        pathsByHandle = new Dictionary<IntPtr, string>();

        /// <summary>
        /// Always returns true; notifications are armed later on the pool thread, not by the time
        /// this returns.
        /// </summary>
        public static bool Start(DeviceRegistry.DeviceArrivalHandler handler)
        {
            if (handler != null)
                arrivalHandler = handler;

            lock (syncRoot)
            {
                // Destroy the old notification port
                Stop();

                if (runLoopCallback == null)
                    runLoopCallback = new WaitCallback(RunLoopThread);
                System.Threading.ThreadPool.QueueUserWorkItem(runLoopCallback, null);
            }

            return true;
        }

        /// <summary>
        /// CFRunLoopRun blocks until Stop calls CFRunLoopStop, so one pool thread stays occupied
        /// while notifications are active.
        /// </summary>
        private static void RunLoopThread(object state)
        {
            StartNotifications();
            CFLibrary.CFRunLoopRun();
        }

		/// <summary>
		/// Destroys the USB Notification port.
		/// </summary>
        public static void Stop()
		{
            lock (syncRoot)
            {
                // Nothing to do before the first start or after a previous stop, which makes the
                // Stop call inside Start harmless.
                if (SafeHandleHelper.IsValid(notificationPort))
                {
                    IntPtr notificationSource = IoKitNative.IONotificationPortGetRunLoopSource(notificationPort);

                    if (notificationSource != IntPtr.Zero)
                        CFLibrary.CFRunLoopRemoveSource(runLoop, notificationSource, CFLibrary.kCFRunLoopDefaultMode);

                    IoKitNative.IONotificationPortDestroy(notificationPort);
                    // Clearing the field makes a second Stop a no-op.
                    notificationPort = null;

                    // Ends CFRunLoopRun in RunLoopThread, releasing the pool thread.
                    CFLibrary.CFRunLoopStop(runLoop);
                }
            }
		}
		
		/// <summary>
		/// Must run on the thread that then runs the run loop, because it captures
		/// CFRunLoopGetCurrent and attaches the notification source there.
		/// </summary>
		private static void StartNotifications()
		{            
            kern_return_t kernResult = kern_return_t.SUCCESS;
            IntPtr kernPort = IntPtr.Zero;

            // Create a master port for communication
            IoKitNative.IOMasterPort(0, out kernPort);

            if (kernResult == kern_return_t.SUCCESS && kernPort != IntPtr.Zero)
			{
                notificationPort = IoKitNative.IONotificationPortCreate(kernPort);

                if (SafeHandleHelper.IsValid(notificationPort))
                {
                    IntPtr notificationSource = IoKitNative.IONotificationPortGetRunLoopSource(notificationPort);

                    if (notificationSource != IntPtr.Zero)
                    {
                        // Stop later removes the source from this same run loop.
                        runLoop = CFLibrary.CFRunLoopGetCurrent();
                        CFLibrary.CFRunLoopAddSource(runLoop, notificationSource, CFLibrary.kCFRunLoopDefaultMode);

                        deviceAddedCallback = new DeviceIteratorCallback(DeviceAdded);
                        IntPtr addedIterator;
                        // IOKit calls DeviceAdded with this iterator for later matches; the direct
                        // call below both reports devices already present and empties the
                        // iterator, which IOKit requires before it sends further notifications.
                        kernResult = IoKitNative.IOServiceAddMatchingNotification(notificationPort, EncodedStrings.ReadPackedString(2266),
                            IoKitNative.IOServiceMatching(NativeConstants.ResolvedStringOne), deviceAddedCallback, IntPtr.Zero, out addedIterator);

                        // Handle the devices that are already attached
                        DeviceAdded(IntPtr.Zero, addedIterator);

                        // Same pattern for removal, except the existing iterator is only drained,
                        // not acted on.
                        deviceRemovedCallback = new DeviceIteratorCallback(DeviceRemoved);
                        IntPtr removedIterator;
                        kernResult = IoKitNative.IOServiceAddMatchingNotification(notificationPort, EncodedStrings.ReadPackedString(2305),
                            IoKitNative.IOServiceMatching(NativeConstants.ResolvedStringOne), deviceRemovedCallback, IntPtr.Zero, out removedIterator);

                        // Drain the iterator so that the removal notification is armed
                        foreach (SafeIoObjectHandle device in new IoObjectEnumerable(removedIterator, false))
                        {
                        }
                    }
                }

                // The master port is only needed to create the notification port, so its send
                // right is released afterwards.
                IoKitNative.MachPortDeallocate(IoKitNative.MachTaskSelf(), kernPort);
			}
			else
            {
                Console.WriteLine("IOKit: IONotificationPortCreate returned {0}.", kernResult);
            }
		}

        /// <summary>
        /// Returns the cached or newly registered entry's handle, or null when the path cannot be
        /// opened or registered.
        /// </summary>
        public static SafeIoObjectHandle GetDeviceHandle(string path)
		{
            DeviceRegistry.DeviceEntry entry = FindDevice(path);

            if (entry != null)
                return (SafeIoObjectHandle)entry.Handle;

            return null;
		}

		/// <summary>
		/// Checks the cache under the lock, otherwise opens the device by path through
		/// DeviceRegistry and registers it; returns null when neither succeeds, since TryGetValue
		/// leaves device null on a miss.
		/// </summary>
		public static DeviceRegistry.DeviceEntry FindDevice(string path)
		{
            DeviceRegistry.DeviceEntry device;

            // check first if we've already cached a version of this device.
            bool cached;
            lock (syncRoot)
                cached = devicesByPath.TryGetValue(path, out device);
            if (!cached)
            {
                SafeIoObjectHandle handle = DeviceRegistry.OpenDeviceHandle(path);

                if (handle != null)
                {
                    device = RegisterDevice(handle);
                }
            }

            return device;
        }

		/// <summary>
		/// Returns null when the handle is invalid or its properties cannot be read; otherwise
		/// builds an entry from path, name, IOKit class and conforming children, and caches it in
		/// both dictionaries.
		/// </summary>
		public static DeviceRegistry.DeviceEntry RegisterDevice(SafeIoObjectHandle handle)
		{
            if (SafeHandleHelper.IsValid(handle))
            {
                // Get the device's properties
                NSDictionary properties;
                kern_return_t kernResult = IoKitNative.IORegistryEntryCreateCFProperties(handle, out properties, NativeConstants.NullHandle, 0);
                
                if (kernResult == kern_return_t.SUCCESS)
                {
                    // Get the device's registry path
                    StringBuilder registryPath = new StringBuilder(512);
                    kernResult = IoKitNative.IORegistryEntryGetPath(handle, NativeConstants.ResolvedStringThree, registryPath);

                    // Get the device's registry name
                    StringBuilder registryName = new StringBuilder(256);                    
                    kernResult = IoKitNative.IORegistryEntryGetName(handle, registryName);
                    // Get the device's IOKit class name, which is kept as its Vendor

                    StringBuilder className = new StringBuilder(256);
                    kernResult = IoKitNative.IOObjectGetClass(handle, className);

                    // The entry gets its own owning handle over the same native object, with
                    // Retain called on it, instead of the caller's handle, which the enumerating
                    // caller controls.
                    SafeIoObjectHandle ownedHandle = new SafeIoObjectHandle(handle.DangerousGetHandle(), true);

                    ownedHandle.Retain();

                    DeviceRegistry.DeviceEntry entry = new DeviceRegistry.DeviceEntry(ownedHandle, registryPath.ToString(), registryName.ToString(), properties);

                    entry.Vendor = className.ToString();

                    IntPtr childIterator;
                    // Get it's services
                    kernResult = IoKitNative.IORegistryEntryGetChildIterator(
                        handle, NativeConstants.ResolvedStringThree, out childIterator);
                    // Children are collected only if the iterator can be created; a child whose
                    // properties cannot be read, or that does not conform, is skipped.
                    if (kernResult == kern_return_t.SUCCESS)
                    {
                        // Enumerate services
                        foreach (SafeIoObjectHandle child in new IoObjectEnumerable(childIterator, false))                            
                        {
                            // Get service properties
                            kernResult = IoKitNative.IORegistryEntryCreateCFProperties(child, out NSDictionary childProperties, NativeConstants.NullHandle, 0);
                            if (kernResult == kern_return_t.SUCCESS)
                            {
                                if (IoKitNative.IOObjectConformsTo(child, NativeConstants.ResolvedStringTwo))
                                {
                                    DeviceRegistry.UsbDeviceProperties usbProperties = new DeviceRegistry.UsbDeviceProperties(childProperties);

                                    entry.Children.Add(usbProperties);
                                }
                            }
                        }
                    }
                    // The registry path is the cache key, so registering the same path again
                    // replaces the earlier entry.
                    lock (syncRoot)
                        devicesByPath[registryPath.ToString()] = entry;
                    
                    // Keyed by the caller's native object value, which DeviceRemoved later uses to
                    // find the path.
                    lock (syncRoot)
                        pathsByHandle[handle.DangerousGetHandle()] = entry.Path;

                    return entry;
                }
            }
            
			return null;
		}


        /// <summary>
        /// Runs on the run-loop thread as an IOKit callback, and once directly from
        /// StartNotifications; refCon is unused. Every match is registered and cached, but only
        /// non-internal entries are reported.
        /// </summary>
        private static void DeviceAdded(IntPtr refCon, IntPtr iterator)
        {
            foreach (SafeIoObjectHandle handle in new IoObjectEnumerable(iterator, false))
            {
                DeviceRegistry.DeviceEntry entry = RegisterDevice(handle);
                if (entry != null)
                {
                    if (!entry.IsInternal)
                    {
                        OnDeviceArrived(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Lookup is by native object value, so a removal is acted on only if the object was
        /// recorded by RegisterDevice; unknown objects are ignored.
        /// </summary>
        private static void DeviceRemoved(IntPtr refCon, IntPtr iterator)
		{
			foreach( SafeIoObjectHandle handle in new IoObjectEnumerable( iterator, false ) )
            {
                IntPtr nativeHandle = handle.DangerousGetHandle();

                string path;
                bool known;
                lock (syncRoot)
                    known = pathsByHandle.TryGetValue(nativeHandle, out path);
                if (known)
                {
                    DeviceRegistry.DeviceEntry entry = FindDevice(path);
                    if (entry != null)
                    {
                        // Listeners are notified before the handle is closed, so they still see a
                        // live Handle in the entry and in the DeviceInfo built from it.
                        OnDeviceRemoved(entry);

                        SafeHandle deviceHandle = entry.Handle;
                        if (deviceHandle != null)
                        {
                            deviceHandle.Close();
                            // The entry remains in devicesByPath with a null Handle.
                            entry.Handle = null;
                        }
                    }
                    // The handle mapping is dropped even when no entry was found, so a repeated
                    // removal for the same object does nothing.
                    lock (syncRoot)
                        pathsByHandle.Remove(nativeHandle);
                }                
            }
		}
        
		private static void OnDeviceArrived(DeviceRegistry.DeviceEntry device)
		{
            RaiseDeviceChanged(device, true);
		}
		
		private static void OnDeviceRemoved(DeviceRegistry.DeviceEntry device)
		{
            RaiseDeviceChanged( device, false );
		}

        /// <summary>
        /// Event subscribers run first, then arrivalHandler, both on the run-loop thread; copying
        /// the event to a local keeps an unsubscribe between check and call from causing a null
        /// invocation.
        /// </summary>
        private static void RaiseDeviceChanged(DeviceRegistry.DeviceEntry device, bool connected)
		{
            UsbArrivalHandler handler = DeviceChanged;

            if( handler != null )
                handler(device, connected);

            if (arrivalHandler != null)
                arrivalHandler(
                    new DeviceRegistry.DeviceInfo(
                        device.Handle, 
                        device.Path, 
                        device.ClassGuid, 
                        DeviceRegistry.DeviceStatusCode.Success), connected);
        }

		public static event UsbArrivalHandler DeviceChanged;
    }
}
