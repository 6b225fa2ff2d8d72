using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace App.Media
{
    /// <summary>
    /// App.Media's hidden string table. Its encoded resource and decoder are not part of this
    /// source, so no entry can be read.
    /// </summary>
    internal static class StringTable
    {
        internal static string ReadString(int index)
        {
            throw new NotSupportedException("The hidden string table is not part of this source (entry " + index + ").");
        }
    }

    /// <summary>
    /// Reads App.Media's hidden embedded resources; their decoder is not part of this source.
    /// </summary>
    internal static class ResourceStreamReader
    {
        internal static byte[] ReadAll(long key, System.IO.Stream stream)
        {
            throw new NotSupportedException("The hidden resource decoder is not part of this source.");
        }
    }

    /// <summary>
    /// The media kinds of the device's library, one bit each (see MediaLibrarySync.ToInternalCategory):
    /// Read music, Write videos, Execute podcasts, Delete audiobooks, Create iTunes U, Modify TV
    /// shows, Share music videos, Admin home videos.
    /// </summary>
    [Flags]
    internal enum AccessFlags
    {
        None = 0,
        Read = 0x01,
        Write = 0x02,
        Execute = 0x04,
        Delete = 0x08,
        Create = 0x10,
        Modify = 0x20,
        Share = 0x40,
        Admin = 0x80,
        All = Read | Write | Execute | Delete | Create | Modify | Share | Admin,
    }

    /// <summary>
    /// A media source that is opened for a run of work and closed after it.
    /// </summary>
    internal interface IStatusControl
    {
        /// <summary>Opens the source or reloads it when it changed; false when it can't be used.</summary>
        bool CheckAccess(ISyncCallback report);
        void Start();
        void Stop();
    }

    /// <summary>
    /// The device's media database engine (the iTunesDB object behind DeviceSyncHelper).
    /// </summary>
    internal interface IDeviceStorage
    {
        /// <summary>
        /// The calls below are the engine's COM methods: each returns 0 on success and an HRESULT
        /// otherwise.
        /// </summary>
        int WriteData(byte[] data, int length, CipherKeyType keyType, int format);
        int GetCount(out int count);
        int GetItemAt(int index, out long id);
        int GetVersion(long id, out int childCount);
        int GetChild(long id, int index, out long childId);
        int LinkObject(long id, long childId);
        int UpdateDetails(long id, int kind, int flags, int headerSize, int isPodcast, int sortOrder, long parentId, int mediaKind, int action, int reserved, int timestamp, string name);
    }

    /// <summary>
    /// A library record that can be sorted by name (genres, artists, albums, composers, tracks).
    /// </summary>
    internal interface AlbumListItem : Candidate
    {
    }

    /// <summary>
    /// A track's metadata as the library reads and writes it (MediaMetaInfo).
    /// </summary>
    internal interface IMediaMetaInfo
    {
    }

    /// <summary>
    /// A media item of an iOS device's library (SyncMediaItem).
    /// </summary>
    internal interface IIOSMedia : IPlayableMedia
    {
    }

    /// <summary>
    /// A manager that hands its device's media source to the items it holds (MediaLibrarySync).
    /// </summary>
    internal interface ISyncSource
    {
    }

    /// <summary>
    /// Off, on, or neither (automatic).
    /// </summary>
    internal enum BinaryState
    {
        Auto,
        Off,
        On,
    }

    /// <summary>
    /// Runs queued operations one at a time, in the order they came, on its own worker thread of
    /// the given apartment. Before each one it raises Syncing, whose handler may cancel it.
    /// </summary>
    internal class ApartmentGate : IDisposable
    {
        private readonly Queue<IRefreshable> queue = new Queue<IRefreshable>();
        private readonly ApartmentState apartment;
        private readonly bool background;
        private readonly object syncRoot;
        private Thread worker;
        private bool disposed;

        public event StatusChangedHandler Syncing;

        public ApartmentGate(ApartmentState apartment, bool background, object syncRoot)
        {
            this.apartment = apartment;
            this.background = background;
            this.syncRoot = syncRoot ?? new object();
        }

        public object SyncRoot2
        {
            get { return syncRoot; }
        }

        public bool IsDisposed
        {
            get { return disposed; }
        }

        public void Enqueue(IRefreshable operation)
        {
            lock (queue)
            {
                if (disposed)
                    throw new ObjectDisposedException(GetType().Name);
                queue.Enqueue(operation);
                if (worker == null)
                {
                    worker = new Thread(Run);
                    worker.IsBackground = background;
                    worker.SetApartmentState(apartment);
                    worker.Start();
                }
                Monitor.Pulse(queue);
            }
        }

        private void Run()
        {
            while (true)
            {
                IRefreshable operation;
                lock (queue)
                {
                    while (queue.Count == 0 && !disposed)
                        Monitor.Wait(queue);
                    if (disposed)
                        return;
                    operation = queue.Dequeue();
                }
                try
                {
                    SyncingEventArgs args = new SyncingEventArgs(operation);
                    StatusChangedHandler syncing = Syncing;
                    if (syncing != null)
                        syncing(this, args);
                    if (!args.Cancel)
                        operation.Refresh();
                }
                catch (Exception ex)
                {
                    Loger.Write(ex);
                }
            }
        }

        /// <summary>
        /// Operations still queued are dropped; the one running finishes.
        /// </summary>
        public void Dispose()
        {
            lock (queue)
            {
                disposed = true;
                queue.Clear();
                Monitor.Pulse(queue);
            }
        }
    }

    /// <summary>
    /// The iPod's device information (IPodDevice).
    /// </summary>
    internal interface iPodDeviceInfo
    {
    }

    /// <summary>
    /// A playlist of the device's library as the library reads and writes it: a row of the
    /// library's database (IsSql), a playlist file, or a record of the engine's iTunesDB.
    /// </summary>
    internal class DeviceItem : IPlaylistInfo
    {
        public DeviceItem()
        {
        }

        public DeviceItem(long id, string name, string title, DateTime dateAdded, bool isCompressed, bool isLocked, int playOrder, bool shuffled, bool shuffleItems)
        {
            Id = id;
            Path = name;
            Title = title;
            DateAdded = dateAdded;
            IsCompressed = isCompressed;
            IsLocked = isLocked;
            PlayOrder = playOrder;
            Shuffled = shuffled;
            ShuffleItems = shuffleItems;
        }

        /// <summary>The playlist's id.</summary>
        public long Id { get; set; }
        /// <summary>The playlist's name.</summary>
        public string Path { get; set; }
        public string Title { get; set; }
        public DateTime DateAdded { get; set; }
        public DateTime DateModified { get; set; }
        public byte[] Artwork { get; set; }
        public byte[] Thumbnail { get; set; }
        /// <summary>A smart playlist, whose tracks follow its rules.</summary>
        public bool IsRepeating { get; set; }
        public bool IsCompressed { get; set; }
        public bool IsLocked { get; set; }
        public int PlayOrder { get; set; }
        public bool Shuffled { get; set; }
        public bool ShuffleItems { get; set; }
        public ItemAction Playlist { get; set; }
        public long PositionEnd { get; set; }

        public int MediaKind { get; set; }
        public long ParentId { get; set; }
        /// <summary>Made in this session and not yet in the engine's library.</summary>
        public bool IsNew { get; set; }
        /// <summary>Stored in the library's database rather than in a playlist file.</summary>
        public bool IsSql { get; set; }
        /// <summary>Generated by the device (a smart playlist): it is not changed.</summary>
        public bool IsTempMetada { get; set; }
    }

    /// <summary>
    /// The base of the device's media managers (music, videos, the library's playlists): the
    /// device, its media source, and the two gates that its loads and its saves run on.
    /// </summary>
    internal abstract class SyncWatcherBase : IDisposable
    {
        private readonly MobileDevice device;
        private readonly ApartmentGate primarySource;
        private readonly ApartmentGate secondarySource;
        private readonly MediaType mediaType;

        protected SyncWatcherBase(MobileDevice device, ApartmentGate primarySource, ApartmentGate secondarySource)
            : this(device, primarySource, secondarySource, MediaType.Media)
        {
        }

        protected SyncWatcherBase(MobileDevice device, ApartmentGate primarySource, ApartmentGate secondarySource, MediaType mediaType)
        {
            this.device = device;
            this.primarySource = primarySource;
            this.secondarySource = secondarySource;
            this.mediaType = mediaType;
        }

        public MobileDevice Device
        {
            get { return device; }
        }

        /// <summary>The gate that loads run on.</summary>
        public ApartmentGate PrimarySource
        {
            get { return primarySource; }
        }

        /// <summary>The gate that saves run on.</summary>
        public ApartmentGate SecondarySource
        {
            get { return secondarySource; }
        }

        /// <summary>
        /// The device's media library, from the session made at connection; null before one.
        /// </summary>
        public IMediaSource Media
        {
            get
            {
                DeviceDescriptor session = device.ActiveSession;
                return session != null ? session.BackupSource : null;
            }
        }

        public void Dispose()
        {
            ReleaseResources(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void ReleaseResources(bool disposing)
        {
        }
    }
}

namespace ZALRELIN.Device.IOS
{
    /// <summary>
    /// The text tags of a track, the keys of its property store.
    /// </summary>
    internal enum MediaPropertyKind
    {
        Name,
        Title,
        TitleAnnotation_PATH,
        SortName,
        Artist,
        SortArtist,
        AlbumArtist,
        SortAlbumArtist,
        Album,
        SortAlbum,
        Composer,
        SortComposer,
        Genre,
        Grouping,
        Description,
        Category,
        ShowName,
        ContentRating,
        MovieExtraInfo,
        MediaFileAlbum,
        MediaFileAlbumSeries,
        MediaFileGrouping,
    }

    /// <summary>
    /// A track's text tags by kind.
    /// </summary>
    internal interface IMediaPropertyDictionary : ICollection
    {
        string this[MediaPropertyKind key] { get; set; }
        bool TryGetValue(MediaPropertyKind key, out string value);
        bool Contains(MediaPropertyKind key);
        void Add(MediaPropertyKind key, string value);
        void Remove(MediaPropertyKind key);
    }
}
