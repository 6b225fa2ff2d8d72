/*
 * Keeps per-category counts and byte sizes for a connected mobile device, filled in by an
 * asynchronous load task. Load queues a LoadStatisticsTask on a multithreaded-apartment gate and
 * returns it at once. The gate's Syncing event cancels the task when the USB link is not
 * connected. Otherwise the task reads the device session summary, parses nested dictionaries into
 * partial counts, and sums them into new music, movie and photo items on the owner. It then
 * reports progress in three steps and, on success, returns the state to Idle and bumps
 * SyncVersion.
 */
using System;

namespace App.Media {
    class MobileDataStatistics : ZALRELIN.Device.IDataStatistics, ZALRELIN.Device.IMobileReadSync {
        /// <summary>
        /// Read by the load task; a null device makes every load fail at once.
        /// </summary>
        private MobileDevice device;
        private StatItem contacts;
        private StatItem sms;
        private StatItem mms;
        private StatItem appInfo;
        private StatItem photos;
        private StatItem musics;
        private StatItem movies;
        private StatItem calllog;
        private StatItem events;
        private StatItem medias;
        private StatItem playlists;
        private StatItem books;
        /// <summary>
        /// Written only by the load task: Syncing while it runs, Aborted on a device or parse
        /// failure, Idle on success.
        /// </summary>
        private ZALRELIN.Device.SyncState syncState;
        /// <summary>
        /// Rises by one after each fully successful load only, so a caller that compares it against
        /// a value it saved can tell that fresh numbers arrived.
        /// </summary>
        private int syncVersion;
        /// <summary>
        /// All load tasks run through this gate; its Syncing event is hooked in the constructor so
        /// the link check applies to each queued task.
        /// </summary>
        private ApartmentGate gate = new ApartmentGate(System.Threading.ApartmentState.MTA, true, null);

        public MobileDataStatistics(MobileDevice device) {
            this.device = device;

            // Every category starts as an empty item with zero count and size, so the properties
            // never return null, even before any load.
            contacts = new StatItem();
            sms = new StatItem();
            mms = new StatItem();
            photos = new StatItem();
            movies = new StatItem();
            musics = new StatItem();
            appInfo = new StatItem();
            events = new StatItem();
            calllog = new StatItem();
            medias = new StatItem();
            playlists = new StatItem();
            books = new StatItem();

            gate.Syncing +=
                OnGateSyncing;
        }

        private void OnGateSyncing(object sender,
                                   SyncingEventArgs args
        ) {
            // Any status other than Connected cancels the pending sync, so the gate's cancellation
            // is tied to the USB link state rather than to the task itself.
            if ((device.UsbConnection.Status !=
                 ZALRELIN.Device.DeviceConnectionStatus.Connected)) {
                args.Cancel = true;
            }
        }

        /// <summary>
        /// Returns the queued task without waiting; the result arrives later through the callback
        /// and the task's SyncResult.
        /// </summary>
        public ZALRELIN.Device.IAsyncTask Load(ZALRELIN.Device.SyncCompletedHandler callback, object userState) {
            LoadStatisticsTask task =
                new LoadStatisticsTask(this, callback, userState);
            gate.Enqueue(task);

            return task;
        }

        public ZALRELIN.Device.IStatItem Contacts {
            get {
                return contacts;
            }
        }

        public ZALRELIN.Device.IStatItem Sms {
            get {
                return sms;
            }
        }

        public ZALRELIN.Device.IStatItem MMS {
            get {
                return mms;
            }
        }

        public ZALRELIN.Device.IStatItem AppInfo {
            get {
                return appInfo;
            }
        }

        public ZALRELIN.Device.IStatItem Photos {
            get {
                return photos;
            }
        }

        /// <summary>
        /// The load task swaps in a new object instead of changing this one, so a reference taken
        /// before a load keeps showing the old numbers.
        /// </summary>
        public ZALRELIN.Device.IStatItem Musics {
            get {
                return musics;
            }
        }

        public ZALRELIN.Device.IStatItem Movies {
            get {
                return movies;
            }
        }

        public ZALRELIN.Device.IStatItem Calllog {
            get {
                return calllog;
            }
        }

        public ZALRELIN.Device.IStatItem Events {
            get {
                return events;
            }
        }

        public ZALRELIN.Device.IStatItem Medias {
            get {
                return medias;
            }
        }

        public ZALRELIN.Device.IStatItem Playlists {
            get {
                return playlists;
            }
        }

        public ZALRELIN.Device.IStatItem Books {
            get {
                return books;
            }
        }

        public ZALRELIN.Device.SyncState SyncState {
            get {
                return syncState;
            }
        }

        public int SyncVersion {
            get {
                return syncVersion;
            }
        }

        /// <summary>
        /// Fixed values: this source offers only data statistics, and only the Load method.
        /// </summary>
        public ZALRELIN.Device.MobileSyncSupports SyncSupports {
            get {
                return ZALRELIN.Device.MobileSyncSupports.DataStatistics;
            }
        }

        public ZALRELIN.Device.MobileSyncMethods SupportSyncMethods {
            get {
                return ZALRELIN.Device.MobileSyncMethods.Load;
            }
        }

        /// <summary>
        /// One load run; its part fields hold the raw per-key counts until OnExecute sums them into
        /// the owner's totals.
        /// </summary>
        private class LoadStatisticsTask : SingleSyncTask {
            private MobileDataStatistics owner;
            private StatItem musicPart1;
            private StatItem videoPart1;
            private StatItem videoPart2;
            private StatItem videoPart3;
            private StatItem musicPart2;
            private StatItem videoPart4;
            private StatItem musicPart3;
            private StatItem videoPart5;
            private StatItem musicPart4;
            private StatItem photoPart1;
            private StatItem photoPart2;
            private StatItem rootStat;
            private
                StatItem books;

            public LoadStatisticsTask(
                MobileDataStatistics owner,
                ZALRELIN.Device.SyncCompletedHandler callback, object userState
            )
                : base(owner, userState,
                    callback) {
                if ((owner == null)) {
                    throw new ArgumentNullException(StringTable.ReadString(2609));
                }

                this.owner = owner;

                // All parts start at zero, so any key that ParseStatistics does not find adds
                // nothing to the sums.
                musicPart1 = new StatItem();
                videoPart1 = new StatItem();
                videoPart2 = new StatItem();
                videoPart3 = new StatItem();
                musicPart2 = new StatItem();
                musicPart4 = new StatItem();
                videoPart4 = new StatItem();
                musicPart3 = new StatItem();
                videoPart5 = new StatItem();
                musicPart4 = new StatItem();
                photoPart1 = new StatItem();
                photoPart2 = new StatItem();
                rootStat = new StatItem();
                books = new StatItem();
            }

            protected override void OnExecute() {
                // Marked Syncing before the device check, so every early exit below has to
                // overwrite the state itself.
                owner.syncState = ZALRELIN.Device.SyncState.Syncing;
                int errors = 0;
                int step = 0;
                int totalSteps = 3;

                MobileDevice device = owner.device;
                if (device == null) {
                    owner.syncState = ZALRELIN.Device.SyncState.Aborted;
                    SyncResult = ZALRELIN.Device.SyncResult.Failure;

                    ErrorText = StringTable.ReadString(2259);
                    NotifyComplete();
                    return;
                }

                // A failed summary read or a bad cast inside the parse lands in this catch and is
                // logged, so the caller sees a Failure result and gets no exception.
                ZALRELIN.Serialization.NSDictionary info;
                try {
                    info = device.ActiveSession.Summary;
                    if ((!ParseStatistics(info))) {
                        owner.syncState = ZALRELIN.Device.SyncState.Aborted;
                        SyncResult = ZALRELIN.Device.SyncResult.Failure;
                        NotifyComplete();
                        return;
                    }
                }
                catch (Exception ex) {
                    ZALRELIN.Common.Loger.WriteLine(string.Format(StringTable.ReadString(2294), ex.Message),
                        ZALRELIN.Common.LogLevel.Error);
                    owner.syncState = ZALRELIN.Device.SyncState.Aborted;
                    SyncResult = ZALRELIN.Device.SyncResult.Failure;
                    NotifyComplete();
                    return;
                }

                // Sums the parts: for example, music counts of 10, 0, 5 and 2 give 17 songs, and
                // their sizes add up the same way in a long.
                owner.musics = new StatItem(
                    musicPart1.Count + musicPart4.Count +
                    musicPart3.Count + musicPart2.Count,
                    musicPart1.Size + musicPart4.Size +
                    musicPart3.Size + musicPart2.Size);
                owner.movies = new StatItem(
                    videoPart1.Count + videoPart2.Count +
                    videoPart3.Count + videoPart4.Count +
                    videoPart5.Count,
                    videoPart1.Size + videoPart2.Size +
                    videoPart3.Size + videoPart4.Size +
                    videoPart5.Size);
                owner.photos = new StatItem(
                    photoPart2.Count + photoPart1.Count,
                    photoPart2.Size + photoPart1.Size);

                // Progress uses integer division over three steps: 1*100/3 = 33, then 66, then
                // 100.
                step++;

                ZALRELIN.Device.SyncResult result = SyncResult;
                // When the helper returns true, the task keeps the result it wrote back and
                // finishes at once, skipping the later steps and the success branch.
                if (SyncStateHelper.TryReportProgress(this,
                    ref result, ref errors, step * 100 / totalSteps)) {
                    SyncResult = result;
                    NotifyComplete();
                    return;
                }

                step++;

                if (SyncStateHelper.TryReportProgress(this,
                    ref result, ref errors, step * 100 / totalSteps)) {
                    SyncResult = result;
                    NotifyComplete();
                    return;
                }

                step++;

                result = SyncResult;
                if (SyncStateHelper.TryReportProgress(this,
                    ref result, ref errors, step * 100 / totalSteps)) {
                    SyncResult = result;
                    NotifyComplete();
                    return;
                }

                // Only a run that gets past all three progress checks records Success, goes back
                // to Idle and raises the version.
                SyncResult = ZALRELIN.Device.SyncResult.Success;
                owner.syncState = ZALRELIN.Device.SyncState.Idle;
                owner.syncVersion++;

                NotifyComplete();
            }

            /// <summary>
            /// Returns false only when the summary is null; a missing or unreadable statistics
            /// entry still returns true and leaves all parts at zero.
            /// </summary>
            protected bool ParseStatistics(ZALRELIN.Serialization.NSDictionary info) {
                if ((info == null)) {
                    return false;
                }
                ZALRELIN.Serialization.NSDictionary stats;
                try {
                    // The indexer and cast sit inside a try, so a missing key or a value that is
                    // not a dictionary both yield null.
                    stats = (ZALRELIN.Serialization.NSDictionary)info[
                        StringTable.ReadString(2355)];
                }
                catch {
                    stats = null;
                }

                if ((stats != null)) {
                    rootStat =
                        ReadStatItem(stats, StringTable.ReadString(2368));
                    object photoValue;
                    if ((stats.TryGetValue(StringTable.ReadString(2391), out photoValue))) {
                        if ((photoValue != null)) {
                            // This cast sits outside any try here, so a value that is not a
                            // dictionary throws up to OnExecute's catch.
                            ZALRELIN.Serialization.NSDictionary photoDict = (ZALRELIN.Serialization.NSDictionary)photoValue;
                            if ((photoDict != null)) {
                                photoPart1 = ReadStatItem(photoDict, StringTable.ReadString(2402));
                                photoPart2 = ReadStatItem(photoDict, StringTable.ReadString(2391));
                            }
                        }
                    }
                    object mediaValue;
                    if ((stats.TryGetValue(StringTable.ReadString(2423), out mediaValue))) {
                        if ((mediaValue != null)) {
                            ZALRELIN.Serialization.NSDictionary mediaDict = (ZALRELIN.Serialization.NSDictionary)mediaValue;
                            if ((mediaDict != null)) {
                                musicPart1 =
                                    ReadStatItem(mediaDict, StringTable.ReadString(2434));
                                videoPart1 =
                                    ReadStatItem(mediaDict, StringTable.ReadString(2115));
                                videoPart2 =
                                    ReadStatItem(mediaDict, StringTable.ReadString(2445));
                                videoPart3 =
                                    ReadStatItem(mediaDict, StringTable.ReadString(2464));
                                musicPart2 =
                                    ReadStatItem(mediaDict, StringTable.ReadString(1339));
                                videoPart4 =
                                    ReadStatItem(mediaDict, StringTable.ReadString(2485));
                                musicPart3 =
                                    ReadStatItem(mediaDict, StringTable.ReadString(2510));
                                videoPart5 =
                                    ReadStatItem(mediaDict, StringTable.ReadString(2525));
                                musicPart4 =
                                    ReadStatItem(mediaDict, StringTable.ReadString(2550));
                            }
                        }
                    }
                }
                return true;
            }

            private StatItem ReadStatItem(
                object value
            ) {
                // The cast runs before the try, so a value that is not a dictionary throws to the
                // caller.
                ZALRELIN.Serialization.NSDictionary dict = (ZALRELIN.Serialization.NSDictionary)value;
                if ((dict != null)) {
                    try {
                        // The count has to be a boxed int exactly, while the size passes through
                        // Convert and accepts any numeric type; a failure in either gives zero for
                        // both.
                        int count = (int)dict[StringTable.ReadString(2569)];
                        long size =
                            System.Convert.ToInt64(dict[StringTable.ReadString(2582)]);
                        return new StatItem(count, size);
                    }
                    catch {
                    }
                }
                return new StatItem(0, 0);
            }

            private StatItem ReadStatItem(
                ZALRELIN.Serialization.NSDictionary dict, string key
            ) {
                object value;
                // A missing key or a null value gives an empty item, not an exception.
                if ((dict.TryGetValue(key, out value))) {
                    if ((value != null)) {
                        return ReadStatItem(value);
                    }
                }
                return new StatItem(0, 0);
            }
        }
    }
}
