/*
 * Writes a media item's location rows and track rows into three SQLite databases held by the
 * nested sync worker: `database`, `dataDatabase` and `archiveDatabase`. SaveTrackFile first finds
 * or creates a kind location in `database` and a base location in `dataDatabase`, storing both ids
 * on the item, then writes the item's location row. FindLocation and NextLocationId serve both
 * lookups, and their isKind flag picks the database and query. InsertTrack binds the item's
 * metadata to parameters, writes the main, info and archive rows, then optional video and release
 * rows, a dates row, and finally calls WriteSeriesNameSort.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data.SQLite;
using ZALRELIN.Common.Data;
using System.ComponentModel;
namespace App.Media {
    internal partial class MediaLibrary : IMediaSource, IStatusControl, IDisposable {
        partial class ArtistSyncWorker {
            /// <summary>
            /// Sets item.LocationKindId and item.BaseLocationId before formatting the location row,
            /// because both ids are placed directly into that SQL text. Running the format earlier
            /// would write stale ids.
            /// </summary>
            void SaveTrackFile(MediaItem item) {
                // The flag stays true only when the second count is nonzero and the first is zero.
                // For example, first 0 and second 3 keep it true, while first 2 and second 3 turn
                // it false.
                bool useKindFlag = true;
                int firstCount = SqliteQueries.ExecuteScalarInt(database, SqlQueries.Text135, StringTable.ReadString(19301), true);
                int secondCount = SqliteQueries.ExecuteScalarInt(database, SqlQueries.Text001, StringTable.ReadString(19301), true);
                if (secondCount == 0 || firstCount != 0) {
                    useKindFlag = false;
                }
                // The kind name depends on both the file extension and the flag, so the same
                // extension can map to a different location row when the counts change.
                string kindName = MediaLibraryUtils.GetKindName(Path.GetExtension(item.FilePath), useKindFlag);
                LocationRecord kindLocation = FindLocation(kindName, true);
                SQLiteParameter[] parameters;
                if (kindLocation != null) {
                    // An existing kind row is reused by taking its SortOrder as the id, so no new
                    // row is inserted.
                    item.LocationKindId = kindLocation.SortOrder;
                }
                else {
                    // A new kind id is the scalar from NextLocationId plus one. If the query
                    // returns 7, the new row gets 8. The base location path in SaveBaseLocation
                    // uses its scalar without adding one.
                    item.LocationKindId = NextLocationId(true) + 1;
                    parameters = new SQLiteParameter[] {new SQLiteParameter(StringTable.ReadString(19475), item.LocationKindId), new SQLiteParameter(StringTable.ReadString(20740), kindName)};
                    SqliteQueries.ExecuteUpdate(database, SqlQueries.Text142, parameters, false);
                }
                SaveBaseLocation(item);
                // Only Location passes through QuoteLiteralText before being formatted into the
                // SQL. The ids, hash, size and DateAdded seconds are inserted as their plain
                // string forms.
                string sql = string.Format(SqlQueries.Text143, item.PersistentId, item.BaseLocationId, QuoteLiteralText(item.Location), item.ExtensionHash, item.LocationKindId, TimeConverter.ToCoreDataSeconds(item.DateAdded), item.FileSize2);
                SqliteQueries.ExecuteUpdate(dataDatabase, sql, false);
            }

            /// <summary>
            /// Doubles every single quote so the text can sit inside a quoted SQL literal, turning
            /// "Bob's" into "Bob''s". A null input returns null, which string.Format renders as an
            /// empty string.
            /// </summary>
            static string QuoteLiteralText(string value) {
                return value == null ? null : value.Replace("'", "''");
            }

            /// <summary>
            /// Reuses a base location when exactly one row is found; otherwise it inserts one with
            /// an id from NextLocationId(false) and a path read from the string table. The empty
            /// name passed to FindLocation is never used in that branch.
            /// </summary>
            void SaveBaseLocation(MediaItem item) {
                LocationRecord baseLocation = FindLocation(string.Empty, false);
                if (baseLocation != null) {
                    item.BaseLocationId = baseLocation.SortOrder;
                }
                else {
                    int baseId = NextLocationId(false);
                    string basePath = StringTable.ReadString(21940);
                    item.BaseLocationId = baseId;
                    string sql = string.Format(SqlQueries.Text141, baseId, basePath);
                    SqliteQueries.ExecuteUpdate(dataDatabase, sql, false);
                }
            }

            /// <summary>
            /// The kind branch queries `database` with the name bound as a parameter. The base
            /// branch queries `dataDatabase` with no parameters, so `name` plays no part there. A
            /// record is returned only when exactly one row comes back. A null result, zero rows or
            /// several rows all yield null, and each caller then inserts a new row.
            /// </summary>
            LocationRecord FindLocation(string name, bool isKind) {
                if (isKind) {
                    SQLiteParameter[] parameters = new SQLiteParameter[] {new SQLiteParameter(StringTable.ReadString(20740), name)};
                    List<Dictionary<string, object>> rows = SqliteQueries.QueryRecords(database, SqlQueries.JoinedText137, parameters, new string[] {StringTable.ReadString(21749), StringTable.ReadString(20196)});
                    if (rows != null) {
                        if (rows.Count == 1) {
                            // Convert.ToInt32 accepts the 64-bit integers SQLite returns for
                            // integer columns. A value outside the int range would throw here.
                            int id = Convert.ToInt32(rows[0][StringTable.ReadString(21749)]);
                            string label = rows[0][StringTable.ReadString(20196)].ToString();
                            return new LocationRecord(id, label);
                        }
                    }
                }
                else {
                    List<Dictionary<string, object>> baseRows = SqliteQueries.QueryRecords(dataDatabase, SqlQueries.Text139, new string[] {StringTable.ReadString(21749), StringTable.ReadString(21977)});
                    if (baseRows != null) {
                        if (baseRows.Count == 1) {
                            int baseId = Convert.ToInt32(baseRows[0][StringTable.ReadString(21749)]);
                            string basePath = baseRows[0][StringTable.ReadString(21977)].ToString();
                            return new LocationRecord(baseId, basePath);
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Returns the raw scalar, read from `database` for kinds and from `dataDatabase` for
            /// base locations. Only the kind caller adds one to it.
            /// </summary>
            int NextLocationId(bool isKind) {
                int nextId = 0;
                if (isKind) {
                    nextId = SqliteQueries.ExecuteScalarInt(database, SqlQueries.Text138, StringTable.ReadString(21986), true);
                }
                else {
                    nextId = SqliteQueries.ExecuteScalarInt(dataDatabase, SqlQueries.Text140, StringTable.ReadString(21986), true);
                }
                return nextId;
            }

            /// <summary>
            /// ResolveTitleOrder and ResolveSeriesNameOrder run first because the item they update
            /// is read into parameters 27 and 33 below.
            /// </summary>
            void InsertTrack(MediaItem item) {
                ResolveTitleOrder(item);
                ResolveSeriesNameOrder(item);
                // Every index from 0 to 39 is filled below. Adding a column means growing this
                // array and keeping the names aligned with SqlQueries.Text144.
                SQLiteParameter[] parameters = new SQLiteParameter[40];
                parameters[0] = new SQLiteParameter(StringTable.ReadString(19505), item.PersistentId);
                parameters[1] = new SQLiteParameter(StringTable.ReadString(20740), (int)item.Kind);
                long modifiedSeconds = TimeConverter.ToCoreDataSeconds(item.DateModified);
                // A negative converted modification date is replaced with the current time, so the
                // row never stores a negative value here.
                if (modifiedSeconds < 0L) {
                    modifiedSeconds = TimeConverter.ToCoreDataSeconds(System.DateTime.Now);
                }
                parameters[2] = new SQLiteParameter(StringTable.ReadString(21997), modifiedSeconds);
                parameters[3] = new SQLiteParameter(StringTable.ReadString(22024), item.Year);
                int formatValue;
                // The flag is 0 for Read or Modify and 1 for every other Format value. The same
                // value is bound to both parameters 4 and 5.
                if (item.Format == AccessFlags.Read || item.Format == AccessFlags.Modify) {
                    formatValue = 0;
                }
                else {
                    formatValue = 1;
                }
                int formatFlag = formatValue;
                parameters[4] = new SQLiteParameter(StringTable.ReadString(22035), formatFlag);
                parameters[5] = new SQLiteParameter(StringTable.ReadString(22058), formatFlag);
                parameters[6] = new SQLiteParameter(StringTable.ReadString(22089), item.Priority);
                parameters[7] = new SQLiteParameter(StringTable.ReadString(22118), item.State);
                parameters[8] = new SQLiteParameter(StringTable.ReadString(22139), item.Gain);
                parameters[9] = new SQLiteParameter(StringTable.ReadString(22156), item.TrackNumber);
                parameters[10] = new SQLiteParameter(StringTable.ReadString(22181), item.TrackCount);
                parameters[11] = new SQLiteParameter(StringTable.ReadString(22204), item.DiscNumber);
                parameters[12] = new SQLiteParameter(StringTable.ReadString(22227), item.DiscCount);
                parameters[13] = new SQLiteParameter(StringTable.ReadString(22248), item.GenreId);
                parameters[14] = new SQLiteParameter(StringTable.ReadString(22265), item.AlbumId);
                parameters[15] = new SQLiteParameter(StringTable.ReadString(22282), item.AlbumArtistId);
                parameters[16] = new SQLiteParameter(StringTable.ReadString(22301), item.ComposerId);
                // Empty strings are bound as null, like the other text fields below, so those
                // columns receive NULL rather than "".
                parameters[17] = new SQLiteParameter(StringTable.ReadString(19288), (!string.IsNullOrEmpty(item.Name) ? item.Name : null));
                parameters[18] = new SQLiteParameter(StringTable.ReadString(22324), (!string.IsNullOrEmpty(item.Artist) ? item.Artist : null));
                parameters[19] = new SQLiteParameter(StringTable.ReadString(22339), (!string.IsNullOrEmpty(item.Album) ? item.Album : null));
                parameters[20] = new SQLiteParameter(StringTable.ReadString(22352), (!string.IsNullOrEmpty(item.AlbumArtist) ? item.AlbumArtist : null));
                parameters[21] = new SQLiteParameter(StringTable.ReadString(22377), (!string.IsNullOrEmpty(item.Composer) ? item.Composer : null));
                parameters[22] = new SQLiteParameter(StringTable.ReadString(22396), (!string.IsNullOrEmpty(item.SortName) ? item.SortName : null));
                parameters[23] = new SQLiteParameter(StringTable.ReadString(22417), (!string.IsNullOrEmpty(item.SortAlbumName) ? item.SortAlbumName : null));
                parameters[24] = new SQLiteParameter(StringTable.ReadString(22440), (!string.IsNullOrEmpty(item.SortArtistName) ? item.SortArtistName : null));
                parameters[25] = new SQLiteParameter(StringTable.ReadString(22461), (!string.IsNullOrEmpty(item.SortName2) ? item.SortName2 : null));
                parameters[26] = new SQLiteParameter(StringTable.ReadString(22494), (!string.IsNullOrEmpty(item.SortComposerName) ? item.SortComposerName : null));
                parameters[27] = new SQLiteParameter(StringTable.ReadString(22521), item.TitleOrder);
                parameters[28] = new SQLiteParameter(StringTable.ReadString(22544), item.TrackArtistOrder);
                parameters[29] = new SQLiteParameter(StringTable.ReadString(22569), item.AlbumOrder);
                parameters[30] = new SQLiteParameter(StringTable.ReadString(22592), item.GenreOrder);
                parameters[31] = new SQLiteParameter(StringTable.ReadString(22615), item.ComposerOrder);
                parameters[32] = new SQLiteParameter(StringTable.ReadString(22644), item.AlbumArtistOrder);
                parameters[33] = new SQLiteParameter(StringTable.ReadString(22679), item.SeriesNameOrder);
                parameters[34] = new SQLiteParameter(StringTable.ReadString(22704), (!string.IsNullOrEmpty(item.Grouping2) ? item.Grouping2 : null));
                parameters[35] = new SQLiteParameter(StringTable.ReadString(22721), (!string.IsNullOrEmpty(item.Grouping) ? item.Grouping : null));
                parameters[36] = new SQLiteParameter(StringTable.ReadString(22740), (!string.IsNullOrEmpty(item.Description) ? item.Description : null));
                parameters[37] = new SQLiteParameter(StringTable.ReadString(22765), item.TrackArtistId);
                parameters[38] = new SQLiteParameter(StringTable.ReadString(22794), item.PhysicalOrder);
                // Applies the same negative-to-now fallback as the modification date, but only to
                // this bound parameter. The release and dates rows below convert ReleasedDate
                // again without it.
                long releasedSeconds = TimeConverter.ToCoreDataSeconds(item.ReleasedDate);
                if (releasedSeconds < 0L) {
                    releasedSeconds = TimeConverter.ToCoreDataSeconds(System.DateTime.Now);
                }
                parameters[39] = new SQLiteParameter(StringTable.ReadString(22823), releasedSeconds);
                // The info row carries the file kind code, bitrate, sample rate and duration,
                // followed by three literal zeros for its remaining placeholders.
                string infoSql = string.Format(SqlQueries.Text145, item.PersistentId, item.FileKindCode, item.Bitrate, item.SampleRate, item.DurationMilliseconds, 0, 0, 0);
                string archiveSql = string.Format(SqlQueries.Text146, item.PersistentId);
                // The main track row goes in first, then its info row, then the archive row, all
                // keyed by PersistentId; a failure part way leaves the earlier rows in place, since
                // nothing here wraps them in a transaction.
                SqliteQueries.ExecuteUpdate(database, SqlQueries.Text144, parameters, false);
                SqliteQueries.ExecuteUpdate(database, infoSql, false);
                SqliteQueries.ExecuteUpdate(archiveDatabase, archiveSql, false);
                List<SQLiteParameter> videoParameters;
                // Only video items get this row. Its title is Name unless Format is Share, in
                // which case it is Artist. The third value is null unless Format is Share, in
                // which case it is SortAlbumName.
                if (item.MediaType == FileMediaKind.Video) {
                    videoParameters = new List<SQLiteParameter>();
                    videoParameters.Add(new SQLiteParameter(StringTable.ReadString(19475), item.PersistentId));
                    videoParameters.Add(new SQLiteParameter(StringTable.ReadString(20205), (item.Format != AccessFlags.Share ? item.Name : item.Artist)));
                    videoParameters.Add(new SQLiteParameter(StringTable.ReadString(22850), (item.Format != AccessFlags.Share ? null : item.SortAlbumName)));
                    SqliteQueries.ExecuteUpdate(database, SqlQueries.Text147, videoParameters.ToArray(), false);
                }
                string releaseSql;
                // The release row is written only for Execute or Create. It uses the unadjusted
                // ReleasedDate conversion, so a negative value can reach this row.
                if (item.Format == AccessFlags.Execute || item.Format == AccessFlags.Create) {
                    releaseSql = string.Format(SqlQueries.Text148, item.PersistentId, TimeConverter.ToCoreDataSeconds(item.ReleasedDate));
                    SqliteQueries.ExecuteUpdate(database, releaseSql, false);
                }
                // The dates row is written for every item, with purchase and release seconds
                // converted directly from the item's dates.
                string datesSql = string.Format(SqlQueries.Text149, item.PersistentId, TimeConverter.ToCoreDataSeconds(item.PurchasedDate), TimeConverter.ToCoreDataSeconds(item.ReleasedDate));
                SqliteQueries.ExecuteUpdate(database, datesSql, false);
                // Runs after all rows for PersistentId have been inserted.
                WriteSeriesNameSort(item);
            }
        }
    }
}
