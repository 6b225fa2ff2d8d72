/*
 * Keeps album-artist rows and track statistics in a SQLite database in step with the songs being
 * processed. It also edits XML property-list files that refer to album ids. AssignAlbumArtist is
 * the main path: it reuses an existing artist found by the song's virtual album-artist name, or
 * else builds new AlbumRecord entries, works out their order, deletes rows tied to that order
 * through DeleteArtistEntries and persists each record through SaveArtistEntry. LoadTrackStats
 * reads four counters from one result row, and UpdateTrackStats writes them back.
 * RewriteArtistFiles removes an id from a list in each matching file in baseDirectory and records
 * each rewritten file's container id in ItemIds, which the worker shares with its other methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZALRELIN.Serialization;
using System.Xml;
using System.Data.SQLite;
using System.IO;
using ZALRELIN.Common.Data;

namespace App.Media
{
    internal partial class MediaLibrary : IMediaSource, IStatusControl, IDisposable
    {
        private partial class ArtistSyncWorker
        {
            /// <summary>
            /// Fills the four counters from exactly one row; AlbumSave only picks which query text
            /// runs, and both queries bind DBVersion to the same named parameter. The ref parameter
            /// order differs from the column order: the fourth argument takes the third column and
            /// the third argument takes the fourth.
            /// </summary>
            void LoadTrackStats(ref int NumTotalArtwork, ref int NumDcimArtwork, ref int NumPhotosArtwork, ref int NumTotalPhotoAlbums, int DBVersion, bool AlbumSave)
            {
                SQLiteParameter[] param = new SQLiteParameter[] { new SQLiteParameter(StringTable.ReadString(19475), DBVersion) };
                // These column names are the keys read back from the single row below, so each
                // must match a column the query returns.
                string [] proname = new string[]{
                    StringTable.ReadString(20371), StringTable.ReadString(20447), StringTable.ReadString(20405),
                    StringTable.ReadString(20470)};
                List<Dictionary<string, object>> pool;
                if (AlbumSave == true)
                {
                    pool = SqliteQueries.QueryRecords(database, SqlQueries.Text206, param, proname);
                }
                else
                {
                    pool = SqliteQueries.QueryRecords(database, SqlQueries.Text207, param, proname);
                }
                // A failed query, an empty result and several rows all raise the same exception,
                // so missing statistics are an error and never count as zero.
                if (pool == null)
                {
                    throw new ArgumentException(StringTable.ReadString(20599));
                }
                if (pool.Count != 1)
                {
                    throw new ArgumentException(StringTable.ReadString(20599));
                }
                // Convert.ToInt32 turns a null entry into 0 but throws on a database null or text
                // that is not a number.
                NumTotalArtwork = Convert.ToInt32( pool[0][StringTable.ReadString(20371)]);
                NumDcimArtwork = Convert.ToInt32(pool[0][StringTable.ReadString(20447)]);
                NumTotalPhotoAlbums = Convert.ToInt32(pool[0][StringTable.ReadString(20405)]);
                NumPhotosArtwork = Convert.ToInt32(pool[0][StringTable.ReadString(20470)]);
            }
            /// <summary>
            /// Returns the record only when exactly one row matches CId; no row, several rows or a
            /// failed query all give null. CId is formatted straight into the SQL text.
            /// </summary>
            GenreRecord LoadGenre(int CId)
            {
                string QueryString = string.Format(SqlQueries.JoinedText205, CId);
                List<Dictionary<string, object>> pool = SqliteQueries.QueryRecords(database, QueryString, accountColumns);
                if (pool != null)
                {
                    if (pool.Count == 1)
                    {
                        GenreRecord cont = ReadGenre(pool[0]);
                        return cont;
                    }
                }
                return null;
            }
            /// <summary>
            /// Only the first count is reduced to a flag: 37 artworks writes 1 and 0 writes 0. The
            /// other three values go into the formatted statement unchanged.
            /// </summary>
            void UpdateTrackStats(int NumTotalArtwork, int NumDcimArtwork, int NumTotalPhotoAlbums, int NumPhotosArtwork)
            {
                string sql = string.Format(SqlQueries.Text208,
                    NumTotalArtwork > 0 ? 1 : 0,
                    NumDcimArtwork,
                    NumTotalPhotoAlbums,
                    NumPhotosArtwork);
                SqliteQueries.ExecuteUpdate(database, sql, false);
            }
            void RewriteArtistFiles(long CId)
            {
                DirectoryInfo dir = new DirectoryInfo(baseDirectory);
                // Only the top level of baseDirectory is searched; subfolders are ignored.
                FileInfo[] files = dir.GetFiles(StringTable.ReadString(17322), SearchOption.TopDirectoryOnly);
                foreach (FileInfo file in files)
                {
                    // The extension test is a case-insensitive substring match, and the
                    // name-prefix test below is case-sensitive.
                    if (file.Extension.ToLower().Contains(StringTable.ReadString(20634)))
                    {
                        if (file.Name.StartsWith(StringTable.ReadString(17337)))
                        {
                            XmlDocument document = new XmlDocument();
                            // With no resolver, loading does not fetch external entities or DTDs
                            // that the file refers to.
                            document.XmlResolver = null;
                            document.Load(file.FullName);
                            NSDictionary NSData = new NSDictionary(document);
                            // A file is changed only if both keys exist; otherwise it is skipped
                            // without error.
                            if (NSData.ContainsKey(StringTable.ReadString(20054)))
                            {
                                if (NSData.ContainsKey(StringTable.ReadString(20116)))
                                {
                                    NSArray PhotoAlbumList = NSData[StringTable.ReadString(20116)] as NSArray;
                                    // An empty list leaves the file untouched, and its container
                                    // id is not recorded.
                                    if (PhotoAlbumList.Count > 0)
                                    {
                                        // A CId of 0 clears the whole list; any other value
                                        // removes only that id. In both cases the file is
                                        // rewritten, even when CId was not in the list.
                                        if (CId == 0)
                                        {
                                            PhotoAlbumList.Clear();
                                        }
                                        else if (PhotoAlbumList.Contains(CId))
                                        {
                                            PhotoAlbumList.Remove(CId);
                                        }
                                        XmlDocument document2 = NSData.ToXml();
                                        // The whole document is serialised again as UTF-8 from the
                                        // root's InnerXml and written through fileSystem rather
                                        // than directly through File.
                                        byte[] data = Encoding.UTF8.GetBytes(document2.InnerXml);
                                        using (Stream outfile = fileSystem.OpenWrite(file.FullName))
                                        {
                                            outfile.Write(data, 0, data.Length);
                                        }
                                        // Each changed file's container id is added to ItemIds
                                        // once, so later passes over the same file add no
                                        // duplicates.
                                        long ContainnerId = Convert.ToInt64(NSData[StringTable.ReadString(20054)]);
                                        if (!ItemIds.Contains(ContainnerId))
                                        {
                                            ItemIds.Add(ContainnerId);
                                        }


                                    }
                                }
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Writes one artist row with ten bound values. The second value is always 2 and the
            /// third and fourth are always empty strings. An empty Name or SortName is stored as
            /// NULL, and the three flags are stored as 0 or 1.
            /// </summary>
            void SaveArtistEntry(AlbumRecord ArtWork)
            {
                SQLiteParameter[] param = new SQLiteParameter[10];
                param[0] = new SQLiteParameter(StringTable.ReadString(19505), ArtWork.Id);
                param[1] = new SQLiteParameter(StringTable.ReadString(20740), 2);
                param[2] = new SQLiteParameter(StringTable.ReadString(20751), string.Empty);
                param[3] = new SQLiteParameter(StringTable.ReadString(20782), string.Empty);
                param[4] = new SQLiteParameter(StringTable.ReadString(20205), string.IsNullOrEmpty(ArtWork.Name) ? null : ArtWork.Name);
                param[5] = new SQLiteParameter(StringTable.ReadString(20819), ArtWork.Size);
                param[6] = new SQLiteParameter(StringTable.ReadString(20842), string.IsNullOrEmpty(ArtWork.SortName) ? null : ArtWork.SortName);
                param[7] = new SQLiteParameter(StringTable.ReadString(20863), ArtWork.IsVisible ? 1 : 0);
                param[8] = new SQLiteParameter(StringTable.ReadString(20886), ArtWork.IsLocked ? 1 : 0);
                param[9] = new SQLiteParameter(StringTable.ReadString(20907), ArtWork.IsCompilation ? 1 : 0);
                SqliteQueries.ExecuteUpdate(database, SqlQueries.Text047, param, false);
            }
            /// <summary>
            /// The Artist argument is replaced at once, so the value passed in is never read. The
            /// new unnamed, hidden entry takes its id from NextId(false, SongArtist.Id) and uses
            /// CompilationOffset both as Size and as NewNameOrder.
            /// </summary>
            AlbumRecord CreateArtistEntry(AlbumRecord SongArtist, AlbumRecord Artist, int CompilationOffset)
            {
                Artist = new AlbumRecord();
                Artist.Id = NextId(false, SongArtist.Id);
                Artist.Name = null;
                Artist.IsLocked = false;
                Artist.IsCompilation = false;
                Artist.Size = CompilationOffset;
                Artist.NewNameOrder = CompilationOffset;
                Artist.IsVisible = false;
                Artist.SortName = null;
                return Artist;
            }
            /// <summary>
            /// Only named artists cause the three statements to run. Each statement is formatted
            /// with the artist's Size, which AssignAlbumArtist has just set to the new order value.
            /// </summary>
            void DeleteArtistEntries(AlbumRecord Artist)
            {
                if (!string.IsNullOrEmpty(Artist.Name))
                {
                    long PhotoId = Artist.Size;
                    string ArtistTable = string.Format(SqlQueries.Text039, PhotoId);
                    string AlbumTable = string.Format(SqlQueries.Text040, PhotoId);
                    string LinkTable = string.Format(SqlQueries.Text041, PhotoId);
                    SqliteQueries.ExecuteUpdate(database, ArtistTable, true);
                    SqliteQueries.ExecuteUpdate(database, AlbumTable, true);
                    SqliteQueries.ExecuteUpdate(database, LinkTable, true);
                }

            }
            void AssignAlbumArtist(MediaItem song)
            {
                // An empty virtual name skips the lookup. A found artist is reused, and the song
                // takes its id for both artist ids and its Size as the order.
                AlbumRecord VirtualeAlbumArtist = string.IsNullOrEmpty(song.VirtualAlbumArtist) ? null : FindArtistByName(song.VirtualAlbumArtist);
                if (VirtualeAlbumArtist != null)
                {
                    song.AlbumArtistId = VirtualeAlbumArtist.Id;
                    song.RealAlbumArtistId = VirtualeAlbumArtist.Id;
                    song.AlbumArtistOrder = (int)VirtualeAlbumArtist.Size;
                    string sql = string.Format(StringTable.ReadString(20645), VirtualeAlbumArtist.Id);
                    // For Read the append runs only while the artist is not yet locked; for Modify
                    // it runs only while the artist is not yet a compilation. Other formats run no
                    // statement.
                    if (song.Format == AccessFlags.Read)
                    {
                        if (!VirtualeAlbumArtist.IsLocked)
                        {
                            string queryString = SqlQueries.Text044 + sql;
                            SqliteQueries.ExecuteUpdate(database, queryString, false);
                        }
                    }
                    else if (song.Format == AccessFlags.Modify)
                    {
                        if (!VirtualeAlbumArtist.IsCompilation)
                        {
                            string queryString = SqlQueries.Text045 + sql;
                            SqliteQueries.ExecuteUpdate(database, queryString, false);
                        }
                    }
                    // Returning here means a reused artist is neither saved again nor renumbered.
                    return;
                }
                // The lookup with a null name finds the shared entry used for songs without a
                // virtual album artist. If it exists, Text037 runs before any new record is built.
                AlbumRecord SongArtist = FindArtistByName(null);


                if (SongArtist != null)
                {
                    SqliteQueries.ExecuteUpdate(database, SqlQueries.Text037, false);
                }
                AlbumRecord Artist = null;
                if (string.IsNullOrEmpty(song.VirtualAlbumArtist))
                {
                    // GetMaxIds supplies the order value for every entry created in this branch.
                    int CompilationOffset = GetMaxIds();
                    if (SongArtist != null)
                    {
                        // A song with an album name always gets a new unnamed entry. A song
                        // without one reuses the artist of a matching TrackRecord when FindArtist
                        // finds one.
                        if (!string.IsNullOrEmpty(song.Album))
                        {
                            Artist =  CreateArtistEntry(SongArtist, Artist, CompilationOffset);
                            song.RealAlbumArtistId = Artist.Id;
                        }
                        else
                        {
                            TrackRecord Album = FindArtist(song.Format, null, CompilationOffset, song.AlbumGallery);
                            if (Album == null)
                            {
                                Artist =  CreateArtistEntry(SongArtist, Artist, CompilationOffset);
                                song.RealAlbumArtistId = Artist.Id;
                            }
                            else
                            {
                                song.RealAlbumArtistId = Album.ArtistId;
                            }
                        }
                    }
                    else
                    {
                        // With no shared entry yet, two records are built: a hidden unnamed Artist
                        // from NextId(true, 0), and a visible named SongArtist whose id is
                        // Artist.Id + 1. For example, if NextId returns 500, SongArtist gets 501.
                        Artist = new AlbumRecord();
                        Artist.Id = NextId(true, 0);
                        Artist.Name = null;
                        Artist.IsLocked = false;
                        Artist.IsCompilation = false;
                        Artist.IsVisible = false;
                        Artist.SortName = null;
                        Artist.Size = CompilationOffset;
                        SongArtist = new AlbumRecord();
                        SongArtist.Name = StringTable.ReadString(20678);
                        SongArtist.SortName = StringTable.ReadString(20678);
                        SongArtist.Size = 4294967295L;
                        SongArtist.IsVisible = true;
                        SongArtist.Id = Artist.Id + 1;
                        song.RealAlbumArtistId = Artist.Id;
                    }
                    // Every path without a virtual name points the song at SongArtist and gives it
                    // the order CompilationOffset, while RealAlbumArtistId keeps the entry chosen
                    // above.
                    song.AlbumArtistId = SongArtist.Id;
                    song.AlbumArtistOrder = CompilationOffset;
                }
                else
                {
                    Artist = new AlbumRecord();
                    Artist.Name = song.VirtualAlbumArtist;
                    Artist.SortName = song.VirtualSortAlbumArtist;
                    Artist.Id = NextId(false, SongArtist == null ? 0 : SongArtist.Id);
                    Artist.IsVisible = false;
                    // The lock and compilation flags follow the song's format, so at most one of
                    // them is true.
                    Artist.IsLocked = song.Format == AccessFlags.Read;
                    Artist.IsCompilation = song.Format == AccessFlags.Modify;
                    // The order comes from sorting all stored entries together with the new one
                    // using ArtistOrderComparer. The new entry's zero-based position becomes a
                    // multiple of 100: position 2 gives 300, which leaves gaps for later entries.
                    List<AlbumRecord> pool = LoadArtistEntries();
                    pool.Add(Artist);
                    List<Candidate> data = pool.ConvertAll(new Converter<AlbumRecord, Candidate>(ToAlbumArtistRef));
                    data.Sort(new ArtistOrderComparer());
                    KeyFilter added = new KeyFilter();
                    added.expected = Artist;
                    int NumPhotosize = data.FindIndex(added.Matches);
                    if (NumPhotosize != -1)
                    {
                        song.AlbumArtistId = Artist.Id;
                        song.RealAlbumArtistId = Artist.Id;
                        song.AlbumArtistOrder = (NumPhotosize + 1) * 100;
                        Artist.Size = (NumPhotosize + 1) * 100;
                        Artist.NewNameOrder = (NumPhotosize + 1) * 100;
                    }
                    else
                    {
                        // The new entry was added to the list just before sorting, so failing to
                        // find it is treated as an error.
                        throw new ArgumentException(StringTable.ReadString(20707));
                    }
                    // Runs after Size holds the new order, so the deletes use that value.
                    DeleteArtistEntries(Artist);
                }
                if (Artist != null)
                {
                    SaveArtistEntry(Artist);
                }
                if (SongArtist != null)
                {
                    // The flags are combined with OR, so once a shared entry is locked or marked
                    // as a compilation, it stays that way.
                    SongArtist.IsLocked |= song.Format == AccessFlags.Read;
                    SongArtist.IsCompilation |= song.Format == AccessFlags.Modify;
                    SaveArtistEntry(SongArtist);
                }
            }
            /// <summary>
            /// Returns an empty list rather than null when the query fails, so the caller can add
            /// to it without a check.
            /// </summary>
            List<AlbumRecord> LoadArtistEntries()
            {
                List<AlbumRecord> list = new List<AlbumRecord>();
                List<Dictionary<string, object>> pool = SqliteQueries.QueryRecords(database, SqlQueries.Text034, columnNames);
                if (pool != null)
                {
                    foreach (Dictionary<string, object> element in pool)
                    {
                        AlbumRecord artist = ReadArtist(element);
                        list.Add(artist);
                    }
                }
                return list;
            }
        }
    }
}
