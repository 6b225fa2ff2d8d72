/*
 * Tracks the phone's internal memory and up to two storage cards, and builds app folder paths from
 * a root chosen after each load. Load sends a media-scan request over the device session. Its
 * response handler fills the three StorageSpaceInfo objects, picks the root path, bumps
 * syncVersion and sets syncState. WaitForSync blocks on that request and then reads syncState.
 * Separately, storage-info message packets from the session's dispatcher update the cards' mount
 * states and raise MountedChanged. Every path property reads maxAvailableRootPath, so each
 * reflects the last completed load.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ZALRELIN.Device;
using ZALRELIN.Device.Android;
using ZALRELIN.Device.Android.Protocols;
using ZALRELIN.Device.Android.Protocols.Packets;

namespace App.Sms
{
    internal class MobileStorageSync : IStorageSpaceInfos, IMobileReadSync
    {
        private AndroidDevice device;
        private DeviceSession session;
        /// <summary>
        /// Starts as Unload; Load sets Loading, the response handler sets Loaded or Error, and
        /// ResetSync puts it back to Unload.
        /// </summary>
        private SyncState syncState = SyncState.Unload;
        /// <summary>
        /// Incremented by every successful response and by ResetSync, so a caller can compare two
        /// readings to tell whether storage data may have changed in between.
        /// </summary>
        private int syncVersion;

        /// <summary>
        /// memory and extCard keep the same object for the life of this instance and are reloaded
        /// in place, while card is replaced by a new object on each successful load.
        /// </summary>
        private StorageSpaceInfo memory;
        private StorageSpaceInfo card;
        private StorageSpaceInfo extCard;

        private const string MsgBodyStorageInfoPath = "/msg/body[@ns='storageinfo']";

        private EventHandler mountedChanged;

        /// <summary>
        /// Prefix for every path property below; holds a built-in default until the first
        /// successful load replaces it.
        /// </summary>
        internal string maxAvailableRootPath = EmbeddedStrings.DecodeString(8726);

        public MobileStorageSync(AndroidDevice device)
        {
            this.device = device;

            memory = new StorageSpaceInfo();
            card = new StorageSpaceInfo();
            extCard = new StorageSpaceInfo();

            session = device.Session;
            // Registers with the session's dispatcher so mount notices arrive for as long as the
            // session lives; the constructor therefore needs device.Session to be set already.
            session.PacketDispatcher.AddHandler(EmbeddedStrings.DecodeString(8749), new ReceivePacketHandler(MsgPacketReceived));
        }

        /// <summary>
        /// Runs on the dispatcher's callback for each incoming message packet; a null element is
        /// dropped before parsing.
        /// </summary>
        private void MsgPacketReceived(object sender, XmlElement arg)
        {
            if (arg == null)
            {
                return;
            }
            // The body is parsed as StorageInfoMsgBody, so a packet with any other body yields
            // null and is ignored below.
            MsgResponsePacket packet = new MsgResponsePacket(arg, typeof(StorageInfoMsgBody));
            StorageInfoMsgBody body = packet.Body as StorageInfoMsgBody;
            if (body != null)
            {
                // Media states not listed in the switch leave mountState at the enum's default
                // value.
                StorageMountState mountState = default(StorageMountState);
                switch (body.media.state)
                {
                    case MediaMountState.mounted:
                        mountState = StorageMountState.Mounted;
                        break;
                    case MediaMountState.shared:
                        mountState = StorageMountState.Shared;
                        break;
                    case MediaMountState.unmounted:
                        mountState = StorageMountState.Unmounted;
                        break;
                    default:
                        break;
                }

                bool changed = false;
                // Shared notices are skipped entirely, so no card changes and no event fires for
                // them.
                if (body.media.state != MediaMountState.shared)
                {
                    if (card != null)
                    {
                        bool exists = device.FileManager.IsDirectory(card.RootPath);
                        // The new state is stored only when the notice agrees with whether the
                        // card root is currently a directory on the phone; a notice that
                        // contradicts what is on disk raises nothing.
                        if ((mountState == StorageMountState.Mounted) == exists)
                        {
                            card.MountState = mountState;
                            changed = true;
                        }
                    }

                    // The external card is checked on its own against its own root, so one notice
                    // can update both cards, only one of them, or neither.
                    if (extCard != null)
                    {
                        bool exists = device.FileManager.IsDirectory(extCard.RootPath);
                        if ((mountState == StorageMountState.Mounted) == exists)
                        {
                            extCard.MountState = mountState;
                            changed = true;
                        }
                    }

                    // Raised at most once per notice, even when both cards were updated.
                    if (changed)
                    {
                        OnMountedChanged();
                    }
                }
            }
        }

        private void OnMountedChanged()
        {
            // Copying the field to a local first means a concurrent remove between the null check
            // and the call cannot leave a null delegate to invoke.
            EventHandler eh = this.mountedChanged;
            if (eh != null)
            {
                eh(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Forces the next WaitForSync to reload, and the version bump tells readers that earlier
        /// data is stale.
        /// </summary>
        internal void ResetSync()
        {
            syncState = SyncState.Unload;
            syncVersion++;
        }

        public IAsyncTask Load(SyncCompletedHandler callback, object userState)
        {
            // The result is applied asynchronously by _QueryStorageInfoHandler; until it runs,
            // syncState stays Loading.
            syncState = SyncState.Loading;
            return DeviceInfoRequests.GetMediaScan(
                session,
                new IQResponseEventHandler(_QueryStorageInfoHandler),
                callback, userState);
        }

        public IAsyncTask LoadAsync(SyncCompletedHandler callback, object userState)
        {
            IAsyncTask task = DeviceInfoRequests.WipeMediaData(
                session, null,
                callback, userState);
            return task;
        }

        public IAsyncTask LoadBackgroundAsync(SyncCompletedHandler callback, object userState)
        {
            IAsyncTask task = DeviceInfoRequests.StopWipeMediaData(
                session, null,
                callback, userState);
            return task;
        }

        private void _QueryStorageInfoHandler(object sender, IQResponseEventArgs args)
        {
            if (args.State == IQResponseType.response)
            {
                StorageInfoResponse storageInfos = args.GetResponse<StorageInfoResponse>();
                if (storageInfos.storageinfo != null)
                {
                    // sd.
                    StorageMountState sdcardStatus;
                    // A card counts as mounted only when the phone reports a nonzero total; for
                    // example sdtotal 0 gives Unmounted even if a path is reported.
                    if (storageInfos.storageinfo.sdtotal > 0)
                    {
                        sdcardStatus = StorageMountState.Mounted;
                    }
                    else
                    {
                        sdcardStatus = StorageMountState.Unmounted;
                    }

                    // sd_ext.
                    StorageMountState sdextStatus;
                    if (storageInfos.storageinfo.sdexttotal > 0)
                    {
                        sdextStatus = StorageMountState.Mounted;
                    }
                    else
                    {
                        sdextStatus = StorageMountState.Unmounted;
                    }

                    // Internal memory is always recorded as mounted, with its write flag set to
                    // false.
                    memory.Load(StoreMedium.Memory, storageInfos.storageinfo.memtotal, storageInfos.storageinfo.memavailable, EmbeddedStrings.DecodeString(5430), StorageMountState.Mounted, false);

                    // Whichever location is chosen as the main card is loaded into this fresh
                    // object; the other one goes into extCard.
                    StorageSpaceInfo proto = new StorageSpaceInfo();
                    if (storageInfos.storageinfo.pathcanwrite)
                    {
                        if (storageInfos.storageinfo.sdextpathcanwrite)
                        {
                            // When both locations are writable, card gets the one with more free
                            // space. For example, sdavailable 8 GB against sdextavail 2 GB makes
                            // the built-in location card; equal values fall to the else branch, so
                            // the external location wins ties.
                            if (storageInfos.storageinfo.sdextavail < storageInfos.storageinfo.sdavailable)
                            {
                                proto.Load(StoreMedium.BuiltinCard, storageInfos.storageinfo.sdtotal, storageInfos.storageinfo.sdavailable, storageInfos.storageinfo.path, sdcardStatus, storageInfos.storageinfo.pathcanwrite);
                                card = proto;
                                extCard.Load(StoreMedium.SDCard, storageInfos.storageinfo.sdexttotal, storageInfos.storageinfo.sdextavail, storageInfos.storageinfo.sdextpath, sdextStatus, storageInfos.storageinfo.sdextpathcanwrite);
                            }
                            else
                            {
                                proto.Load(StoreMedium.SDCard, storageInfos.storageinfo.sdexttotal, storageInfos.storageinfo.sdextavail, storageInfos.storageinfo.sdextpath, sdextStatus, storageInfos.storageinfo.sdextpathcanwrite);
                                card = proto;
                                extCard.Load(StoreMedium.BuiltinCard, storageInfos.storageinfo.sdtotal, storageInfos.storageinfo.sdavailable, storageInfos.storageinfo.path, sdcardStatus, storageInfos.storageinfo.pathcanwrite);
                            }
                        }
                        else
                        {
                            proto.Load(StoreMedium.BuiltinCard, storageInfos.storageinfo.sdtotal, storageInfos.storageinfo.sdavailable, storageInfos.storageinfo.path, sdcardStatus, storageInfos.storageinfo.pathcanwrite);
                            card = proto;
                            // extCard is loaded only when the external path is non-empty;
                            // otherwise it keeps whatever an earlier load or the constructor left
                            // in it.
                            if (!string.IsNullOrEmpty(storageInfos.storageinfo.sdextpath))
                            {
                                extCard.Load(StoreMedium.SDCard, storageInfos.storageinfo.sdexttotal, storageInfos.storageinfo.sdextavail, storageInfos.storageinfo.sdextpath, sdextStatus, storageInfos.storageinfo.sdextpathcanwrite);
                            }
                        }
                    }
                    else if (storageInfos.storageinfo.sdextpathcanwrite)
                    {
                        proto.Load(StoreMedium.BuiltinCard, storageInfos.storageinfo.sdexttotal, storageInfos.storageinfo.sdextavail, storageInfos.storageinfo.sdextpath, sdextStatus, storageInfos.storageinfo.sdextpathcanwrite);
                        card = proto;
                        if (!string.IsNullOrEmpty(storageInfos.storageinfo.path))
                        {
                            extCard.Load(StoreMedium.SDCard, storageInfos.storageinfo.sdtotal, storageInfos.storageinfo.sdavailable, storageInfos.storageinfo.path, sdcardStatus, storageInfos.storageinfo.pathcanwrite);
                        }
                    }
                    else
                    {
                        // Neither location is writable, so card copies memory's sizes and write
                        // flag, then gets its own root path and is marked writable and mounted.
                        card = new StorageSpaceInfo(StoreMedium.BuiltinCard, memory);
                        card.RootPath = EmbeddedStrings.DecodeString(8455);
                        card.CanWrite = true;
                        card.MountState = StorageMountState.Mounted;
                    }

                    // Recomputed only after card and extCard are final, because the helper reads
                    // them through this instance.
                    this.maxAvailableRootPath = IStorageSpaceInfosHelper.GetMaxAvailableStorageRootPath(this);
                }
                // Also reached when the response carries no storageinfo, so the state becomes
                // Loaded and the version advances while the old values stay in place.
                syncVersion++;
                syncState = SyncState.Loaded;
            }
            else
            {
                // Any reply that is not a plain response leaves the state at Error, so WaitForSync
                // returns false.
                syncState = SyncState.Error;
            }
        }

        /// <summary>
        /// Tests whether the root really accepts writes by creating a GUID-named directory under it
        /// and then deleting it recursively. The unique name avoids clashing with existing folders.
        /// Returns false when the root is null or empty, or when the directory cannot be created.
        /// </summary>
        bool CheckPath(IStorageSpaceInfo info)
        {
            if (!string.IsNullOrEmpty(info.RootPath))
            {
                string dirname;
                Guid g = Guid.NewGuid();
                dirname = g.ToString();
                string dir = device.FileManager.Path.Combine(info.RootPath, dirname);
                if (device.FileManager.CreateDirectory(dir))
                {
                    device.FileManager.DeleteDirectory(dir, true);
                    return true;
                }
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// Blocks the caller while any state other than Loaded, including Error, triggers a fresh
        /// Load. Returns true only when the response handler has finished with a plain response.
        /// </summary>
        public bool WaitForSync()
        {
            if (syncState != SyncState.Loaded)
            {
                IAsyncTask task = Load(null, null);
                task.WaitDone();
            }
            return syncState == SyncState.Loaded;
        }

        public SyncState SyncState
        {
            get { return syncState; }
        }

        public int SyncVersion
        {
            get { return syncVersion; }
        }

        public MobileSyncMethods SupportSyncMethods
        {
            // Only full loads are offered; no incremental sync method is advertised.
            get { return MobileSyncMethods.Load; }
        }

        public MobileSyncSupports SyncSupports
        {
            get { return MobileSyncSupports.SyncAll; }
        }

        public IStorageSpaceInfo Memory
        {
            get { return memory; }
        }

        public IStorageSpaceInfo Card
        {
            get { return card; }
        }

        public IStorageSpaceInfo ExternalCard
        {
            get { return extCard; }
        }

        public event EventHandler MountedChanged
        {
            // Lock-free subscribe: CompareExchange stores the combined delegate only if the field
            // still equals the value read. It returns the value it found, so a mismatch means
            // another thread changed the field, and the loop retries with that newer value.
            add
            {
                EventHandler current = this.mountedChanged;
                EventHandler snapshot;
                do
                {
                    snapshot = current;
                    current = System.Threading.Interlocked.CompareExchange(
                        ref this.mountedChanged,
                        (EventHandler)Delegate.Combine(snapshot, value),
                        current);
                } while (current != snapshot);
            }

            // Unsubscribe uses the same retry loop, with Delegate.Remove building the new value.
            remove
            {
                EventHandler current = this.mountedChanged;
                EventHandler snapshot;
                do
                {
                    snapshot = current;
                    current = System.Threading.Interlocked.CompareExchange(
                        ref this.mountedChanged,
                        (EventHandler)Delegate.Remove(snapshot, value),
                        current);
                } while (current != snapshot);
            }
        }

        public string Description
        {
            // The text comes from a built-in format filled in with ConnectorConfig.DataDirectory.
            get { return String.Format(EmbeddedStrings.DecodeString(8494), ConnectorConfig.DataDirectory); }
        }

        public string AndroidStoragePath
        {
            // Like the paths below, this joins the root and a built-in suffix by plain
            // concatenation with no separator inserted, so it changes whenever a load picks a
            // different root.
            get { return this.maxAvailableRootPath + String.Format(EmbeddedStrings.DecodeString(8535), ConnectorConfig.DataDirectory); }
        }

        public string MemoryPath
        {
            get { return this.maxAvailableRootPath + EmbeddedStrings.DecodeString(8584); }
        }

        public string DataPath
        {
            get { return this.maxAvailableRootPath + EmbeddedStrings.DecodeString(8595); }
        }

        public string CachePath
        {
            get { return this.maxAvailableRootPath + EmbeddedStrings.DecodeString(8608); }
        }

        public string ThumbnailPath
        {
            get { return this.maxAvailableRootPath + EmbeddedStrings.DecodeString(8627); }
        }

        public string MusicPath
        {
            get { return this.maxAvailableRootPath + EmbeddedStrings.DecodeString(8648); }
        }

        public string PicturePath
        {
            get { return this.maxAvailableRootPath + EmbeddedStrings.DecodeString(8663); }
        }

        public string VideoPath
        {
            get { return this.maxAvailableRootPath + EmbeddedStrings.DecodeString(8692); }
        }

        public string DownloadPath
        {
            get { return this.maxAvailableRootPath + EmbeddedStrings.DecodeString(8711); }
        }
    }
}
