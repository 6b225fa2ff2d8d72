/*
 * Links a media item to a row of the SQLite artist table, either by reusing the one row found for
 * its VirtualArtist name or by inserting new rows, and writes the chosen id and order value back
 * onto the item. AssignTrackArtist drives the work: FindArtist and FindArtists read rows through
 * ReadItemRow, CountAlbumTracks decides whether an album is new to an artist, ResetArtist seeds a
 * blank record, and SaveArtist writes each record. Order values are kept as position times 100, so
 * inserting a named artist shifts every later row up one slot. Rows from FindArtists(true, 0) are
 * given fresh ids after the current artist count once the main insert is done. All statements run
 * against the shared database handle using SqlQueries text.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace App.Media
{
    internal partial class MediaLibrary : IMediaSource, IStatusControl, IDisposable
    {
        private partial class ArtistSyncWorker
        {
            /// <summary>
            /// Three paths: a name matching exactly one row updates that row and returns; an empty
            /// name goes to the row from FindArtist(true, ...) or creates it; any other name is
            /// inserted at its sorted position. Flags on rows that already exist are OR-ed with the
            /// item's Format, so they can be set here but not cleared.
            /// </summary>
            public void AssignTrackArtist(MediaItem sourceInfo)
            {
                ArtistHolder holder = new ArtistHolder();
                if (!string.IsNullOrEmpty(sourceInfo.VirtualArtist))
                {
                    // FindArtist returns null for zero or several matching rows, so a duplicated
                    // name falls through to the insert path.
                    ArtistRecord existArtistInfo = FindArtist(false, sourceInfo.VirtualArtist);
                    if (existArtistInfo != null)
                    {
                        // With Share the item is not tied to the existing row; it gets the
                        // separate row created further down.
                        if (sourceInfo.Format != AccessFlags.Share)
                            sourceInfo.TrackArtistId = existArtistInfo.Id;

                        sourceInfo.TrackArtistOrder = (int)existArtistInfo.Popularity;

                        existArtistInfo.IsFavorite |= sourceInfo.Format == AccessFlags.Modify;
                        existArtistInfo.IsLocked |= sourceInfo.Format == AccessFlags.Read;
                        // A zero count means this album has no tracks under the artist yet, so the
                        // album counter grows once per new album rather than once per track.
                        if (CountAlbumTracks(existArtistInfo.Id, sourceInfo.AlbumId)==0) {
                            existArtistInfo.AlbumCount += 1;
                        }

                        // The update is formatted with the album count, the two flags as 1 or 0,
                        // and the row id.
                        string modifyArtistInfo = string.Format(SqlQueries.Text095, 
                            existArtistInfo.AlbumCount, existArtistInfo.IsLocked ? 1 : 0, existArtistInfo.IsFavorite ? 1 : 0, existArtistInfo.Id);

                        SqliteQueries.ExecuteUpdate(database, modifyArtistInfo, false);

                        if (sourceInfo.Format == AccessFlags.Share)
                        {
                            // The Share row takes the next id after the current artist count, e.g.
                            // 12 rows give id 13. HasArtwork makes SaveArtist use the shorter
                            // insert that binds only Kind, name and sort name.
                            ArtistRecord effactArtistInfo = new ArtistRecord();
                            effactArtistInfo.Id = CountArtistItems() + 1;
                            effactArtistInfo.Kind = effactArtistInfo.Id;
                            effactArtistInfo.HasArtwork = true;
                            effactArtistInfo.Name = sourceInfo.VirtualArtist;
                            effactArtistInfo.SortName = sourceInfo.VirtualSortArtist;
                            sourceInfo.TrackArtistId = effactArtistInfo.Id;
                            SaveArtist(effactArtistInfo);
                        }
                        return;
                    }
                }

                // These rows are read before the updates below and are re-saved with new ids at
                // the end of both branches.
                List<ArtistRecord> toReorderedArtist = FindArtists(true, 0);
                if (toReorderedArtist.Count != 0)
                {
                    SqliteQueries.ExecuteUpdate(database, SqlQueries.Text087, false);
                }

                // The string argument is not used when the first argument is true. A row found
                // here is saved again later in either branch.
                ArtistRecord vArtistInfo = FindArtist(true, string.Empty);
                // holder.expected becomes the new row in both creation paths, and holder.Matches
                // looks for it after sorting.
                holder.expected = new ArtistRecord();
                if (vArtistInfo != null)
                    SqliteQueries.ExecuteUpdate(database, SqlQueries.Text086, false);

                if (string.IsNullOrEmpty(sourceInfo.VirtualArtist))
                {
                    bool needToUpdate = false;
                    if (vArtistInfo != null)
                    {
                        sourceInfo.TrackArtistId = vArtistInfo.Id;
                        // The order is the album count plus 100, e.g. 40 albums give 140.
                        sourceInfo.TrackArtistOrder = CountAlbumItems() + 100;
                        vArtistInfo.Kind = vArtistInfo.Id;
                        if (CountAlbumTracks(vArtistInfo.Id, sourceInfo.AlbumId) == 0)
                        {
                            vArtistInfo.AlbumCount += 1;
                        }
                        vArtistInfo.IsFavorite |= sourceInfo.Format == AccessFlags.Modify;
                        vArtistInfo.IsLocked |= sourceInfo.Format == AccessFlags.Read;

                        vArtistInfo.NewNameOrder = vArtistInfo.Popularity;
                        SaveArtist(vArtistInfo);
                    }
                    else
                    {
                        // ResetArtist gives holder.expected id count+1 and Popularity album
                        // count+100, and vArtistInfo takes the next id. With 10 artists this gives
                        // ids 11 and 12.
                        ResetArtist(holder.expected);
                        vArtistInfo = new ArtistRecord();
                        vArtistInfo.AlbumCount = 1;
                        vArtistInfo.IsFavorite |= sourceInfo.Format == AccessFlags.Modify;
                        vArtistInfo.TrackCount = 1;
                        vArtistInfo.IsLocked |= sourceInfo.Format == AccessFlags.Read;
                        vArtistInfo.Id = holder.expected.Id + 1;
                        vArtistInfo.Kind = vArtistInfo.Id;
                        vArtistInfo.IsVisible = true;
                        vArtistInfo.Name = StringTable.ReadString(20678);
                        vArtistInfo.SortName = StringTable.ReadString(20678);
                        vArtistInfo.Popularity = 4294967295;
                        vArtistInfo.NewNameOrder = 4294967295;
                        
                        sourceInfo.TrackArtistId = vArtistInfo.Id;
                        // The track order comes from the seeded holder.expected row, not from
                        // vArtistInfo.
                        sourceInfo.TrackArtistOrder = (int)holder.expected.Popularity;
                        // holder.expected is saved before vArtistInfo, so the two inserts happen
                        // in id order.
                        SaveArtist(holder.expected);
                        SaveArtist(vArtistInfo);

                        needToUpdate = true;
                    }

                    // Each deferred row gets the next id and Kind after the current count, which
                    // already includes the rows just inserted. With 12 rows and two deferred, they
                    // become 13 and 14.
                    int maxArtistId = CountArtistItems();
                    foreach (ArtistRecord item in toReorderedArtist)
                    {
                        maxArtistId += 1;
                        item.Id = maxArtistId;
                        item.Kind = maxArtistId;
                        SaveArtist(item);
                    }

                    if (needToUpdate)
                    {
                        // vArtistInfo.Id - 1 equals holder.expected.Id here, because the two ids
                        // were assigned one after the other.
                        string updateArtistCommand = string.Format(SqlQueries.Text099, (vArtistInfo.Id - 1));
                        SqliteQueries.ExecuteUpdate(database, updateArtistCommand, true);
                    }

                }
                else
                {
                    holder.expected.AlbumCount = 1;
                    holder.expected.TrackCount = 0;
                    holder.expected.IsFavorite |= sourceInfo.Format == AccessFlags.Modify;
                    holder.expected.IsLocked |= sourceInfo.Format == AccessFlags.Read;
                    holder.expected.Id = CountArtistItems() + 1;
                    holder.expected.IsVisible = false;
                    holder.expected.Name = sourceInfo.VirtualArtist;
                    holder.expected.SortName = sourceInfo.VirtualSortArtist;

                    // The Share placeholder keeps id -1 until the final loop. Because it is
                    // appended last, it receives the last id handed out.
                    ArtistRecord toOrderArtistInfo = null;
                    if (sourceInfo.Format == AccessFlags.Share)
                    {
                        toOrderArtistInfo= new ArtistRecord();
                        toOrderArtistInfo.Id = -1;
                        toOrderArtistInfo.HasArtwork = true;
                        toOrderArtistInfo.Name = sourceInfo.VirtualArtist;
                        toOrderArtistInfo.SortName = sourceInfo.VirtualSortArtist;
                        toReorderedArtist.Add(toOrderArtistInfo);
                    }
                    List<ArtistRecord> artistItems = FindArtists(false, 0);

                    // The converter delegate is created once and kept in artistConverter2 for
                    // later calls.
                    if (artistConverter2 == null)
                        artistConverter2 = ToArtistRef;
                    List<Candidate> orderedArtist = artistItems.ConvertAll(artistConverter2);
                    orderedArtist.Add(holder.expected);
                    orderedArtist.Sort(new ArtistOrderComparer());
                    // The new record's zero-based position p in the sorted list sets Kind to p+1
                    // and both orders to (p+1)*100, e.g. index 2 gives Kind 3 and order 300. If
                    // holder.Matches finds nothing, an ArgumentException is thrown before this
                    // branch writes anything.
                    int singleSortIndex = orderedArtist.FindIndex(holder.Matches);
                    if (singleSortIndex != -1)
                    {
                        holder.expected.Kind = singleSortIndex + 1;
                        holder.expected.Popularity = (singleSortIndex + 1) * 100;
                        holder.expected.NewNameOrder = (singleSortIndex + 1) * 100;
                    }
                    else
                        throw new ArgumentException(StringTable.ReadString(21525));

                    SqliteQueries.ExecuteUpdate(database, string.Format(SqlQueries.JoinedText092, holder.expected.Kind - 1), true);
                    
                    // This is 100 times the sorted count, and that count includes the new record.
                    // Dividing by 100 later gives the count back, so vArtistInfo's Kind becomes
                    // count+1, e.g. 6 entries give 7.
                    int afterListIndex = orderedArtist.Count * 100;
                    // Inserting at Kind-1 makes list index i match Kind i+1, which the loop below
                    // relies on.
                    artistItems.Insert(holder.expected.Kind - 1, holder.expected);
                    
                    bool emptyPersistent = true;
                    // Rows before the insertion point are left alone, and the new record is saved
                    // with the values computed above. Every later row moves to Kind i+1 and order
                    // (i+1)*100: with the new row at index 2, the old third row becomes Kind 4
                    // with order 400. emptyPersistent stays true only when the new record lands
                    // last.
                    for (int i = 0; i < artistItems.Count; i++)
                    {
                        ArtistRecord artistInfo = artistItems[i];
                        if (i >= holder.expected.Kind - 1)
                        {
                            if (i != holder.expected.Kind - 1)
                            {
                                artistInfo.Kind = i + 1;
                                artistInfo.NewNameOrder = (i + 1) * 100;
                                emptyPersistent = false;
                            }
                            SaveArtist(artistInfo);
                        }
                    }
                    if (sourceInfo.Format != AccessFlags.Share)
                        sourceInfo.TrackArtistId = holder.expected.Kind;
                    sourceInfo.TrackArtistOrder = (int)holder.expected.NewNameOrder;
                    if (vArtistInfo != null)
                    {
                        vArtistInfo.Kind = afterListIndex / 100 + 1;
                        vArtistInfo.NewNameOrder = vArtistInfo.Popularity;
                        SaveArtist(vArtistInfo);
                    }

                    string updateGKeyMaps = string.Format(SqlQueries.Text098, holder.expected.Kind);
                    // emptyPersistent is passed as the flag of this update, and it is true only
                    // when no existing row was shifted.
                    SqliteQueries.ExecuteUpdate(database, updateGKeyMaps, emptyPersistent);
                    int maxArtistId = CountArtistItems();
                    foreach (ArtistRecord item in toReorderedArtist)
                    {
                        maxArtistId += 1;
                        item.Id = maxArtistId;
                        item.Kind = maxArtistId;
                        SaveArtist(item);
                    }
                    // For Share the item points to the placeholder row, which was appended last
                    // and so received maxArtistId.
                    if (sourceInfo.Format == AccessFlags.Share)
                        sourceInfo.TrackArtistId = maxArtistId;
                }
            }

            /// <summary>
            /// fill an artist info before insert into sqlite
            /// </summary>
            /// <param name="sortArtistInfo">artist info to be written</param>
            public void SaveArtist(ArtistRecord sortArtistInfo)
            {
                // HasArtwork records bind only Kind, Name and SortName and use Text094. Other
                // records also bind NewNameOrder, the two flags and visibility as 1 or 0, and both
                // counts, and use Text093. Popularity itself is never bound, and empty names are
                // bound as null rather than empty text.
                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                parameters.Add(new SQLiteParameter(StringTable.ReadString(19505), sortArtistInfo.Kind));
                parameters.Add(new SQLiteParameter(StringTable.ReadString(20205), string.IsNullOrEmpty(sortArtistInfo.Name) ? null : sortArtistInfo.Name));
                if (!sortArtistInfo.HasArtwork)
                    parameters.Add(new SQLiteParameter(StringTable.ReadString(20819), sortArtistInfo.NewNameOrder));
                parameters.Add(new SQLiteParameter(StringTable.ReadString(20842), string.IsNullOrEmpty(sortArtistInfo.SortName) ? null : sortArtistInfo.SortName));
                if (!sortArtistInfo.HasArtwork)
                {
                    parameters.Add(new SQLiteParameter(StringTable.ReadString(20886), sortArtistInfo.IsLocked ? 1 : 0));
                    parameters.Add(new SQLiteParameter(StringTable.ReadString(20907), sortArtistInfo.IsFavorite ? 1 : 0));
                    parameters.Add(new SQLiteParameter(StringTable.ReadString(21536), sortArtistInfo.TrackCount));
                    parameters.Add(new SQLiteParameter(StringTable.ReadString(20863), sortArtistInfo.IsVisible ? 1 : 0));
                    parameters.Add(new SQLiteParameter(StringTable.ReadString(21591), sortArtistInfo.AlbumCount));
                }

                string insertArtistCommand = sortArtistInfo.HasArtwork ? SqlQueries.Text094 : SqlQueries.Text093;
                SqliteQueries.ExecuteUpdate(database, insertArtistCommand, parameters.ToArray(), false);
            }

            private List<ArtistRecord> FindArtists(bool norNeedSameAlbums, int groupKeyOperId)
            {
                List<ArtistRecord> ArtistItems = new List<ArtistRecord>();
                string command = string.Empty ;
                // A nonzero groupKeyOperId takes precedence and is formatted into JoinedText091.
                // Otherwise the flag picks Text080 when false or JoinedText084 when true.
                if (groupKeyOperId != 0)
                {
                    command = string.Format(SqlQueries.JoinedText091, groupKeyOperId);
                }
                else
                {
                    command = !norNeedSameAlbums ? SqlQueries.Text080 : SqlQueries.JoinedText084;
                }
                List<Dictionary<string, object>> queryResults = SqliteQueries.QueryRecords(database, command, columns);
                // A null or empty result gives an empty list, never null.
                if (queryResults != null && queryResults.Count > 0)
                {
                    foreach (var item in queryResults)
                    {
                        ArtistRecord SingleInfo = ReadItemRow(item);
                        ArtistItems.Add(SingleInfo);
                    }
                }
                return ArtistItems;
            }

            private void ResetArtist(ArtistRecord artistInfo)
            {
                // Only the id, Kind and order fields depend on database counts; everything else is
                // cleared, so the record carries no name.
                artistInfo.AlbumCount = 0;
                artistInfo.IsFavorite = false;
                artistInfo.TrackCount = 0;
                artistInfo.IsLocked = false;
                artistInfo.Id = CountArtistItems() + 1;
                artistInfo.Kind = artistInfo.Id;
                artistInfo.IsVisible = false;
                artistInfo.Name = null;
                artistInfo.SortName = null;
                artistInfo.Popularity = CountAlbumItems() + 100;
                artistInfo.NewNameOrder = artistInfo.Popularity;
            }

            /// <summary>
            /// query artist info by artist name. if isNameQuery is set, query the virtual artist info instead.
            /// </summary>
            private ArtistRecord FindArtist(bool isNameQuery, string ArtistsOrAlbum)
            {
                List<Dictionary<string, object>> queryResults = null;
                if (isNameQuery)
                {
                    string command = SqlQueries.JoinedText082;
                    queryResults = SqliteQueries.QueryRecords(database, command, columns);
                }
                else {
                    SQLiteParameter[] parameters = new SQLiteParameter[ ]{
                        new SQLiteParameter(StringTable.ReadString(20205), ArtistsOrAlbum),
                    };

                    queryResults = SqliteQueries.QueryRecords(database, SqlQueries.JoinedText083, parameters, columns);
                }
                // A record is returned only when the query yields exactly one row; no rows or
                // several rows give null.
                if (queryResults != null)
                {
                    if (queryResults.Count == 1)
                    {
                        ArtistRecord existSortArtistInfo = ReadItemRow(queryResults[0]);
                        return existSortArtistInfo;
                    }
                }
                return null;
            }

            private int CountAlbumTracks(int itemPersistentId, long albumPersistentId)
            {
                // Both ids are formatted into Text085, and the scalar is read from the column
                // whose name comes from the string table.
                string queryString = string.Format(SqlQueries.Text085,
                    itemPersistentId, albumPersistentId);
                int queryResult = SqliteQueries.ExecuteScalarInt(database, queryString, StringTable.ReadString(19301), true);
                return queryResult;
           }

        }
    }
}
