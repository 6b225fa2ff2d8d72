/*
 * Reads a photo library SQLite database and turns its album and asset rows into the app's
 * playlist, album, media and favorite records. MediaLibraryReader opens a SqliteHelper on the
 * given path. Each public getter runs a query, copies every row into a target object through a
 * CopyTo method on a nested row type, and keeps rows by the ToggleState that CopyTo assigned.
 * Album-scoped asset queries need entity ids from the primary key table, which EnsureEntities
 * loads once on first use. The iOS major version chooses the album query text and how an asset id
 * is bound, and Dispose closes the helper.
 */
namespace App.Contacts
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Drawing;
    using System.IO;
    using ZALRELIN.Common;
    using ZALRELIN.Common.Data;
    using ZALRELIN.Device;
    using DORLAVIO.Localization;

    /// <summary>
    /// One instance holds one SqliteHelper for one database path. The cached entity list and the
    /// ids taken from it last for the life of the instance, so a database that changes underneath
    /// is not re-read.
    /// </summary>
    internal class MediaLibraryReader : IDeviceSession, IDisposable
    {
        private ZALRELIN.Common.Data.SqliteHelper sqliteHelper;
        private string databasePath;
        /// <summary>
        /// Null until EnsureEntities first runs on an existing database file, then filled and never
        /// reloaded.
        /// </summary>
        private List<EntityRecord> entities;
        private int rootEntityId;
        /// <summary>
        /// These three ids stay at zero until EnsureEntities finds a matching entity row; a missing
        /// entity leaves its id at zero.
        /// </summary>
        private int albumEntityId;
        private int assetEntityId;
        private Version iosVersion;
        private const int InvalidId = -1;
        /// <summary>
        /// Aliases each column to the field names EntityRecord declares (id, name, max, super).
        /// </summary>
        private const string PrimaryKeyQuery = "select Z_ENT as id, Z_NAME as name, Z_MAX as max, Z_SUPER as super from Z_PRIMARYKEY";
        private const string CountQuery = "select count(*) as count from ZGENERICASSET";
        private const string AlbumSelect = "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid";
        /// <summary>
        /// The left join keeps albums whose key asset row is absent; for those, keyphotouid comes
        /// back null and ToGuid turns it into Guid.Empty.
        /// </summary>
        private const string AlbumQuery = "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid from ZGENERICALBUM as album left join ZGENERICASSET as asset on album.ZKEYASSET=asset.Z_PK";
        /// <summary>
        /// Same as AlbumQuery, but keeps only rows whose ZTRASHEDSTATE is 0.
        /// </summary>
        private const string AlbumQueryNotTrashed = "select album.Z_PK as id, album.ZUUID as uid, album.ZKIND as kind, album.ZCACHEDCOUNT as photocount, album.ZTITLE as title, album.ZKEYASSET as keyphoto, asset.ZUUID as keyphotouid from ZGENERICALBUM as album left join ZGENERICASSET as asset on album.ZKEYASSET=asset.Z_PK where album.ZTRASHEDSTATE = 0";
        private const string AssetSelect = "select asset.Z_PK as id, ZUUID as uid, ZKIND as kind, ZDIRECTORY as directory, ZFILENAME as filename, ZTHUMBNAILINDEX as thumbnailindex, ROUND(asset.ZDATECREATED) as createdtime, ROUND(asset.ZMODIFICATIONDATE) as modifiedtime,  ZSAVEDASSETTYPE as assetype, ZCOMPLETE as complete, addasset.ZORIGINALFILESIZE as filesize, asset.ZLOCATIONDATA as locationdata, addasset.ZORIGINALWIDTH as width, addasset.ZORIGINALHEIGHT as height, ZDURATION as duration";
        /// <summary>
        /// The left join keeps assets that have no ZADDITIONALASSETATTRIBUTES row; size, width and
        /// height are then null for them.
        /// </summary>
        private const string AssetFrom = " from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET";
        private const string AssetQuery = "select asset.Z_PK as id, ZUUID as uid, ZKIND as kind, ZDIRECTORY as directory, ZFILENAME as filename, ZTHUMBNAILINDEX as thumbnailindex, ROUND(asset.ZDATECREATED) as createdtime, ROUND(asset.ZMODIFICATIONDATE) as modifiedtime,  ZSAVEDASSETTYPE as assetype, ZCOMPLETE as complete, addasset.ZORIGINALFILESIZE as filesize, asset.ZLOCATIONDATA as locationdata, addasset.ZORIGINALWIDTH as width, addasset.ZORIGINALHEIGHT as height, ZDURATION as duration from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET";
        /// <summary>
        /// ZDATECREATED and ZMODIFICATIONDATE are rounded in SQL before they reach the double
        /// fields of AssetRow. Rows are ordered by primary key so the order stays stable between
        /// calls.
        /// </summary>
        private const string AssetBySavedTypeQuery = "select asset.Z_PK as id, ZUUID as uid, ZKIND as kind, ZDIRECTORY as directory, ZFILENAME as filename, ZTHUMBNAILINDEX as thumbnailindex, ROUND(asset.ZDATECREATED) as createdtime, ROUND(asset.ZMODIFICATIONDATE) as modifiedtime,  ZSAVEDASSETTYPE as assetype, ZCOMPLETE as complete, addasset.ZORIGINALFILESIZE as filesize, asset.ZLOCATIONDATA as locationdata, addasset.ZORIGINALWIDTH as width, addasset.ZORIGINALHEIGHT as height, ZDURATION as duration from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET where asset.ZSAVEDASSETTYPE = @savedassettype order by asset.Z_PK ASC";
        private const string AssetByUuidQuery = "select asset.Z_PK as id, ZUUID as uid, ZKIND as kind, ZDIRECTORY as directory, ZFILENAME as filename, ZTHUMBNAILINDEX as thumbnailindex, ROUND(asset.ZDATECREATED) as createdtime, ROUND(asset.ZMODIFICATIONDATE) as modifiedtime,  ZSAVEDASSETTYPE as assetype, ZCOMPLETE as complete, addasset.ZORIGINALFILESIZE as filesize, asset.ZLOCATIONDATA as locationdata, addasset.ZORIGINALWIDTH as width, addasset.ZORIGINALHEIGHT as height, ZDURATION as duration from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET where [ZUUID] = @id";
        /// <summary>
        /// A composite format string: {0} and {1} must be filled with entity numbers before the
        /// query can run, because they form part of the join table and column names.
        /// </summary>
        private const string AssetByAlbumQuery = "select asset.Z_PK as id, ZUUID as uid, ZKIND as kind, ZDIRECTORY as directory, ZFILENAME as filename, ZTHUMBNAILINDEX as thumbnailindex, ROUND(asset.ZDATECREATED) as createdtime, ROUND(asset.ZMODIFICATIONDATE) as modifiedtime,  ZSAVEDASSETTYPE as assetype, ZCOMPLETE as complete, addasset.ZORIGINALFILESIZE as filesize, asset.ZLOCATIONDATA as locationdata, addasset.ZORIGINALWIDTH as width, addasset.ZORIGINALHEIGHT as height, ZDURATION as duration from ZGENERICASSET as asset left join ZADDITIONALASSETATTRIBUTES as addasset on asset.Z_PK = addasset.ZASSET left join Z_{0}ASSETS as assets on assets.Z_{1}ASSETS = asset.Z_PK where assets.Z_{0}ALBUMS = @id order by asset.Z_PK ASC ";
        private readonly Guid reservedFolderId = new Guid(StringDecoder.DecodeString(15079));
        private readonly Guid libraryFolderId = new Guid(StringDecoder.DecodeString(15152));

        public MediaLibraryReader(Version iosVersion, string databasePath)
        {
            this.iosVersion = iosVersion;
            this.databasePath = databasePath;
            // Only the path is stored; the helper reads with tick-based dates of unspecified kind.
            this.sqliteHelper = new ZALRELIN.Common.Data.SqliteHelper(databasePath, SQLiteDateFormats.Ticks, DateTimeKind.Unspecified);
        }

        ~MediaLibraryReader()
        {
            // The finalizer passes false, so it closes nothing; only an explicit Dispose call
            // closes the helper.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.sqliteHelper.Close();
            }
        }

        /// <summary>
        /// Does nothing while the database file is missing, so in that case entities stays null and
        /// the ids stay zero. On the first call with the file present, it reads every entity row
        /// and stores the super value of the first row whose name matches each of the three
        /// predicates.
        /// </summary>
        private void EnsureEntities()
        {
            if (this.IsOpen)
            {
                if (this.entities == null)
                {
                    this.entities = this.QueryEntities();
                    // List.Find returns the first match, so if two rows have the same name, only
                    // the earlier one counts.
                    EntityRecord entity = this.entities.Find(new Predicate<EntityRecord>(this.IsRootEntity));
                    if (entity != null)
                    {
                        this.rootEntityId = entity.super;
                    }
                    entity = this.entities.Find(new Predicate<EntityRecord>(this.IsAlbumEntity));
                    if (entity != null)
                    {
                        this.albumEntityId = entity.super;
                    }
                    entity = this.entities.Find(new Predicate<EntityRecord>(this.IsAssetEntity));
                    if (entity != null)
                    {
                        this.assetEntityId = entity.super;
                    }
                }
            }
        }

        /// <summary>
        /// Each name match ignores case under the current culture.
        /// </summary>
        private bool IsRootEntity(EntityRecord entity) =>
            string.Equals(entity.name, StringDecoder.DecodeString(9769), StringComparison.CurrentCultureIgnoreCase);

        private bool IsAlbumEntity(EntityRecord entity) =>
            string.Equals(entity.name, StringDecoder.DecodeString(9780), StringComparison.CurrentCultureIgnoreCase);

        private bool IsAssetEntity(EntityRecord entity) =>
            string.Equals(entity.name, StringDecoder.DecodeString(9799), StringComparison.CurrentCultureIgnoreCase);

        /// <summary>
        /// Only checks that the file exists at the path; it says nothing about whether the helper's
        /// connection is usable.
        /// </summary>
        public bool IsOpen =>
            File.Exists(this.databasePath);

        public int CountItems() =>
            this.sqliteHelper.ExecuteIntScalar(StringDecoder.DecodeString(9810), new SQLiteParameter[0]);

        /// <summary>
        /// Keeps only playlists that CopyTo marked Disabled, that is, the Favorites, Shared,
        /// Moments and Library kinds; every other kind is marked Enabled and dropped here. Album
        /// rows stay in query order, and a synthetic library entry is added at the front only when
        /// no Library row exists.
        /// </summary>
        public IList<MediaFolder.Playlist2> GetPlaylists()
        {
            List<MediaFolder.Playlist2> list = new List<MediaFolder.Playlist2>();
            MediaFolder.Playlist2 libraryPlaylist = null;
            IList<AlbumRow> rows = this.QueryAlbums();
            foreach (AlbumRow row in rows)
            {
                MediaFolder.Playlist2 playlist = new MediaFolder.Playlist2();
                row.CopyTo(playlist);
                if (playlist.State == ToggleState.Disabled)
                {
                    list.Add(playlist);
                }
                // Library rows are already in the list, because CopyTo marks them Disabled.
                // Renaming here changes that same object, so the list entry shows the new title.
                if (row.kind == AlbumKind.Library)
                {
                    // A Library row with a null or empty title gets the localized default name.
                    if (string.IsNullOrEmpty(playlist.Title))
                    {
                        playlist.Title = ML.GetText(StringDecoder.DecodeString(9897), StringDecoder.DecodeString(9930));
                    }
                    libraryPlaylist = playlist;
                }
            }
            if (libraryPlaylist == null)
            {
                // The synthetic entry uses record number -1 and the fixed libraryFolderId, so
                // callers can tell it apart from a row read from the database.
                libraryPlaylist = new MediaFolder.Playlist2(-1, this.libraryFolderId, ML.GetText(StringDecoder.DecodeString(9897), StringDecoder.DecodeString(9930)), MediaFolderCategory.Library, ToggleState.Disabled);
                list.Insert(0, libraryPlaylist);
            }
            return list;
        }

        /// <summary>
        /// The reverse of the GetPlaylists filter: only rows that CopyTo(Album) marked Enabled are
        /// kept, which are the Imports, Trash, People and Places kinds. An empty album table gives
        /// an empty list, not null.
        /// </summary>
        public IList<AlbumSource.Album> GetAlbums()
        {
            List<AlbumSource.Album> list = new List<AlbumSource.Album>();
            IList<AlbumRow> rows = this.QueryAlbums();
            foreach (AlbumRow row in rows)
            {
                AlbumSource.Album album = new AlbumSource.Album();
                row.CopyTo(album);
                if (album.State == ToggleState.Enabled)
                {
                    list.Add(album);
                }
            }
            return list;
        }

        /// <summary>
        /// Each asset row becomes a MediaRecord in the order the query returns them; see
        /// QueryAssets(MediaFolder) for how the folder's category picks the query.
        /// </summary>
        public IList<MediaItem.MediaRecord> GetAssetsInFolder(MediaFolder folder)
        {
            List<MediaItem.MediaRecord> list = new List<MediaItem.MediaRecord>();
            foreach (AssetRow row in this.QueryAssets(folder))
            {
                MediaItem.MediaRecord record = new MediaItem.MediaRecord();
                row.CopyTo(record);
                list.Add(record);
            }
            return list;
        }

        /// <summary>
        /// The album's RecordNumber is used as the album key, and each row becomes a favorite
        /// record that carries only a fresh number, the asset GUID and a category.
        /// </summary>
        public IList<FavoriteItem.ItemRecord> GetAssetsInAlbum(AlbumSource album)
        {
            var list = new List<FavoriteItem.ItemRecord>();
            foreach (AssetRow row in this.QueryAssets(album))
            {
                FavoriteItem.ItemRecord entry = new FavoriteItem.ItemRecord();
                row.CopyTo(entry);
                list.Add(entry);
            }
            return list;
        }

        /// <summary>
        /// Returns the first matching asset as a MediaRecord, or null when nothing matches or the
        /// helper returns null.
        /// </summary>
        public MediaItem.MediaRecord GetItemById(Guid itemGuid)
        {
            object id;
            // From iOS 8 onward the id is bound as the upper-case hyphenated text form, for
            // example 1b4e28ba-2fa1-11d2-883f-0016d3cca427 becomes
            // 1B4E28BA-2FA1-11D2-883F-0016D3CCA427. Earlier versions bind the bytes from
            // GuidHelper.GetBytes.
            if (this.iosVersion.Major >= 8)
            {
                id = itemGuid.ToString().ToUpper();
            }
            else
            {
                id = GuidHelper.GetBytes(itemGuid);
            }
            List<AssetRow> list = this.sqliteHelper.ExecuteDataList<AssetRow>(StringDecoder.DecodeString(9957), new SQLiteParameter[] { new SQLiteParameter(StringDecoder.DecodeString(11113), id) });
            if ((list != null) && (list.Count > 0))
            {
                MediaItem.MediaRecord record = new MediaItem.MediaRecord();
                list[0].CopyTo(record);
                return record;
            }
            return null;
        }

        private IList<AlbumRow> QueryAlbums()
        {
            // The same major-version check as in GetItemById picks which album query runs.
            if (this.iosVersion.Major >= 8)
            {
                return this.sqliteHelper.ExecuteDataList<AlbumRow>(StringDecoder.DecodeString(11120));
            }
            return this.sqliteHelper.ExecuteDataList<AlbumRow>(StringDecoder.DecodeString(11720));
        }

        /// <summary>
        /// Library folders list assets by saved asset type, with Photo bound as 256. Categories
        /// with no case of their own treat the folder's RecordNumber as an album key.
        /// </summary>
        private IList<AssetRow> QueryAssets(MediaFolder folder)
        {
            MediaFolderCategory category = folder.Category;
            switch (category)
            {
                case MediaFolderCategory.Library:
                    return this.sqliteHelper.ExecuteDataList<AssetRow>(StringDecoder.DecodeString(12260), new SQLiteParameter[] { new SQLiteParameter(StringDecoder.DecodeString(13516), (int)SavedAssetType.Photo) });

                case MediaFolderCategory.Favorite:
                    return this.sqliteHelper.ExecuteDataList<AssetRow>(StringDecoder.DecodeString(12260), new SQLiteParameter[] { new SQLiteParameter(StringDecoder.DecodeString(13516), DbType.AnsiString) });
            }
            return this.QueryAssets(folder.RecordNumber);
        }

        /// <summary>
        /// EnsureEntities must run before the format call, because the album and asset entity
        /// numbers are written into the SQL text as {0} and {1}. For example, with albumEntityId 25
        /// and assetEntityId 33, every {0} becomes 25 and every {1} becomes 33. The album key
        /// itself is bound as a parameter.
        /// </summary>
        private IList<AssetRow> QueryAssets(int albumId)
        {
            this.EnsureEntities();
            return this.sqliteHelper.ExecuteDataList<AssetRow>(string.Format(StringDecoder.DecodeString(13547), this.albumEntityId, this.assetEntityId), new SQLiteParameter[] { new SQLiteParameter(StringDecoder.DecodeString(11113), albumId) });
        }

        private IList<AssetRow> QueryAssets(AlbumSource album) =>
            this.QueryAssets(album.RecordNumber);

        private List<EntityRecord> QueryEntities() =>
            this.sqliteHelper.ExecuteDataList<EntityRecord>(StringDecoder.DecodeString(14909));

        /// <summary>
        /// byte arrays go through GuidHelper.Parse and Guid values are returned unchanged. A string
        /// goes to the Guid constructor, which throws FormatException on text that is not a GUID.
        /// Null and any other type give Guid.Empty.
        /// </summary>
        private static Guid ToGuid(object value)
        {
            if (value is byte[])
            {
                return GuidHelper.Parse((byte[])value);
            }
            if (value is string)
            {
                return new Guid((string)value);
            }
            if (value is Guid)
            {
                return (Guid)value;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// One row of the entity table. EnsureEntities matches on name and keeps super.
        /// </summary>
        private class EntityRecord
        {
            public int Id;
            public string name;
            public int super;
            public int max;
        }

        /// <summary>
        /// One album row. uid and keyphotouid are objects because they may arrive as a byte array
        /// or a string, depending on the database; ToGuid handles both.
        /// </summary>
        private class AlbumRow
        {
            public int Id;
            public object uid;
            public AlbumKind kind;
            public string title;
            public int photocount;
            public int keyphoto;
            public object keyphotouid;

            /// <summary>
            /// Kind decides both the category and the state. Library rows also get Number 0 in
            /// place of the row id, and the Favorites and Moments kinds get localized titles in
            /// place of the stored one.
            /// </summary>
            public void CopyTo(MediaFolder.Playlist2 target)
            {
                target.Number = this.Id;
                target.ItemGuid = ToGuid(this.uid);
                target.Title = this.title;
                target.KeyPhotoGuid = ToGuid(this.keyphotouid);
                switch (this.kind)
                {
                    case AlbumKind.Favorites:
                        target.FolderCategory = MediaFolderCategory.User;
                        target.State = ToggleState.Disabled;
                        target.Title = ML.GetText(StringDecoder.DecodeString(15225), StringDecoder.DecodeString(15264));
                        break;

                    case AlbumKind.Shared:
                        target.FolderCategory = MediaFolderCategory.SharedStream;
                        target.State = ToggleState.Disabled;
                        break;

                    case AlbumKind.Moments:
                        target.FolderCategory = MediaFolderCategory.Virtual;
                        target.State = ToggleState.Disabled;
                        target.Title = ML.GetText(StringDecoder.DecodeString(15287), StringDecoder.DecodeString(15318));
                        break;

                    case AlbumKind.Library:
                        target.Number = 0;
                        target.FolderCategory = MediaFolderCategory.Library;
                        target.State = ToggleState.Disabled;
                        break;

                    // Every kind not listed, including Default and Imports, is marked Enabled as a
                    // user-style folder, so GetPlaylists drops it.
                    default:
                        target.State = ToggleState.Enabled;
                        target.FolderCategory = MediaFolderCategory.Favorite;
                        break;
                }
            }

            /// <summary>
            /// The State values here are the opposite of the Playlist2 mapping. Only the four
            /// listed kinds are Enabled, and each gets its own SubClass; every other kind is
            /// Disabled with SubClass User.
            /// </summary>
            public void CopyTo(AlbumSource.Album target)
            {
                target.Number = this.Id;
                target.ItemGuid = ToGuid(this.uid);
                target.Title = this.title;
                target.KeyPhotoGuid = ToGuid(this.keyphotouid);
                switch (this.kind)
                {
                    case AlbumKind.Imports:
                        target.FolderCategory = MediaFolderCategory.Library;
                        target.SubClass = FavoriteSubClass.User;
                        target.State = ToggleState.Enabled;
                        break;

                    case AlbumKind.Trash:
                        target.FolderCategory = MediaFolderCategory.Library;
                        target.SubClass = FavoriteSubClass.Photos;
                        target.State = ToggleState.Enabled;
                        break;

                    case AlbumKind.People:
                        target.FolderCategory = MediaFolderCategory.Library;
                        target.SubClass = FavoriteSubClass.TimelinePhotos;
                        target.State = ToggleState.Enabled;
                        break;

                    case AlbumKind.Places:
                        target.FolderCategory = MediaFolderCategory.Library;
                        target.SubClass = FavoriteSubClass.Panoramas;
                        target.State = ToggleState.Enabled;
                        break;

                    default:
                        target.State = ToggleState.Disabled;
                        target.FolderCategory = MediaFolderCategory.Favorite;
                        target.SubClass = FavoriteSubClass.User;
                        break;
                }
            }
        }

        /// <summary>
        /// One asset row. locationdata must be exactly 16 bytes to be read as coordinates, and kind
        /// and assetype must hold the integer values of their enums.
        /// </summary>
        private class AssetRow
        {
            public int Id;
            public object uid;
            public string title;
            public string filename;
            public string directory;
            public long filesize;
            public AssetKind kind;
            public double createdtime;
            public double modifiedtime;
            public SavedAssetType assetype;
            public int thumbnailIndex;
            public byte[] locationdata;
            public int width;
            public int height;
            public int complete;
            public double duration;

            /// <summary>
            /// Copies the fields without checking them, then derives title, path and extension from
            /// filename. For example, directory DCIM/100APPLE with filename IMG_0001.JPG gives the
            /// path DCIM/100APPLE/IMG_0001.JPG, the extension JPG and, when the title is empty, the
            /// title IMG_0001.
            /// </summary>
            public void CopyTo(MediaItem.MediaRecord target)
            {
                target.Number = this.Id;
                target.ItemGuid = ToGuid(this.uid);
                target.Title = this.title;
                target.FileName = this.filename;
                // With a null or empty filename, Path and Extension are left as the target already
                // had them.
                if (!string.IsNullOrEmpty(this.filename))
                {
                    if (string.IsNullOrEmpty(target.Title))
                    {
                        target.Title = Path.GetFileNameWithoutExtension(this.filename);
                    }
                    target.Path = PathUtils.UnixCombine(this.directory, this.filename);
                    target.Extension = Path.GetExtension(this.filename).TrimStart(new char[] { '.' });
                }
                target.AddedTime = DateConverter.ToDateTime(this.createdtime);
                target.ModifiedTime = DateConverter.ToDateTime(this.modifiedtime);
                target.Size = this.filesize;
                target.SortKey = this.thumbnailIndex;
                target.Resolution = new Size(this.width, this.height);
                target.Duration = this.duration;
                // Sixteen bytes hold two 8-byte doubles, latitude first and then longitude, read
                // in the host machine's byte order. Any other length, or null, sets both to
                // positive infinity, which marks the asset as having no location.
                if ((this.locationdata != null) && (this.locationdata.Length == 0x10))
                {
                    target.Latitude = BitConverter.ToDouble(this.locationdata, 0);
                    target.Longitude = BitConverter.ToDouble(this.locationdata, 8);
                }
                else
                {
                    target.Latitude = double.PositiveInfinity;
                    target.Longitude = double.PositiveInfinity;
                }
                // Only the Photo and Video kinds set MediaKind; any other value leaves it as the
                // target had it.
                switch (this.kind)
                {
                    case AssetKind.Video:
                        target.MediaKind = MediaType.Video;
                        break;

                    case AssetKind.Photo:
                        target.MediaKind = MediaType.Photo;
                        break;
                }
                target.StorageLocation = StoreMedium.Memory;
            }

            public void CopyTo(FavoriteItem.ItemRecord target)
            {
                // Each entry gets a fresh random number on every call, so the same asset read
                // twice yields different numbers; AssetGuid is the stable link to the asset.
                target.Number = Guid.NewGuid();
                target.AssetGuid = ToGuid(this.uid);
                // Unknown and any unlisted type fall to Library, the same category as Photo.
                switch (this.assetype)
                {
                    case SavedAssetType.Photo:
                        target.FolderCategory = MediaFolderCategory.Library;
                        break;

                    case SavedAssetType.VideoClip:
                        target.FolderCategory = MediaFolderCategory.User;
                        break;

                    case SavedAssetType.Slideshow:
                        target.FolderCategory = MediaFolderCategory.Virtual;
                        break;

                    case SavedAssetType.Audio:
                        target.FolderCategory = MediaFolderCategory.SharedStream;
                        break;

                    default:
                        target.FolderCategory = MediaFolderCategory.Library;
                        break;
                }
            }
        }

        /// <summary>
        /// The values must equal the integers stored in the album kind column. In decimal they are
        /// Favorites 1000, Moments 1500, Shared 1505, People 1550, Places 1551 and Library 1552.
        /// </summary>
        private enum AlbumKind
        {
            Undefined = -1,
            Default = 0,
            Imports = 2,
            Trash = 15,
            Favorites = 0x3e8,
            People = 0x60e,
            Places = 0x60f,
            Moments = 0x5dc,
            Shared = 0x5e1,
            Library = 0x610
        }

        private enum AssetKind
        {
            Photo = 0,
            Video = 1
        }

        /// <summary>
        /// Photo is 0x100, which is 256, the value QueryAssets binds for library folders.
        /// </summary>
        private enum SavedAssetType
        {
            Unknown = 0,
            Slideshow = 2,
            VideoClip = 3,
            Audio = 4,
            Photo = 0x100
        }
    }
}
