/*
 * Maintains genre rows in the SQLite library database during an artist sync: it reads genre
 * records, finds one by name or the single placeholder row, assigns a media item to a genre, and
 * renumbers genres when one is removed. AssignGenre drives the flow, calling FindGenre,
 * CountGenreUsage, GetMaxGenreId, LoadGenres and InsertComposer in turn. A placeholder genre with
 * an empty name and an order of UInt32.MaxValue holds items that have no genre. Item genre order
 * values are the genre's order times 100, and ShiftGenreOrders keeps ids and orders contiguous
 * after a removal.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

using ZALRELIN.Common.Data;

namespace App.Media
{
    partial class MediaLibrary
    {
        private partial class ArtistSyncWorker
        {
            /// <summary>
            /// Static and shared by every worker; AssignGenre sets it to ToCandidate on first use
            /// and reuses it for later conversions.
            /// </summary>
            private static Converter<MediaLibrary.GenreRecord, Candidate>
                               genreConverter;
        
            /// <summary>
            /// Column list passed to QueryRecords by LoadGenres and FindGenre, so it must be set
            /// before either runs.
            /// </summary>
            private String[]
                               accountColumns;
        
            /// <summary>
            /// Builds an ArtistRecord from one query row; missing name or sort name values become
            /// empty strings, and a missing vol value gives a Popularity of 0.
            /// </summary>
            private MediaLibrary.ArtistRecord ReadItemRow(
                Dictionary<string, Object> row)
            {
                MediaLibrary.ArtistRecord artist = new MediaLibrary.ArtistRecord();
                artist.AlbumCount = Convert.ToInt32(row["songrating"]);
                artist.IsFavorite = Convert.ToInt32(row["playcount"]) == 1 ? true : false;
                artist.TrackCount = Convert.ToInt32(row["skipcount"]);
                artist.IsLocked = Convert.ToInt32(row["has_artwork"]) == 1;
                artist.Id = Convert.ToInt32(row["genreid"]);
                artist.IsVisible = Convert.ToInt32(row["metadata_read"]) == 1 ? true : false;
                artist.Name = row["dbid"] is DBNull ? string.Empty : row["dbid"].ToString();
                artist.SortName = row["sortname"] is DBNull ? string.Empty : row["sortname"].ToString();
                artist.HasArtwork = row["vol"] is DBNull ? true : false;
                artist.Popularity = row["vol"] is DBNull ? 0 : Convert.ToInt64(row["vol"]);
                return artist;
            }
            
            /// <summary>
            /// Returns the integer scalar from query Text088, read from its maxvolume column.
            /// </summary>
            private Int32 CountAlbumItems(
                )
            {
                int count = SqliteQueries.ExecuteScalarInt(database,
                    MediaLibrary.SqlQueries.Text088, "maxvolume", true);
                    
                return count;                 
            }

            /// <summary>
            /// Returns the integer scalar from query Text089, read from its songrating column.
            /// </summary>
            private Int32 CountArtistItems(
                )
            {
                int count = SqliteQueries.ExecuteScalarInt(database,
                    MediaLibrary.SqlQueries.Text089, "songrating", true);
                    
                return count;                 
            }

            
            /// <summary>
            /// Sets GenreId and GenreOrder on the item and writes the matching genre rows, taking
            /// one of three paths: no genre text goes to the placeholder, a known name reuses that
            /// genre, and an unknown name inserts a new genre at its sorted position.
            /// </summary>
            private void AssignGenre(
                MediaLibrary.MediaItem item)
            {
                MediaLibrary.ArtistSyncWorker.PersonFilter filter = new MediaLibrary.ArtistSyncWorker.PersonFilter();
                
                // Null unless query JoinedText102 returns exactly one row.
                MediaLibrary.GenreRecord placeholder = FindGenre(true, string.Empty);
                if (placeholder != null)
                {
                    SqliteQueries.ExecuteUpdate(database,
                        MediaLibrary.SqlQueries.JoinedText109, false);
                }
                
                filter.expected = new MediaLibrary.GenreRecord();
                
                // An item with no genre text is filed under the placeholder, which is created here
                // if it does not exist yet.
                if (string.IsNullOrEmpty(item.Genre))
                {
                    if (placeholder != null)
                    {
                        if (!IsExcludedKind(item))
                        {
                            int albumCount = 0;
                            int trackCount = 0;
                            
                            CountGenreUsage(
                                    ref trackCount, ref albumCount,
                                    placeholder.Id, item.AlbumId,
                                    item.AlbumArtistId);
                                    
                            // A usage count of zero from CountGenreUsage bumps the matching
                            // counter; any other count leaves it as it is.
                            if (trackCount == 0)
                                placeholder.TrackCount++;
                                        
                            if (albumCount == 0)
                                placeholder.AlbumCount++;
                        }
                    }
                    else
                    {
                        // New placeholder: order UInt32.MaxValue keeps it out of the decrements in
                        // ShiftGenreOrders, and an excluded item starts both counts at 0 instead
                        // of 1.
                        placeholder = new MediaLibrary.GenreRecord();
                                        
                        placeholder.AlbumCount =
                            IsExcludedKind(item) ? 0 : 1;
                                            
                        placeholder.TrackCount =
                            IsExcludedKind(item) ? 0 : 1;
                        placeholder.GenreOrder2 = UInt32.MaxValue;
                        placeholder.Id = GetMaxGenreId() + 1;
                        placeholder.IsVisible = true;
                        placeholder.Name = string.Empty;
                    }
                
                    placeholder.IsLocked |= item.Format == AccessFlags.Read;
                    placeholder.NewGenreOrder = placeholder.GenreOrder2;
                    item.GenreId = placeholder.Id;
                    // The placeholder's id, not its order, sets the item's order: id 7 gives 700.
                    item.GenreOrder = (int) placeholder.Id * 100;
                    
                    InsertComposer(placeholder);
                }
                else
                {
                    MediaLibrary.GenreRecord genre = 
                        FindGenre(false, item.Genre);
                        
                    if (genre != null)
                    {
                        item.GenreId = genre.Id;
                        // Existing genre: order 4 gives an item order of 400.
                        item.GenreOrder = (int) genre.GenreOrder2 * 100;
                        
                        if (!IsExcludedKind(item))
                        {
                            int albumCount = 0;
                            int trackCount = 0;
                            
                            CountGenreUsage(
                                    ref trackCount, ref albumCount,
                                    genre.Id, item.AlbumId,
                                    item.AlbumArtistId);
                                    
                            if (trackCount == 0)
                                genre.TrackCount++;
                                        
                            if (albumCount == 0)
                                genre.AlbumCount++;
                
                            // Text114 gets the album count, track count and id in that order, so
                            // these arguments must match its placeholders.
                            string sql = 
                                string.Format(MediaLibrary.SqlQueries.Text114,
                                    genre.AlbumCount, genre.TrackCount, genre.Id);
                            
                            SqliteQueries.ExecuteUpdate(database, sql, false);
                        }
                    }
                    else
                    {                    
                        // Unknown name: the new genre is built in filter.expected, with one more
                        // than the Text107 value as its id, and it is hidden until it is inserted.
                        filter.expected.AlbumCount =
                            IsExcludedKind(item) ? 0 : 1;
                        filter.expected.TrackCount =
                            IsExcludedKind(item) ? 0 : 1;
                        filter.expected.IsLocked |=
                            item.Format == AccessFlags.Read;
                        filter.expected.Id = GetMaxGenreId() + 1;
                        filter.expected.IsVisible = false;
                        filter.expected.Name = item.Genre;
                        filter.expected.SortName = filter.expected.Name;
                        
                        List<MediaLibrary.GenreRecord> list = 
                                LoadGenres(false);
                                
                        // Every stored genre plus the new one is sorted with ArtistOrderComparer;
                        // the position filter.Matches finds there becomes the new genre's order.
                        List<Candidate> candidates = 
                            list.ConvertAll(genreConverter ?? (genreConverter = ToCandidate));
                                
                        candidates.Add(filter.expected);
                        candidates.Sort(new ArtistOrderComparer());
                        
                        int index = candidates.FindIndex(filter.Matches);
                        if (index != -1)
                        {
                            // Orders are one-based, so index 2 gives order 3 and an item order of
                            // 300.
                            filter.expected.GenreOrder2 = index + 1;
                            filter.expected.NewGenreOrder = index + 1;
                            item.GenreOrder = (index + 1) * 100;
                            item.GenreId = filter.expected.Id;
                        }
                        else
                        {
                            // Reached only if the sorted list holds nothing that filter.Matches
                            // accepts, so no order can be given.
                            throw new ArgumentException("Moved iTunes Genre entry unknown in genre table.");
                        }
                        
                        string orderSql = 
                            string.Format(MediaLibrary.SqlQueries.Text112,
                                filter.expected.GenreOrder2);
                    
                        string updateSql =
                            string.Format(MediaLibrary.SqlQueries.Text113,
                                filter.expected.NewGenreOrder * 100);
                        
                        // Both updates get a true flag only when the new genre sorted to the last
                        // position.
                        SqliteQueries.ExecuteUpdate(database, updateSql, index == candidates.Count - 1);
                        
                        SqliteQueries.ExecuteUpdate(database, orderSql, 
                            index == candidates.Count - 1);
                        
                        InsertComposer(filter.expected);
                    }
                    
                    // When a placeholder existed, it is written again with one more than the
                    // current Text107 value as its id, which is read after any new genre was
                    // inserted above.
                    if (placeholder != null)
                    {
                        placeholder.Id = GetMaxGenreId() + 1;
                        placeholder.NewGenreOrder = placeholder.GenreOrder2;
                        
                        InsertComposer(placeholder);
                    }
                }
            }
            
            /// <summary>
            /// True for any format other than Read or Modify; such items count 0 toward album and
            /// track totals and are skipped by the usage counting.
            /// </summary>
            private bool IsExcludedKind(
                MediaLibrary.MediaItem item)
            {
                return !(item.Format == AccessFlags.Read || item.Format == AccessFlags.Modify);
            }
            
            /// <summary>
            /// Runs Text108, then closes the gap left by removedGenre in all stored genres, writes
            /// each back through InsertComposer, and runs Text222 and Text223 for the removed order
            /// and id.
            /// </summary>
            private void ShiftGenreOrders(
                MediaLibrary.GenreRecord removedGenre)
            {
                List<MediaLibrary.GenreRecord> list = LoadGenres(false);
                // The flag is true only when more than one genre was loaded.
                SqliteQueries.ExecuteUpdate(database, MediaLibrary.SqlQueries.Text108, list.Count > 1);

                for (Int32 i = 0; i < list.Count; i++)
                {
                    MediaLibrary.GenreRecord genre = list[i];
                    // Example: removing id 3 with order 2 turns a genre with id 5 and order 4 into
                    // id 4 with order 3.
                    if (genre.Id > removedGenre.Id)
                        genre.Id--;
                    if (genre.GenreOrder2 > removedGenre.GenreOrder2)
                    {
                        // The placeholder order UInt32.MaxValue is never decremented, so the
                        // placeholder stays at that order.
                        if (genre.GenreOrder2 != UInt32.MaxValue)
                            genre.GenreOrder2--;
                    }
                    genre.NewGenreOrder = genre.GenreOrder2;
                    InsertComposer(genre);
                }
                
                // Text222 gets the removed order times 100, the same scale as item orders.
                string sql =
                    string.Format(MediaLibrary.SqlQueries.Text222,
                        removedGenre.GenreOrder2 * 100);

                string idSql =
                    string.Format(MediaLibrary.SqlQueries.Text223,
                        removedGenre.Id);
                
                SqliteQueries.ExecuteUpdate(database, sql, true);
                SqliteQueries.ExecuteUpdate(database, idSql, true);
            }
            
            /// <summary>
            /// Runs JoinedText101 when alternate is true and Text100 otherwise, and converts each
            /// row with ReadGenre; a null or empty result gives an empty list.
            /// </summary>
            private List<MediaLibrary.GenreRecord> LoadGenres(
                bool alternate)
            {
                List<MediaLibrary.GenreRecord> list = 
                    new List<MediaLibrary.GenreRecord>();
                    
                string query = alternate 
                    ? MediaLibrary.SqlQueries.JoinedText101 
                    : MediaLibrary.SqlQueries.Text100;
                    
                List<Dictionary<string, Object>> rows = 
                    SqliteQueries.QueryRecords(database,
                        query, accountColumns);
                
                if (rows != null)
                {
                    if (rows.Count > 0)
                    {
                        for (int index = 0; index < rows.Count; index++)
                        {
                            MediaLibrary.GenreRecord genre = ReadGenre(rows[index]);
                            list.Add(genre);
                        }
                    }
                }
                
                return list;
            }
            
            /// <summary>
            /// Fields come straight from the named columns; a missing name becomes an empty string,
            /// and SortName always copies Name.
            /// </summary>
            private MediaLibrary.GenreRecord ReadGenre(
                Dictionary<string, Object> row)
            {
                MediaLibrary.GenreRecord genre = new MediaLibrary.GenreRecord();
                genre.AlbumCount = Convert.ToInt32(row["songCount"]);
                genre.TrackCount = Convert.ToInt32(row["albumCount"]);
                genre.GenreOrder2 = Convert.ToInt64(row["playOrderNumber"]);
                genre.IsLocked = Convert.ToInt32(row["source"]) == 1;
                genre.Id = Convert.ToInt32(row["genreId"]);
                genre.IsVisible = Convert.ToInt32(row["metadata_read"]) == 1 ? true : false;
                genre.Name = row["dbid"] is DBNull ? string.Empty : row["dbid"].ToString();
                genre.SortName = genre.Name;
                return genre;
            }
            
            private MediaLibrary.GenreRecord FindGenre(
                bool placeholder, String name)
            {
                List<Dictionary<string, Object>> rows = null;
                if (placeholder)
                {
                    string query = MediaLibrary.SqlQueries.JoinedText102;
                    rows = SqliteQueries.QueryRecords(database,
                        query, accountColumns);
                }
                else
                {
                    List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                    parameters.Add(new SQLiteParameter("@dbid", name));

                    rows = SqliteQueries.QueryRecords(database,
                        MediaLibrary.SqlQueries.JoinedText103, 
                        parameters.ToArray(), accountColumns);
                }

                if (rows != null && rows.Count == 1)
                {
                    MediaLibrary.GenreRecord genre = ReadGenre(rows[0]);
                    return genre;
                }
                
                return null;
            }

            /// <summary>
            /// Writes the result of query Text105, formatted with the genre and album artist ids,
            /// to trackCount, and the result of Text106, formatted with the genre and album ids, to
            /// albumCount; AssignGenre checks each for zero.
            /// </summary>
            private void CountGenreUsage(ref int trackCount, ref int albumCount,
                int genreId, long albumId, long albumArtistId)
            {
                string trackSql = string.Format(
                    MediaLibrary.SqlQueries.Text105,
                    genreId, albumArtistId);

                string albumSql = string.Format(
                    MediaLibrary.SqlQueries.Text106,
                    genreId, albumId);
                    
                trackCount =
                    SqliteQueries.ExecuteScalarInt(database, trackSql, "songrating", true);

                albumCount =
                    SqliteQueries.ExecuteScalarInt(database, albumSql, "songrating", true);
            }

            /// <summary>
            /// Reads the albumid column of query Text104 into a list of ints; a null result gives
            /// an empty list.
            /// </summary>
            private List<Int32> ListGenreIds()
            {
                List<Int32> result = new List<int>();
                List<Object> rows =
                    SqliteQueries.QueryColumn(database,
                        MediaLibrary.SqlQueries.Text104, "albumid");
                    
                if (rows != null)
                {
                    foreach (Object item in rows)
                    {
                        // The unboxing cast only succeeds when the boxed value is a long; any
                        // other type throws InvalidCastException.
                        long value = (long) item;
                        result.Add((int) value);
                    }
                }
                return result;
            }
            
            /// <summary>
            /// Returns the integer scalar from query Text107's maxvolume column; adding 1 to it
            /// gives the id for a new genre or placeholder.
            /// </summary>
            private Int32 GetMaxGenreId(
                )
            {
                int maxId = SqliteQueries.ExecuteScalarInt(database,
                    MediaLibrary.SqlQueries.Text107, "maxvolume", true);

                return maxId;
            }
        }

    }
}
