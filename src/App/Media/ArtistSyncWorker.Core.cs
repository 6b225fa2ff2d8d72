using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Xml;
using ZALRELIN.Common;
using ZALRELIN.Common.Data;
using ZALRELIN.Serialization;

namespace App.Media
{
    internal partial class MediaLibrary
    {
        /// <summary>
        /// The library's databases (cached copies of the drive's files) and the work of one batch:
        /// the tracks to copy (Playlists), the tracks removed (Artists), the playlist files
        /// changed (ItemIds) and the callbacks to complete (Changes).
        /// </summary>
        private partial class ArtistSyncWorker
        {
            private const int QueryTries = 3;

            private readonly IFileAccess fileSystem;
            /// <summary>The cached library folder: the databases and the playlist files.</summary>
            private readonly string baseDirectory;
            /// <summary>The drive's root, and the library folder's path below it.</summary>
            private readonly string basePath;
            private readonly string filePrefix;
            /// <summary>1: playlists are rows of the database; otherwise they are playlist files.</summary>
            private readonly int schemaVersion;

            private SqliteHelper dataDatabase;
            private SqliteHelper archiveDatabase;

            private string[] trackColumns;
            private string[] locationColumns;
            private string[] playlistColumns;
            private string[] columns;
            private string[] columnNames;
            private string[] callTableColumns;
            private string[] allColumns;
            private string[] currentColumns;

            private Converter<MediaItem, Candidate> contactConverter;
            private Converter<ArtistRecord, Candidate> artistConverter2;

            public readonly List<MediaEntry> Playlists = new List<MediaEntry>();
            public readonly List<ArtistInfo> Artists = new List<ArtistInfo>();
            public readonly List<long> ItemIds = new List<long>();
            public readonly List<CancelRegistration> Changes = new List<CancelRegistration>();

            public ArtistSyncWorker(IFileAccess fileSystem, string baseDirectory, string basePath, string filePrefix, int schemaVersion)
            {
                this.fileSystem = fileSystem;
                this.baseDirectory = baseDirectory;
                this.basePath = basePath;
                this.filePrefix = filePrefix;
                this.schemaVersion = schemaVersion;
            }

            #region Databases

            public void OpenDatabases()
            {
                CloseDatabases();
                trackColumns = new string[] {
                    "item_pid", "album_artist_pid", "album_pid", "composer_pid", "genre_id", "artist_pid", "sort_album_artist",
                    "sort_album", "sort_artist", "sort_composer", "sort_series_name", "sort_show", "genre", "sort_genre_id",
                    "sort_name", "album", "location_type", "is_video", "is_music", "movie_flag", "media_kind", "album_artist",
                    "artist", "data_kind", "bitrate", "class_name", "composer", "description", "disc_count", "disc_number",
                    "volume_normalization", "samplecount", "grouping", "cloud_genius_info", "date_added", "generic_release_date",
                    "samplerate", "track_number", "track_count", "year", "codec_type", "album_name", StringTable.ReadString(24140),
                    "vol_adjust", "compilation_flag", "album_series_pid", "bpm" };
                locationColumns = new string[] { "location", "base_location_id", "kind_id", "file_size" };
                playlistColumns = new string[] { StringTable.ReadString(13509), StringTable.ReadString(20045) };
                columns = new string[] { "songrating", "playcount", "skipcount", "has_artwork", "genreid", "metadata_read", "dbid", "sortname", "vol" };
                accountColumns = new string[] { "songCount", "albumCount", "playOrderNumber", "source", "genreId", "metadata_read", "dbid" };
                callTableColumns = new string[] {
                    StringTable.ReadString(21730), StringTable.ReadString(13509), StringTable.ReadString(21008),
                    StringTable.ReadString(20045), StringTable.ReadString(20968), StringTable.ReadString(20989) };
                columnNames = new string[] {
                    StringTable.ReadString(13509), StringTable.ReadString(20045), StringTable.ReadString(20968), StringTable.ReadString(20989),
                    StringTable.ReadString(21008), StringTable.ReadString(21730), StringTable.ReadString(21443) };
                currentColumns = new string[] {
                    StringTable.ReadString(20196), StringTable.ReadString(20447), StringTable.ReadString(21365), StringTable.ReadString(21382),
                    StringTable.ReadString(21407), StringTable.ReadString(21426), StringTable.ReadString(21048), StringTable.ReadString(21029),
                    StringTable.ReadString(13509), StringTable.ReadString(21008), StringTable.ReadString(20045), StringTable.ReadString(20989),
                    StringTable.ReadString(20968), StringTable.ReadString(21464), StringTable.ReadString(21491), StringTable.ReadString(21512) };
                allColumns = new List<string>(currentColumns) { StringTable.ReadString(21443), StringTable.ReadString(18644) }.ToArray();
                database = new SqliteHelper(Path.Combine(baseDirectory, LibraryDatabase));
                dataDatabase = new SqliteHelper(Path.Combine(baseDirectory, LocationsDatabase));
                archiveDatabase = new SqliteHelper(Path.Combine(baseDirectory, DynamicDatabase));
            }

            public void CloseDatabases()
            {
                foreach (SqliteHelper helper in new SqliteHelper[] { database, dataDatabase, archiveDatabase })
                {
                    if (helper != null)
                        helper.Close();
                }
                database = null;
                dataDatabase = null;
                archiveDatabase = null;
            }

            /// <summary>
            /// Runs a database call again while the database is busy or locked, up to three tries.
            /// </summary>
            private static T WithRetry<T>(Func<T> query)
            {
                for (int attempt = 1; ; attempt++)
                {
                    try
                    {
                        return query();
                    }
                    catch (SQLiteException ex)
                    {
                        if (attempt >= QueryTries || (ex.ResultCode != SQLiteErrorCode.Busy && ex.ResultCode != SQLiteErrorCode.Locked))
                            throw;
                        Thread.Sleep(100 * attempt);
                    }
                }
            }

            private static List<object> QueryListWithRetry(SqliteHelper helper, string sql, string column)
            {
                return WithRetry(() => SqliteQueries.QueryColumn(helper, sql, column));
            }

            private static int QueryIntWithRetry(SqliteHelper helper, string sql, string column)
            {
                return WithRetry(() => SqliteQueries.ExecuteScalarInt(helper, sql, column, true));
            }

            private List<Dictionary<string, object>> QueryWithRetry(string sql)
            {
                return WithRetry(() => SqliteQueries.QueryRecords(database, sql, playlistColumns));
            }

            #endregion

            #region Tracks

            /// <summary>The library's tracks of the given kinds.</summary>
            public List<MediaItem> LoadRecords(AccessFlags flags)
            {
                List<MediaItem> items = new List<MediaItem>();
                foreach (Dictionary<string, object> row in WithRetry(() => SqliteQueries.QueryRecords(database, SqlQueries.Text009, trackColumns)))
                {
                    MediaItem item = MapTrack(row);
                    if ((item.Format & flags) != AccessFlags.None)
                        items.Add(item);
                }
                return items;
            }

            /// <summary>The track with this id, or null.</summary>
            public MediaItem FindRecord(long id)
            {
                List<Dictionary<string, object>> rows = WithRetry(() => SqliteQueries.QueryRecords(database, string.Format(SqlQueries.JoinedText016, id), trackColumns));
                return rows.Count == 1 ? MapTrack(rows[0]) : null;
            }

            public bool TryReadPageCount(out int count, AccessFlags flags)
            {
                count = LoadRecords(flags).Count;
                return true;
            }

            /// <summary>The total size of the tracks of the given kinds; the callback is completed.</summary>
            public bool TryWritePages(out long size, AccessFlags flags, ISyncCallback callback)
            {
                size = 0;
                foreach (MediaItem item in LoadRecords(flags))
                    size += item.FileSize2;
                callback.Result = ZALRELIN.Device.SyncResult.Success;
                callback.NotifyComplete();
                return true;
            }

            /// <summary>
            /// The track's file on the drive, from its row of the locations database: the same
            /// place that an import gives a track (MediaLibrary.TryReadMetadata).
            /// </summary>
            private void LoadTrackDetails(MediaItem item)
            {
                List<Dictionary<string, object>> rows = SqliteQueries.QueryRecords(dataDatabase, string.Format(SqlQueries.Text010, item.PersistentId), locationColumns);
                if (rows.Count != 1)
                    return;
                Dictionary<string, object> row = rows[0];
                item.Location = row["location"] is DBNull ? string.Empty : row["location"].ToString();
                item.BaseLocationId = row["base_location_id"] is DBNull ? 0 : Convert.ToInt32(row["base_location_id"]);
                item.LocationKindId = row["kind_id"] is DBNull ? 0 : Convert.ToInt32(row["kind_id"]);
                if (!(row["file_size"] is DBNull))
                    item.FileSize2 = Convert.ToInt64(row["file_size"]);
                item.FilePath = Path.Combine(basePath, (StringTable.ReadString(17961) + item.Location).Replace('/', Path.DirectorySeparatorChar));
            }

            /// <summary>The kind flag of a track's kind; the reverse of MediaLibrary.ResolveContentKind.</summary>
            private AccessFlags ToMediaCategory(TrackKind kind)
            {
                switch (kind)
                {
                    case TrackKind.Audio:
                        return AccessFlags.Read;
                    case TrackKind.Video:
                        return AccessFlags.Write;
                    case TrackKind.Podcast:
                    case TrackKind.Ringtone:
                        return AccessFlags.Execute;
                    case TrackKind.Rental:
                    case TrackKind.MusicVideo:
                        return AccessFlags.Create;
                    case TrackKind.Book:
                        return AccessFlags.Delete;
                    case TrackKind.Movie:
                        return AccessFlags.Modify;
                    case TrackKind.TvShow:
                        return AccessFlags.Share;
                    default:
                        return AccessFlags.None;
                }
            }

            /// <summary>
            /// The kinds clause of a count query: allKinds when every kind is asked for, else
            /// kindFilter with the kinds' numbers.
            /// </summary>
            private string FormatGroupingSort(AccessFlags flags, string prefix, string kindFilter, string allKinds)
            {
                if ((flags & AccessFlags.All) == AccessFlags.All)
                    return prefix + allKinds;
                List<string> kinds = new List<string>();
                foreach (TrackKind kind in Enum.GetValues(typeof(TrackKind)))
                {
                    AccessFlags flag = ToMediaCategory(kind);
                    if (flag != AccessFlags.None && (flags & flag) == flag)
                        kinds.Add(((int)kind).ToString());
                }
                return prefix + string.Format(kindFilter, string.Join(",", kinds.ToArray()));
            }

            /// <summary>
            /// Adds a new track to the library's databases: its genre, album artist, album,
            /// artist and composer, its row, its file's location, its kind's rows, and its place in
            /// the library's list. The track's file is copied at the batch's end.
            /// </summary>
            public void TryIndexThumbnail(MediaItem item, Bitmap artwork)
            {
                item.State = artwork != null ? 1 : 0;
                AssignGenre(item);
                AssignAlbumArtist(item);
                AssignAlbum(item);
                AssignTrackArtist(item);
                ResolveTrackComposer(item);
                InsertTrack(item);
                SaveTrackFile(item);
                WriteTrackTags(item);
                UpdatePhysicalOrder(item);
                LogTrackKind(item);
            }

            /// <summary>
            /// Finds the track's album, or adds one placed among the albums by its sort name.
            /// </summary>
            private void AssignAlbum(MediaItem item)
            {
                TrackRecord album = FindArtist(item.Format, null, item.AlbumArtistOrder, item.Album);
                if (album == null)
                {
                    album = new TrackRecord();
                    album.TrackId = NextId(true, item.AlbumArtistId);
                    album.DiscNumber = MapRoleToCode(item.Format);
                    album.AlbumId2 = item.PersistentId;
                    album.ArtistId = item.AlbumArtistId;
                    album.ArtistOrder = item.AlbumArtistOrder;
                    album.Title = item.Album;
                    album.SortName = string.IsNullOrEmpty(item.SortArtistName) ? item.Album : item.SortArtistName;
                    album.Year = item.Year;
                    album.IsCompilation = item.Compilation;
                    List<TrackRecord> albums = GetAllAlbums();
                    albums.Add(album);
                    List<Candidate> sorted = albums.ConvertAll<Candidate>(ToAlbumRef);
                    sorted.Sort(new ArtistOrderComparer());
                    DescriptorFilter filter = new DescriptorFilter();
                    filter.expected = album;
                    album.Length = (sorted.FindIndex(filter.Matches) + 1) * 100;
                    BindArtistParameters(album);
                }
                item.AlbumId = album.TrackId;
                item.AlbumOrder = (int)album.Length;
            }

            /// <summary>
            /// Removes a track from the library's databases: from the playlists, its rows, its
            /// artwork and, where no other track uses them, its artist, album artist, composer and
            /// genre. The track's file is deleted at the batch's end.
            /// </summary>
            public void ImportMetadata(MediaItem item, IDeviceStorage storage, INativeDevice artwork, string[] artworkFolders, string artworkFolder)
            {
                if (storage != null)
                    DeviceSyncHelper.ClearItemType(storage, item.PersistentId);
                MetadataService.RemoveArtwork(artworkFolders, artwork, item.PersistentId, item.State, artworkFolder);
                WriteTrackOrder(item);
                RewriteArtistFiles(item.PersistentId);
                SqliteQueries.ExecuteUpdate(database, string.Format(SqlQueries.Text012, item.PersistentId), true);
                SqliteQueries.ExecuteUpdate(database, string.Format(SqlQueries.Text013, item.PersistentId), true);
                SqliteQueries.ExecuteUpdate(dataDatabase, string.Format(SqlQueries.Text014, item.PersistentId), true);
                SqliteQueries.ExecuteUpdate(archiveDatabase, string.Format(SqlQueries.Text015, item.PersistentId), true);
                SyncTrackArtist(item);
                SyncAlbumArtistSortNames(item);
                SyncComposer(item);
                SyncGenre(item);
            }

            /// <summary>Removes one track; false when the library has no such track.</summary>
            public bool TryAddPhoto(long id, IDeviceStorage storage, INativeDevice artwork, string[] artworkFolders, string artworkFolder, ISyncCallback callback)
            {
                MediaItem item = FindRecord(id);
                if (item == null)
                {
                    callback.NotifyComplete();
                    return false;
                }
                ImportMetadata(item, storage, artwork, artworkFolders, artworkFolder);
                ArtistInfo removed = new ArtistInfo(callback);
                removed.Tracks.Add(item);
                Artists.Add(removed);
                return true;
            }

            /// <summary>
            /// The track's title order: that of the tracks with the same name, else a new place
            /// among the names, made free by moving the later ones (as UpdateTitleOrder does).
            /// </summary>
            private void ResolveTitleOrder(MediaItem item)
            {
                SQLiteParameter[] name = new SQLiteParameter[] { new SQLiteParameter(StringTable.ReadString(19288), item.Name) };
                if (SqliteQueries.ExecuteScalarInt(database, SqlQueries.Text225, name, StringTable.ReadString(19301), true) != 0)
                {
                    item.TitleOrder = SqliteQueries.ExecuteScalarInt(database, SqlQueries.Text226, name, StringTable.ReadString(19482), false);
                    return;
                }
                item.TitleOrder = NewOrder(string.Format(StringTable.ReadString(19312), item.PersistentId), item);
                SqliteQueries.ExecuteUpdate(database, string.Format(SqlQueries.Text157, item.TitleOrder), true);
            }

            /// <summary>
            /// The track's series order, for a track of a show: that of the show's other tracks,
            /// else a new place among the shows.
            /// </summary>
            private void ResolveSeriesNameOrder(MediaItem item)
            {
                if (string.IsNullOrEmpty(item.ShowName))
                {
                    item.SeriesNameOrder = 0;
                    return;
                }
                SQLiteParameter[] name = new SQLiteParameter[] { new SQLiteParameter(StringTable.ReadString(19288), item.ShowName) };
                if (SqliteQueries.ExecuteScalarInt(database, SqlQueries.Text150, name, StringTable.ReadString(19301), true) != 0)
                {
                    item.SeriesNameOrder = SqliteQueries.ExecuteScalarInt(database, SqlQueries.Text151, name, StringTable.ReadString(19482), false);
                    return;
                }
                MediaItem show = new MediaItem();
                show.PersistentId = item.PersistentId;
                show.SortName = item.ShowName;
                item.SeriesNameOrder = NewOrder(SqlQueries.Text152, show);
                SqliteQueries.ExecuteUpdate(database, string.Format(SqlQueries.Text153, item.SeriesNameOrder), true);
            }

            /// <summary>The track's series row, for a track of a show.</summary>
            private void WriteSeriesNameSort(MediaItem item)
            {
                if (item.SeriesNameOrder >= 100)
                    SqliteQueries.ExecuteUpdate(database, string.Format(SqlQueries.Text154, item.PersistentId, item.SeriesNameOrder), true);
            }

            /// <summary>
            /// The place of item among the names that query lists, spaced by 100: the first name
            /// gets 100.
            /// </summary>
            private int NewOrder(string query, MediaItem item)
            {
                List<MediaItem> names = new List<MediaItem>();
                foreach (Dictionary<string, object> row in SqliteQueries.QueryRecords(database, query, new string[] { StringTable.ReadString(13509), StringTable.ReadString(19411) }))
                {
                    MediaItem name = new MediaItem();
                    name.SortName = row[StringTable.ReadString(19411)] is DBNull ? null : row[StringTable.ReadString(19411)].ToString();
                    name.PersistentId = Convert.ToInt64(row[StringTable.ReadString(13509)]);
                    names.Add(name);
                }
                names.Add(item);
                List<Candidate> sorted = names.ConvertAll<Candidate>(MediaToCandidate);
                sorted.Sort(new ArtistOrderComparer());
                ReferenceIdFilter filter = new ReferenceIdFilter();
                filter.key = item;
                return (sorted.FindIndex(filter.Matches) + 1) * 100;
            }

            #endregion

            #region Playlists

            /// <summary>The playlists that are rows of the database.</summary>
            private List<DeviceItem> LoadEntries(bool all)
            {
                List<DeviceItem> entries = new List<DeviceItem>();
                foreach (Dictionary<string, object> row in QueryWithRetry(all ? SqlQueries.Text022 : SqlQueries.JoinedText024))
                    entries.Add(CreateEntry(row));
                return entries;
            }

            private DeviceItem CreateEntry(Dictionary<string, object> row)
            {
                DeviceItem playlist = new DeviceItem();
                playlist.Id = Convert.ToInt64(row[StringTable.ReadString(13509)]);
                object name = row[StringTable.ReadString(20045)];
                playlist.Path = name is DBNull ? string.Empty : name.ToString();
                playlist.IsSql = true;
                return playlist;
            }

            /// <summary>The playlists that are playlist files of the cached library folder.</summary>
            private List<DeviceItem> ScanXmlFiles()
            {
                List<DeviceItem> playlists = new List<DeviceItem>();
                if (!Directory.Exists(baseDirectory))
                    return playlists;
                foreach (FileInfo file in new DirectoryInfo(baseDirectory).GetFiles(StringTable.ReadString(17322), SearchOption.TopDirectoryOnly))
                {
                    if (file.Name.StartsWith(StringTable.ReadString(17337)))
                        playlists.Add(ParseXmlFile(file));
                }
                return playlists;
            }

            /// <summary>A playlist file: its id, name and order.</summary>
            private DeviceItem ParseXmlFile(FileInfo file)
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(file.FullName);
                NSDictionary root = new NSDictionary(document);
                DeviceItem playlist = new DeviceItem();
                playlist.Id = Convert.ToInt64(root[StringTable.ReadString(20054)]);
                playlist.Path = NSDictionary.TryGetString(root, StringTable.ReadString(20045));
                if (root.ContainsKey(StringTable.ReadString(20095)))
                    playlist.PlayOrder = Convert.ToInt32(root[StringTable.ReadString(20095)]);
                playlist.DateAdded = file.CreationTime;
                playlist.DateModified = file.LastWriteTime;
                playlist.IsSql = false;
                return playlist;
            }

            #endregion

            #region Records

            /// <summary>An album artist row (columnNames).</summary>
            private AlbumRecord ReadArtist(Dictionary<string, object> row)
            {
                AlbumRecord artist = new AlbumRecord();
                artist.Id = Convert.ToInt64(row[StringTable.ReadString(13509)]);
                artist.Name = row[StringTable.ReadString(20045)] is DBNull ? string.Empty : row[StringTable.ReadString(20045)].ToString();
                artist.Size = Convert.ToInt64(row[StringTable.ReadString(20968)]);
                artist.SortName = row[StringTable.ReadString(20989)] is DBNull ? string.Empty : row[StringTable.ReadString(20989)].ToString();
                artist.IsVisible = Convert.ToInt32(row[StringTable.ReadString(21008)]) == 1;
                artist.IsLocked = Convert.ToInt32(row[StringTable.ReadString(21730)]) == 1;
                artist.IsCompilation = Convert.ToInt32(row[StringTable.ReadString(21443)]) == 1;
                return artist;
            }

            /// <summary>
            /// The album artist of this name, or with a null name the unnamed one; null when none
            /// or several match.
            /// </summary>
            private AlbumRecord FindArtistByName(string name)
            {
                List<Dictionary<string, object>> rows;
                if (string.IsNullOrEmpty(name))
                {
                    rows = SqliteQueries.QueryRecords(database, SqlQueries.JoinedText035, columnNames);
                }
                else
                {
                    SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter(StringTable.ReadString(20205), name) };
                    rows = SqliteQueries.QueryRecords(database, SqlQueries.JoinedText036, parameters, columnNames);
                }
                return rows.Count == 1 ? ReadArtist(rows[0]) : null;
            }

            private static Candidate ToAlbumArtistRef(AlbumRecord artist) => artist;
            private static Candidate ToArtistRef(ArtistRecord artist) => artist;
            private static Candidate ToAlbumRef(TrackRecord album) => album;

            #endregion
        }
    }
}
