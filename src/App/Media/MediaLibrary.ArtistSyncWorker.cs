/*
 * Adds imported track batches, keeps an entry's sort position consistent after a rename in a
 * SQLite database, creates new items, and reads items back from both the database and XML plist
 * files under baseDirectory. Database writes go through SqliteQueries against database and, for
 * schema version 1, also archiveDatabase; otherwise the file path writes a plist through
 * fileSystem. Calls that make a change hand their callback to a queued object (an ArtistInfo added
 * to Artists, or a CancelRegistration added to Changes), so these collections carry state between
 * calls. Readers merge database rows with file entries, preferring the database copy when ids
 * collide.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Common.Data;
using System.IO;
using ZALRELIN.Serialization;
using ZALRELIN.Common;
using System.Xml;
using System.Text;

namespace App.Media
{
    internal partial class MediaLibrary : IMediaSource, IStatusControl, System.IDisposable
    {
        private partial class ArtistSyncWorker
        {
            #region Public Methods
            /// <summary>
            /// Loads the records for flags, runs ImportMetadata on each with the same storage,
            /// device, columns and folder, then wraps the whole list in an ArtistInfo bound to
            /// callback and queues it in Artists; the shown code returns only true, so failures
            /// surface only as exceptions from the helpers.
            /// </summary>
            public bool AddBatch(AccessFlags flags, IDeviceStorage storage, INativeDevice device, string[] columns, string folder, ISyncCallback callback)
            {
                // An empty result still queues an ArtistInfo with no tracks.
                List<MediaItem> entities = LoadRecords(flags);
                foreach (var entity in entities)
                {
                    ImportMetadata(entity, storage, device, columns, folder);
                }

                MediaLibrary.ArtistInfo batch = new ArtistInfo(callback);
                batch.Tracks.AddRange(entities);
                Artists.Add(batch);
                return true;
            }

            /// <summary>
            /// Returns false and completes the callback at once when the stored name already equals
            /// info.Name; otherwise it recomputes TitleOrder, a multiple of 100, updates the row,
            /// queues a CancelRegistration and returns true without calling the callback itself.
            /// </summary>
            public bool UpdateTitleOrder(MediaMetaInfo info, ISyncCallback callback)
            {
                // Precondition: a record must exist for info.PersistentId, since entity.Name is
                // read without a null check.
                MediaItem entity = FindRecord(info.PersistentId);
                if (entity.Name != info.Name)
                {
                    var oldNameParameters = new System.Data.SQLite.SQLiteParameter[]{
					    new System.Data.SQLite.SQLiteParameter (StringTable.ReadString(19288), entity.Name)};
                    var newNameParameters = new System.Data.SQLite.SQLiteParameter[] { new System.Data.SQLite.SQLiteParameter(StringTable.ReadString(19288), info.Name) };

                    // Both counts run the same Text225 query with the same parameter name; only
                    // the bound name differs.
                    int oldNameCount = SqliteQueries.ExecuteScalarInt(database, MediaLibrary.SqlQueries.Text225, oldNameParameters, StringTable.ReadString(19301), true);
                    int newNameCount = SqliteQueries.ExecuteScalarInt(database, MediaLibrary.SqlQueries.Text225, newNameParameters, StringTable.ReadString(19301), true);

                    // newNameCount counts entries that already hold the new name and oldNameCount
                    // counts entries that hold the old name. When no entry holds the new name, the
                    // entry gets a fresh position; otherwise it takes the position of the name
                    // already stored.
                    if (newNameCount == 0)
                    {
                        // The PersistentId is a long, so the formatted query holds only digits;
                        // the two columns requested are the ones read back into each MediaItem
                        // below.
                        string query = string.Format(StringTable.ReadString(19312), info.PersistentId);
                        var rows = SqliteQueries.QueryRecords(database, query, 
                            new string[] {StringTable.ReadString(13509), StringTable.ReadString(19411)});
                        var names = new List<MediaItem>();
                        foreach (var row in rows)
                        {
                            var item = new MediaItem();
                            // A DBNull sort name becomes null, so the comparer receives null
                            // rather than a DBNull value.
                            item.SortName = row[StringTable.ReadString(19411)] is System.DBNull ? null : row[StringTable.ReadString(19411)].ToString();
                            item.PersistentId = System.Convert.ToInt64(row[StringTable.ReadString(13509)]);
                            names.Add(item);
                        }

                        var renamedItem = new MediaItem();
                        renamedItem.SortName = info.Name;
                        renamedItem.PersistentId = info.PersistentId;
                        names.Add(renamedItem);

                        int pos = 0;

                        // The converter is created on first use and cached in contactConverter for
                        // later calls.
                        if (contactConverter == null)
                        {
                            contactConverter = new Converter<MediaItem, Candidate>(MediaToCandidate);
                        }
                        var candidates = names.ConvertAll<Candidate>(contactConverter);
                        // ArtistOrderComparer decides the ranking from which the new position is
                        // derived.
                        candidates.Sort(new ArtistOrderComparer());

                        // The list always contains the renamed entry, added above with
                        // info.PersistentId as its id, so the search is expected to find it; any
                        // other result means the conversion did not keep the id.
                        ReferenceIdFilter renamed = new ReferenceIdFilter();
                        renamed.key = info;
                        int index = candidates.FindIndex(renamed.Matches);

                        if (index != -1)
                        {
                            // Positions are one-based multiples of 100: index 0 gives 100, index 2
                            // gives 300.
                            pos = (index + 1) * 100;
                        }
                        else
                        {
                            throw new ArgumentException(StringTable.ReadString(19432));
                        }

                        // When the computed position equals the current one, no rows are shifted
                        // and only the row update below runs.
                        if (pos != entity.TitleOrder)
                        {
                            string uriQuery = string.Empty;
                            // When oldNameCount is 1, only this entry held the old name, so its old
                            // position frees up. The rows between the old and the new position are
                            // shifted toward the gap, in one direction or the other, so the order
                            // stays unbroken.
                            if (oldNameCount == 1)
                            {
                                // The lower bound is passed first in both directions: moving from
                                // 200 to 500 formats Text229 with 200 and 500, moving from 500 to
                                // 200 formats Text228 with 200 and 500.
                                if (pos > entity.TitleOrder)
                                {
                                    uriQuery = string.Format(MediaLibrary.SqlQueries.Text229, entity.TitleOrder, pos);
                                }
                                else if (pos < entity.TitleOrder)
                                {
                                    uriQuery = string.Format(MediaLibrary.SqlQueries.Text228, pos, entity.TitleOrder);
                                }
                            }
                            else
                            {
                                // Any oldNameCount other than 1 means the old position is still in
                                // use, so Text157 is formatted with the new position alone.
                                uriQuery = string.Format(MediaLibrary.SqlQueries.Text157, pos);
                            }

                            SqliteQueries.ExecuteUpdate(database, uriQuery, true);
                        }

                        // The new name is bound under two parameter names alongside the position
                        // and id; the other branch uses the same layout with the same Text227
                        // statement.
                        var query_i = new System.Data.SQLite.SQLiteParameter[]{
							new System.Data.SQLite.SQLiteParameter (StringTable.ReadString(19288), info.Name),
							new System.Data.SQLite.SQLiteParameter (StringTable.ReadString(19447), pos),
							new System.Data.SQLite.SQLiteParameter (StringTable.ReadString(19460), info.Name),
							new System.Data.SQLite.SQLiteParameter (StringTable.ReadString(19475), info.PersistentId)};

                        SqliteQueries.ExecuteUpdate(database, MediaLibrary.SqlQueries.Text227, query_i, true);

                    }
                    else
                    {
                        var query = new System.Data.SQLite.SQLiteParameter[]{
						new System.Data.SQLite.SQLiteParameter (StringTable.ReadString(19288), info.Name)};

                        // The position already held by the new name is read from the database and
                        // reused for this entry.
                        int pos_i = SqliteQueries.ExecuteScalarInt(database, MediaLibrary.SqlQueries.Text226, query, StringTable.ReadString(19482), false);

                        var query_i = new System.Data.SQLite.SQLiteParameter[]{
							new System.Data.SQLite.SQLiteParameter (StringTable.ReadString(19288), info.Name),
							new System.Data.SQLite.SQLiteParameter (StringTable.ReadString(19447), pos_i),
							new System.Data.SQLite.SQLiteParameter (StringTable.ReadString(19460), info.Name),
							new System.Data.SQLite.SQLiteParameter (StringTable.ReadString(19475), info.PersistentId)};
                        SqliteQueries.ExecuteUpdate(database, MediaLibrary.SqlQueries.Text227, query_i, true);

                        // When oldNameCount is 1, this entry was the last one holding the old name.
                        // Because it now joins an existing name's position, the rows after its old
                        // position are adjusted.
                        if (oldNameCount == 1)
                        {
                            // Text213 is formatted with the entry's former TitleOrder, the
                            // position that no longer has any holder.
                            string uriQuery_ = string.Format(MediaLibrary.SqlQueries.Text213, entity.TitleOrder);
                            SqliteQueries.ExecuteUpdate(database, uriQuery_, true);
                        }
                    }

                    // A CancelRegistration is queued only on the renamed path; the unchanged path
                    // completes the callback directly.
                    Changes.Add(new MediaLibrary.CancelRegistration(callback));

                    return true;
                }
                else
                {
                    callback.NotifyComplete();
                    return false;
                }
            }

            /// <summary>
            /// Builds a DeviceItem with fixed defaults (not repeating, MediaKind -1, ParentId 0,
            /// modified now) and persists it either as database rows when schemaVersion is 1 or as
            /// an XML plist file otherwise; both paths queue a CancelRegistration and return the
            /// same object.
            /// </summary>
            public DeviceItem CreateMediaItem(long id, string name, ISyncCallback callback)
            {
                DeviceItem playlist = new DeviceItem(id, name, string.Empty, DateTime.Now, false, false, 0, false, false);
                playlist.IsRepeating = false;
                playlist.MediaKind = -1;
                playlist.DateModified = DateTime.Now;
                playlist.ParentId = 0;

                if (schemaVersion == 1)
                {
                    // Dates are stored through TimeConverter.ToCoreDataSeconds rather than as
                    // DateTime values.
                    var parameters = new System.Data.SQLite.SQLiteParameter[]{
					    new System.Data.SQLite.SQLiteParameter(StringTable.ReadString(19505), playlist.Id),
					    new System.Data.SQLite.SQLiteParameter(StringTable.ReadString(19514), TimeConverter.ToCoreDataSeconds(playlist.DateAdded)),
					    new System.Data.SQLite.SQLiteParameter(StringTable.ReadString(19537), TimeConverter.ToCoreDataSeconds(playlist.DateModified)),
					    new System.Data.SQLite.SQLiteParameter(StringTable.ReadString(19288), name),
					    new System.Data.SQLite.SQLiteParameter(StringTable.ReadString(19564), playlist.Title),
					    new System.Data.SQLite.SQLiteParameter(StringTable.ReadString(19583), playlist.IsRepeating),
					    new System.Data.SQLite.SQLiteParameter(StringTable.ReadString(19602), playlist.ParentId)
					};

                    SqliteQueries.ExecuteUpdate(database, MediaLibrary.SqlQueries.Text230, parameters, false);
                    var xmlPlaylist = string.Format(MediaLibrary.SqlQueries.Text231, playlist.Id);
                    // A second statement, formatted with the new id, goes to archiveDatabase after
                    // the main insert succeeds.
                    SqliteQueries.ExecuteUpdate(archiveDatabase, xmlPlaylist, false);
                    Changes.Add(new MediaLibrary.CancelRegistration(callback));
                    return playlist;
                }
                else
                {
                    var sb = new System.Text.StringBuilder();
                    sb.Append(StringTable.ReadString(19621));
                    sb.Append(StringTable.ReadString(19700));
                    sb.Append(StringTable.ReadString(19908));
                    sb.Append(StringTable.ReadString(19953));
                    sb.Append(StringTable.ReadString(19968));
                    sb.Append(StringTable.ReadString(19985));

                    // XmlResolver is null, so loading the template fetches no external resources.
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(sb.ToString());
                    NSDictionary root = new NSDictionary(doc);
                    root.Add(StringTable.ReadString(20004), 0);
                    root.Add(StringTable.ReadString(20045), name);
                    root.Add(StringTable.ReadString(20054), id);

                    // PlayOrder is one more than the highest PlayOrder among existing file items:
                    // orders 1, 4 and 2 give 5, and no files give 1; database-only items are not
                    // considered.
                    var playlists = ScanXmlFiles();
                    int nameOrder = 0;
                    foreach (var p in playlists)
                    {
                        if (p.PlayOrder > nameOrder)
                        {
                            nameOrder = p.PlayOrder;
                        }
                    }

                    root.Add(StringTable.ReadString(20095), nameOrder + 1);
                    playlist.PlayOrder = nameOrder + 1;

                    NSArray playlistRefs = new NSArray();
                    root.Add(StringTable.ReadString(20116), playlistRefs);
                    root.Add(StringTable.ReadString(20153), 0);

                    XmlDocument plistDoc = root.ToXml();
                    // The file holds the UTF-8 bytes of the document's InnerXml.
                    var output = Encoding.UTF8.GetBytes(plistDoc.InnerXml);

                    // The id is written in uppercase hexadecimal, so id 255 puts FF into the file
                    // name format; GetMediaItem builds the same path from an id.
                    string plistFilename = string.Format(StringTable.ReadString(17720), Convert.ToString(id, 16).ToUpper());
                    string filePath = Path.Combine(baseDirectory, plistFilename + StringTable.ReadString(17745));
                    // The id is recorded in ItemIds before the file is written, so it stays
                    // recorded if the write throws.
                    this.ItemIds.Add(playlist.Id);
                    using (Stream fileStream = fileSystem.OpenWrite(filePath))
                    {
                        fileStream.Write(output, 0, output.Length);
                    }

                    Changes.Add(new MediaLibrary.CancelRegistration(callback));

                    return playlist;
                }
            }

            /// <summary>
            /// Database entries come first; a file entry is added only when no entry already in the
            /// list has its id, so the database version wins on collisions.
            /// </summary>
            public List<DeviceItem> GetDistinctMediaItems()
            {
                List<DeviceItem> playlists = new List<DeviceItem>();
                playlists.AddRange(LoadEntries(false));
                var filePlaylists = ScanXmlFiles();
                foreach (var filePlaylist in filePlaylists)
                {
                    // The loop variable is copied so the lambda compares against this iteration's
                    // entry.
                    var slot = filePlaylist;
                    var existing = playlists.Find(q =>
                    {
                        return q.Id.Equals(slot.Id);
                    });

                    if (existing == null)
                    {
                        playlists.Add(slot);
                    }
                }
                return playlists;
            }

            /// <summary>
            /// Returns the database entry when the query yields exactly one row; a null result, no
            /// rows or several rows fall through to the plist file with the same hex-derived name
            /// used by CreateMediaItem.
            /// </summary>
            public DeviceItem GetMediaItem(long id)
            {
                try
                {
                    string query = string.Format(MediaLibrary.SqlQueries.JoinedText023, id);
                    var dssqlpl = QueryWithRetry(query);

                    string plistFilename = string.Format(StringTable.ReadString(17720), Convert.ToString(id, 16).ToUpper());
                    string filePath = Path.Combine(baseDirectory, plistFilename + StringTable.ReadString(17745));

                    if (dssqlpl != null)
                    {
                        if (dssqlpl.Count == 1)
                        {
                            return CreateEntry(dssqlpl[0]);
                        }
                    }

                    // The file branch is taken only when fileSystem.DeleteDirectory(filePath)
                    // returns true; otherwise an ArgumentException naming the id is thrown and
                    // handled by the catch below.
                    if (fileSystem.DeleteDirectory(filePath))
                    {
                        FileInfo fi = new FileInfo(filePath);
                        return ParseXmlFile(fi);
                    }
                    else
                    {
                        throw new ArgumentException(StringTable.ReadString(20168) + id + StringTable.ReadString(20183));
                    }
                }
                catch (Exception ex)
                {
                    // Every exception in this method, including the one thrown above, is logged by
                    // message only and turned into a null result, so callers must check for null.
                    Loger.WriteLine(ex.Message, LogLevel.ERROR);
                    return null;
                }
            }
            #endregion
        }
    }
}
