/*
 * Writes a transferred media item into SQLite databases through formatted SQL templates, then
 * keeps track ordering and artist and album sort-name records in step with it. WriteTrackTags
 * builds statements keyed on the item's PersistentId, picks one statement by track kind, and runs
 * them against three database handles, adding title-order and series-order rows only when a count
 * query finds none. WriteTrackOrder saves title and order pairs, runs one update, then writes the
 * saved orders back. SyncAlbumArtistSortNames loads the artist and album records, fills counters
 * through LoadTrackCounts and LoadTrackPositions, and from those counters chooses between the
 * sort-name writers and the relation writers. All SQL text comes from SqlQueries and all column
 * names from StringTable.
 */
using System;
using System.Collections.Generic;

namespace App.Media
{
    /// <summary>
    /// メディアライブラリ
    /// </summary>
    internal partial class MediaLibrary : IMediaSource, IStatusControl, IDisposable
    {
        private partial class ArtistSyncWorker
        {
            /// <summary>
            /// 転送メディアの情報をDBに登録する
            /// </summary>
            /// <param name="item">転送メディア</param>
            private void WriteTrackTags(MediaItem item)
            {
                // These eight statements are only formatted here, so when the kind check below
                // throws, no statement has been executed yet.
                string cmd1 = string.Format(SqlQueries.Text159, item.PersistentId);
                string cmd2 = string.Format(SqlQueries.Text160, item.PersistentId);
                string cmd3 = string.Format(SqlQueries.Text161, item.PersistentId);
                string cmd4 = string.Format(SqlQueries.Text162, item.PersistentId);
                string cmd5 = string.Format(SqlQueries.Text164, item.PersistentId);
                string cmd6 = string.Format(SqlQueries.Text165, item.PersistentId);
                string cmd7 = string.Format(SqlQueries.Text166, item.PersistentId);
                string cmd8 = string.Format(SqlQueries.Text167, item.PersistentId);

                // Each kind not named in the chain below falls through to the final else, so
                // kindCmd is never executed while still empty.
                string kindCmd = string.Empty;
                if (item.Kind == TrackKind.Movie)
                {
                    kindCmd = string.Format(SqlQueries.Text168, item.PersistentId);
                }
                else if (item.Kind == TrackKind.TvShow || item.Kind == TrackKind.Video)
                {
                    kindCmd = string.Format(SqlQueries.JoinedText171, item.PersistentId);
                }
                else if (item.Kind == TrackKind.MusicVideo || item.Kind == TrackKind.Ringtone)
                {
                    kindCmd = string.Format(SqlQueries.JoinedText169, item.PersistentId);
                }
                else if (item.Kind == TrackKind.Audio || item.Kind == TrackKind.Podcast || item.Kind == TrackKind.Rental || item.Kind == TrackKind.Book)
                {
                    kindCmd = string.Format(SqlQueries.JoinedText170, item.PersistentId);
                }
                else
                {
                    // Throwing here aborts the method before any database write, because every
                    // ExecuteUpdate call comes after this chain.
                    throw new ArgumentException(StringTable.ReadString(20233));
                }

                // The kind-specific statement runs first and cmd6 runs before cmd5. cmd7 goes to
                // dataDatabase and cmd8 to archiveDatabase, while the rest use database. The third
                // argument is false for kindCmd, cmd1 and cmd7 and true for the others.
                SqliteQueries.ExecuteUpdate(database, kindCmd, false);
                SqliteQueries.ExecuteUpdate(database, cmd1, false);
                SqliteQueries.ExecuteUpdate(database, cmd2, true);
                SqliteQueries.ExecuteUpdate(database, cmd3, true);
                SqliteQueries.ExecuteUpdate(database, cmd4, true);
                SqliteQueries.ExecuteUpdate(database, cmd6, true);
                SqliteQueries.ExecuteUpdate(database, cmd5, true);
                SqliteQueries.ExecuteUpdate(dataDatabase, cmd7, false);
                SqliteQueries.ExecuteUpdate(archiveDatabase, cmd8, true);

                // The insert runs only when the count is zero. For example, with TitleOrder 5, a
                // count of 0 inserts a row, while a count of 1 skips the insert, so a repeated
                // call adds no second row.
                string countCmd = string.Format(SqlQueries.Text210, item.TitleOrder);
                int count = SqliteQueries.ExecuteScalarInt(database, countCmd, string.Empty, true);
                if (count == 0)
                {
                    string insertCmd = string.Format(SqlQueries.Text213, item.TitleOrder);
                    SqliteQueries.ExecuteUpdate(database, insertCmd, true);
                }

                // Series order is checked only from 100 upward: a value of 99 skips both queries,
                // while 100 runs the count and may insert.
                if (item.SeriesNameOrder >= 100)
                {
                    int seriesCount = SqliteQueries.ExecuteScalarInt(database, string.Format(SqlQueries.Text211, item.SeriesNameOrder), string.Empty, true);
                    if (seriesCount == 0)
                    {
                        SqliteQueries.ExecuteUpdate(database, string.Format(SqlQueries.Text212, item.SeriesNameOrder), true);
                    }
                }
            }

            /// <summary>
            /// 楽曲の順序を更新する
            /// </summary>
            /// <param name="item">転送メディア</param>
            private void WriteTrackOrder(MediaItem item)
            {
                // The two lists run in parallel, so index i in both refers to the same row. In the
                // order list, -1 marks a row whose order column was DBNull.
                List<long> titleList = new List<long>();
                List<int> titleOrderCountList = new List<int>();

                string titleListCmd = string.Format(SqlQueries.Text173, item.PersistentId);
                // Two columns are requested by names read from StringTable. A null result or an
                // empty result leaves both lists empty, and the loops below then do nothing.
                List<Dictionary<string, object>> indiTitleList = SqliteQueries.QueryRecords(database, titleListCmd, new string[] { StringTable.ReadString(20294), StringTable.ReadString(20321) });
                if (indiTitleList != null)
                {
                    if (indiTitleList.Count > 0)
                    {
                        foreach (Dictionary<string, object> title in indiTitleList)
                        {
                            titleList.Add(Convert.ToInt64(title[StringTable.ReadString(20294)]));
                            // DBNull is tested before converting because Convert.ToInt32 throws
                            // InvalidCastException on DBNull.Value.
                            if (!(title[StringTable.ReadString(20321)] is DBNull))
                            {
                                titleOrderCountList.Add(Convert.ToInt32(title[StringTable.ReadString(20321)]));
                            }
                            else
                            {
                                titleOrderCountList.Add(-1);
                            }
                        }
                    }
                }

                // The count is taken before Text163 runs. It is later matched against title ids,
                // not against positions.
                long count = CountPages();

                // The rows were read before this update so that the loop below can write the saved
                // order values back after Text163 has run. Moving the read after this line would
                // change what gets restored.
                string cmd = string.Format(SqlQueries.Text163, item.PersistentId);
                SqliteQueries.ExecuteUpdate(database, cmd, true);

                // findIndex is -1 when no listed title equals the count, and also when the query
                // returned no rows; the final update below is then skipped.
                int findIndex = titleList.IndexOf(count);
                // Only non-null orders are replayed, each with its own title id. For example, rows
                // (7,3) and (8,null) produce one Text175 call, with 7 and 3.
                for (int i = 0; i < titleList.Count; i++)
                {
                    if (titleOrderCountList[i] != -1)
                    {
                        cmd = string.Format(SqlQueries.Text175, titleList[i], titleOrderCountList[i]);
                        SqliteQueries.ExecuteUpdate(database, cmd, true);
                    }
                }

                // Example: with count 8, titles [7,8] and orders [3,5], findIndex is 1 and Text176
                // runs with 5. With orders [3,-1], nothing runs.
                if (findIndex >= 0 && titleOrderCountList[findIndex] != -1)
                {
                    cmd = string.Format(SqlQueries.Text176, titleOrderCountList[findIndex]);
                    SqliteQueries.ExecuteUpdate(database, cmd, true);
                }
            }

            /// <summary>
            /// アーティスト・アルバムのソート名と関連情報を更新する
            /// </summary>
            /// <param name="item">転送メディア</param>
            private void SyncAlbumArtistSortNames(MediaItem item)
            {
                // The artist is loaded as an AlbumRecord by AlbumArtistId, and the album as a
                // TrackRecord by AlbumId. If either is missing, the method returns without any
                // write.
                AlbumRecord indiArtist = LoadAlbum(item.AlbumArtistId);
                TrackRecord indiAlbum = FindAlbum(item.AlbumId);

                if (indiArtist == null || indiAlbum == null)
                {
                    return;
                }

                // These counters start at zero and are filled by reference. Their values alone
                // decide which branch runs below.
                int isChange = 0;
                int checkSum = 0;
                int checkAlbum = 0;
                LoadTrackCounts(ref isChange, ref checkSum, ref checkAlbum, item.AlbumArtistId);

                int containerContains = 0;
                int containerIsFavor = 0;
                int containerIsFavorAfter = 0;
                int relationContains = 0;
                int relationCount = 0;
                LoadTrackPositions(ref containerContains, ref containerIsFavor, ref containerIsFavorAfter, ref relationContains, ref relationCount, item.AlbumId);

                // A zero checkAlbum rewrites the artist sort name without the extra statement, and
                // adds entries only when the artist has a sort name. Any other value updates the
                // relation flags instead.
                if (checkAlbum == 0)
                {
                    WriteArtistSortName(indiArtist.Id, false);
                    if (!string.IsNullOrEmpty(indiArtist.SortName))
                    {
                        WriteArtistEntries(indiArtist.Size);
                    }
                }
                else
                {
                    WriteArtistRelation(isChange, checkSum, item.AlbumArtistId);
                }

                // A zero relationContains takes the sort-name path for the album. Any other value
                // hands all five counters to WriteAlbumRelations.
                if (relationContains == 0)
                {
                    WriteAlbumSortName(item.AlbumId, false);

                    if (!string.IsNullOrEmpty(indiAlbum.SortName))
                    {
                        WriteAlbumEntries(indiAlbum.Length);
                    }

                    // When the album's own artist differs from the item's album artist, that
                    // artist gets the same zero-count check. It uses separate counters, so the
                    // values already read for the item's artist are not overwritten.
                    if (indiAlbum.ArtistId != item.AlbumArtistId)
                    {
                        AlbumRecord albumArtist = LoadAlbum(indiAlbum.ArtistId);

                        if (albumArtist != null)
                        {
                            int otherChange = 0;
                            int otherSum = 0;
                            int otherAlbum = 0;
                            LoadTrackCounts(ref otherChange, ref otherSum, ref otherAlbum, indiAlbum.ArtistId);
                            if (otherAlbum == 0)
                            {
                                WriteArtistSortName(indiAlbum.ArtistId, false);

                                if (!string.IsNullOrEmpty(albumArtist.SortName))
                                {
                                    WriteArtistEntries(albumArtist.Size);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // artistEmpty is passed as true exactly when checkAlbum was zero for the
                    // item's album artist.
                    WriteAlbumRelations(containerContains, containerIsFavor, containerIsFavorAfter, relationContains, relationCount, indiAlbum, item, checkAlbum == 0);
                }
            }

            /// <summary>
            /// Text182 is always run with the id. Text184 takes no parameter and runs only when
            /// updateAll is true; every call in this file passes false.
            /// </summary>
            private void WriteArtistSortName(long id, bool updateAll)
            {
                string cmd = string.Format(SqlQueries.Text182, id);
                SqliteQueries.ExecuteUpdate(database, cmd, true);

                if (updateAll)
                {
                    SqliteQueries.ExecuteUpdate(database, SqlQueries.Text184, true);
                }
            }

            /// <summary>
            /// Mirrors WriteArtistSortName for albums: Text185 is formatted with the id, and
            /// Text186 runs only when updateAll is true.
            /// </summary>
            private void WriteAlbumSortName(long id, bool updateAll)
            {
                string cmd = string.Format(SqlQueries.Text185, id);
                SqliteQueries.ExecuteUpdate(database, cmd, true);

                if (updateAll)
                {
                    SqliteQueries.ExecuteUpdate(database, SqlQueries.Text186, true);
                }
            }

            /// <summary>
            /// The callers pass the record's Size as the id. The three statements run only when the
            /// check query returns 0, so a non-zero result leaves the entries untouched.
            /// </summary>
            private void WriteArtistEntries(long artistId)
            {
                string cmd_check = string.Format(SqlQueries.Text214, artistId);

                if (SqliteQueries.ExecuteScalarInt(database, cmd_check, StringTable.ReadString(19301), true) == 0)
                {
                    string cmd = string.Format(SqlQueries.Text215, artistId);
                    string cmd_update_container = string.Format(SqlQueries.Text216, artistId);
                    string cmd_update_art_id = string.Format(SqlQueries.Text217, artistId);

                    SqliteQueries.ExecuteUpdate(database, cmd, true);
                    SqliteQueries.ExecuteUpdate(database, cmd_update_container, true);
                    SqliteQueries.ExecuteUpdate(database, cmd_update_art_id, true);
                }
            }

            /// <summary>
            /// This follows the artist version, except that Text221 executes before Text219.
            /// </summary>
            private void WriteAlbumEntries(long albumId)
            {
                string cmd_check = string.Format(SqlQueries.Text218, albumId);

                if (SqliteQueries.ExecuteScalarInt(database, cmd_check, StringTable.ReadString(19301), true) == 0)
                {
                    string cmd = string.Format(SqlQueries.Text220, albumId);
                    string cmd_update_container = string.Format(SqlQueries.Text219, albumId);
                    string cmd_update_art_id = string.Format(SqlQueries.Text221, albumId);

                    SqliteQueries.ExecuteUpdate(database, cmd, true);
                    SqliteQueries.ExecuteUpdate(database, cmd_update_art_id, true);
                    SqliteQueries.ExecuteUpdate(database, cmd_update_container, true);
                }
            }

            /// <summary>
            /// Schema version 1 uses the four-value Text188; any other version uses the six-value
            /// Text187. The container counts collapse to 0 or 1 flags, for example 3 becomes 1,
            /// while relationCount and relationContains pass through unchanged.
            /// </summary>
            private void WriteAlbumRelations(int containerContains, int containerIsFavor, int containerIsFavorAfter, int relationContains, int relationCount, TrackRecord album, MediaItem item, bool artistEmpty)
            {
                string cmd = string.Empty;
                if (schemaVersion == 1)
                {
                    cmd = string.Format(SqlQueries.Text188, new object[] {
                        containerContains == 0 ? 0 : 1,
                        containerIsFavor == 0 ? 0 : 1,
                        relationCount,
                        album.TrackId
                    });
                }
                else
                {
                    cmd = string.Format(SqlQueries.Text187, new object[] {
                        containerContains == 0 ? 0 : 1,
                        containerIsFavor == 0 ? 0 : 1,
                        relationCount,
                        containerIsFavorAfter == 0 ? 0 : 1,
                        relationContains,
                        album.TrackId
                    });
                }

                SqliteQueries.ExecuteUpdate(database, cmd, true);

                // This runs only when the album's AlbumId2 is the item being written. A null or
                // empty query result leaves the value at 0, which selects Text191; any other value
                // is written through Text190.
                if (album.AlbumId2 == item.PersistentId)
                {
                    string cmd_select = string.Format(SqlQueries.Text193, album.TrackId);
                    List<object> values = SqliteQueries.QueryColumn(database, cmd_select, StringTable.ReadString(13509));
                    long value = 0L;
                    if (values != null && values.Count != 0)
                    {
                        value = Convert.ToInt64(values[0]);
                    }

                    string cmd_update_alb = string.Empty;
                    if (value != 0L)
                    {
                        cmd_update_alb = string.Format(SqlQueries.Text190, value, album.TrackId);
                    }
                    else
                    {
                        cmd_update_alb = string.Format(SqlQueries.Text191, album.TrackId);
                    }
                    SqliteQueries.ExecuteUpdate(database, cmd_update_alb, false);
                }

                // albumArtist stays null when the album belongs to the item's own album artist, so
                // the null test below counts only when the artists differ.
                AlbumRecord albumArtist = null;
                if (item.AlbumArtistId != album.ArtistId)
                {
                    albumArtist = LoadAlbum(album.ArtistId);
                }

                // && binds tighter than ||, so this reads as (artistEmpty and the same artist) or
                // (a different artist whose record cannot be loaded).
                if (artistEmpty && album.ArtistId == item.AlbumArtistId || item.AlbumArtistId != album.ArtistId && albumArtist == null)
                {
                    string cmd_artist = string.Format(SqlQueries.Text192, album.TrackId);
                    List<object> artistIds = SqliteQueries.QueryColumn(database, cmd_artist, StringTable.ReadString(20350));
                    if (artistIds != null)
                    {
                        if (artistIds.Count != 0)
                        {
                            long artistId = Convert.ToInt64(artistIds[0]);
                            // The artist link is rewritten only when the artist record can be loaded.
                            AlbumRecord relArtist = LoadAlbum(artistId);
                            if (relArtist != null)
                            {
                                long size = relArtist.Size;
                                string cmd_update_artist = string.Format(SqlQueries.Text189, artistId, size, album.TrackId);
                                SqliteQueries.ExecuteUpdate(database, cmd_update_artist, false);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The flags are clamped: isChange -2 gives 0 and 3 gives 1; checkSum 0 gives 0 and 4
            /// gives 1.
            /// </summary>
            private void WriteArtistRelation(int isChange, int checkSum, long albumArtistId)
            {
                string format = SqlQueries.Text183;
                string cmd = string.Format(format, isChange > 0 ? 1 : 0, checkSum <= 0 ? 0 : 1, albumArtistId);
                SqliteQueries.ExecuteUpdate(database, cmd, false);
            }
        }
    }
}
