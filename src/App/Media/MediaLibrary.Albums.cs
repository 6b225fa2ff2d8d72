/*
 * Helpers that write TrackRecord values to a SQLite database and read them back, picking both the
 * query text and the column set from the shared schemaVersion field. Schema version 1 uses its own
 * queries and currentColumns, and every other version uses allColumns. BindArtistParameters is the
 * write side, with two extra fields for the newer schema. FindArtist, FindArtistByOrder2 and
 * GetAllAlbums run queries through SqliteQueries and turn each returned row into a TrackRecord
 * through ReadAlbum. GetMaxIds and NextId derive new id values from scalar queries against the
 * same database field.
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
            /// Builds one named parameter per stored field and runs a single update. Schema version
            /// 1 gets 16 slots and query Text078; any other version gets 18 slots and Text063, and
            /// only that case fills slots 16 and 17. Slot counts and the fill condition must change
            /// together, or the array holds nulls or overflows.
            /// </summary>
            private void BindArtistParameters(TrackRecord oBean)
            {
                SQLiteParameter[] oParamSqls;

                if (schemaVersion != 1)
                    oParamSqls = new SQLiteParameter[18];
                else
                    oParamSqls = new SQLiteParameter[16];

                oParamSqls[0] = new SQLiteParameter(StringTable.ReadString(19505), oBean.TrackId);
                oParamSqls[1] = new SQLiteParameter(StringTable.ReadString(20740), oBean.DiscNumber);
                oParamSqls[2] = new SQLiteParameter(StringTable.ReadString(20751), string.Empty);
                // An AlbumId2 of zero is stored as an empty string. ReadAlbum maps an empty string
                // back to 0, so the value survives the round trip.
                oParamSqls[3] = new SQLiteParameter(StringTable.ReadString(21121), (oBean.AlbumId2 == 0L) ? (object)string.Empty : oBean.AlbumId2);
                oParamSqls[4] = new SQLiteParameter(StringTable.ReadString(21156), oBean.ArtistId);
                oParamSqls[5] = new SQLiteParameter(StringTable.ReadString(21179), oBean.Bitrate);
                // Empty strings are bound as null, and ReadAlbum turns null back into an empty
                // string, so the two are not told apart once stored.
                oParamSqls[6] = new SQLiteParameter(StringTable.ReadString(20205), (!string.IsNullOrEmpty(oBean.Title)) ? oBean.Title : null);
                oParamSqls[7] = new SQLiteParameter(StringTable.ReadString(20819), oBean.Length);
                oParamSqls[8] = new SQLiteParameter(StringTable.ReadString(21204), (!string.IsNullOrEmpty(oBean.FilePath)) ? oBean.FilePath : null);
                // Boolean flags are stored as 0 or 1; ReadAlbum reads only the value 1 as true.
                oParamSqls[9] = new SQLiteParameter(StringTable.ReadString(20863), (!oBean.IsFavorite) ? 0 : 1);
                oParamSqls[10] = new SQLiteParameter(StringTable.ReadString(20886), (!oBean.IsHidden) ? 0 : 1);
                oParamSqls[11] = new SQLiteParameter(StringTable.ReadString(20907), (!oBean.IsDeleted) ? 0 : 1);
                oParamSqls[12] = new SQLiteParameter(StringTable.ReadString(21223), oBean.Rating);
                oParamSqls[13] = new SQLiteParameter(StringTable.ReadString(21246), oBean.ArtistOrder);
                oParamSqls[14] = new SQLiteParameter(StringTable.ReadString(20842), (!string.IsNullOrEmpty(oBean.SortName)) ? oBean.SortName : null);
                oParamSqls[15] = new SQLiteParameter(StringTable.ReadString(21273), oBean.Year);
                if (schemaVersion != 1)
                {
                    oParamSqls[16] = new SQLiteParameter(StringTable.ReadString(21310), (!oBean.IsCompilation) ? 0 : 1);
                    oParamSqls[17] = new SQLiteParameter(StringTable.ReadString(21333), oBean.PlayCount);
                }

                SqliteQueries.ExecuteUpdate(database, (schemaVersion == 1) ? SqlQueries.Text078 : SqlQueries.Text063, oParamSqls, false);
            }

            /// <summary>
            /// Picks one of four queries by whether the artist and the album are empty, each in a
            /// schema-1 and a newer form. The role code from MapRoleToCode is always bound first.
            /// iMediaKind is bound only when no artist is given. The album is bound only when it is
            /// present. Returns only the first matching row, or null when the query returns null or
            /// no rows.
            /// </summary>
            private TrackRecord FindArtist(AccessFlags eRole, string strArtist, int iMediaKind, string strAlbum)
            {
                List<Dictionary<string, object>> oLists = null;
                List<SQLiteParameter> oParamSqls = new List<SQLiteParameter>();

                oParamSqls.Add(new SQLiteParameter(StringTable.ReadString(20740), MapRoleToCode(eRole)));

                string strQuery = string.Empty;
                if (string.IsNullOrEmpty(strArtist))
                {
                    if (string.IsNullOrEmpty(strAlbum))
                    {
                        strQuery = (schemaVersion == 1) ? SqlQueries.JoinedText074 : SqlQueries.JoinedText053;
                        oParamSqls.Add(new SQLiteParameter(StringTable.ReadString(19447), iMediaKind));
                    }
                    else
                    {
                        strQuery = (schemaVersion == 1) ? SqlQueries.JoinedText073 : SqlQueries.JoinedText052;
                        oParamSqls.Add(new SQLiteParameter(StringTable.ReadString(19447), iMediaKind));
                        oParamSqls.Add(new SQLiteParameter(StringTable.ReadString(21356), strAlbum));
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(strAlbum))
                    {
                        strQuery = (schemaVersion == 1) ? SqlQueries.JoinedText075 : SqlQueries.JoinedText054;
                        oParamSqls.Add(new SQLiteParameter(StringTable.ReadString(20205), strArtist));
                    }
                    else
                    {
                        strQuery = (schemaVersion == 1) ? SqlQueries.JoinedText076 : SqlQueries.JoinedText055;
                        oParamSqls.Add(new SQLiteParameter(StringTable.ReadString(20205), strArtist));
                        oParamSqls.Add(new SQLiteParameter(StringTable.ReadString(21356), strAlbum));
                    }
                }

                oLists = SqliteQueries.QueryRecords(database, strQuery, oParamSqls.ToArray(), (schemaVersion == 1) ? currentColumns : allColumns);
                if (oLists != null)
                {
                    if (oLists.Count > 0)
                        return ReadAlbum(oLists[0]);
                }

                return null;
            }

            private int GetMaxIds()
            {
                // Adds a margin of 100 to the stored maximum. A scalar of 42 yields 142.
                int iMaxId = SqliteQueries.ExecuteScalarInt(database, SqlQueries.Text060, StringTable.ReadString(20216), true);
                return iMaxId + 100;
            }

            /// <summary>
            /// Read, Modify and Delete share code 2. Execute gives 3, Share gives 4 and Create
            /// gives 6. Any other flag value, including a combination of flags that matches no
            /// single case, falls back to 2.
            /// </summary>
            private int MapRoleToCode(AccessFlags eRole)
            {
                switch (eRole)
                {
                    case AccessFlags.Read:
                    case AccessFlags.Modify:
                    case AccessFlags.Delete:
                        return 2;
                    case AccessFlags.Execute:
                        return 3;
                    case AccessFlags.Share:
                        return 4;
                    case AccessFlags.Create:
                        return 6;
                    default:
                        return 2;
                }
            }

            /// <summary>
            /// A PID of zero selects a query with no PID filter. A result counts only when exactly
            /// one row comes back; zero rows or several rows both return null.
            /// </summary>
            private TrackRecord FindArtistByOrder2(long lArtistPid)
            {
                List<Dictionary<string, object>> oLists = null;

                if (lArtistPid == 0L)
                {
                    if (schemaVersion != 1)
                        oLists = SqliteQueries.QueryRecords(database, SqlQueries.JoinedText051, allColumns);
                    else
                        oLists = SqliteQueries.QueryRecords(database, SqlQueries.JoinedText072, currentColumns);
                }
                else
                {
                    // Query with PID
                    string strQuery = (schemaVersion == 1) ? SqlQueries.JoinedText077 : SqlQueries.JoinedText056;
                    // The PID is placed into the query text with string.Format rather than bound
                    // as a parameter, so the chosen query string must contain a {0} placeholder.
                    string strSql = string.Format(strQuery, lArtistPid);
                    oLists = SqliteQueries.QueryRecords(database, strSql, (schemaVersion == 1) ? currentColumns : allColumns);
                }

                if (oLists != null)
                {
                    if (oLists.Count == 1)
                        return ReadAlbum(oLists[0]);
                }

                return null;
            }

            /// <summary>
            /// Never returns null: when the query gives null or no rows, the result is an empty
            /// list. Otherwise each row is converted in query order.
            /// </summary>
            private List<TrackRecord> GetAllAlbums()
            {
                string strQuery = (schemaVersion == 1) ? SqlQueries.JoinedText071 : SqlQueries.JoinedText050;
                List<Dictionary<string, object>> oLists = SqliteQueries.QueryRecords(database, strQuery, (schemaVersion == 1) ? currentColumns : allColumns);

                List<TrackRecord> oBeans = new List<TrackRecord>();
                if (oLists != null && oLists.Count > 0)
                {
                    foreach (Dictionary<string, object> oList in oLists)
                    {
                        TrackRecord Bean = ReadAlbum(oList);
                        oBeans.Add(Bean);
                    }
                }

                return oBeans;
            }

            /// <summary>
            /// Converts one result row into a TrackRecord. Columns that may be DBNull get
            /// fallbacks: ArtistId and ArtistOrder become -1, FilePath, Title and SortName become
            /// empty strings, and TrackNumber and Rating become 0. The remaining columns are
            /// converted with no null check, so they must hold values.
            /// </summary>
            private TrackRecord ReadAlbum(Dictionary<string, object> oDict)
            {
                TrackRecord oBean = new TrackRecord();

                oBean.DiscNumber = Convert.ToInt32(oDict[StringTable.ReadString(20196)]);
                oBean.Year = Convert.ToInt32(oDict[StringTable.ReadString(20447)]);
                oBean.ArtistId = ((oDict[StringTable.ReadString(21365)] is DBNull)) ? -1L : Convert.ToInt64(oDict[StringTable.ReadString(21365)]);
                oBean.ArtistOrder = ((oDict[StringTable.ReadString(21382)] is DBNull)) ? -1L : Convert.ToInt64(oDict[StringTable.ReadString(21382)]);
                oBean.AlbumId2 = (string.Empty.Equals(oDict[StringTable.ReadString(21407)])) ? 0L : Convert.ToInt64(oDict[StringTable.ReadString(21407)]);
                oBean.FilePath = (!(oDict[StringTable.ReadString(21426)] is DBNull)) ? oDict[StringTable.ReadString(21426)].ToString() : string.Empty;
                oBean.IsDeleted = (Convert.ToInt32(oDict[StringTable.ReadString(21048)]) == 1) ? true : false;
                oBean.IsHidden = (Convert.ToInt32(oDict[StringTable.ReadString(21029)]) == 1) ? true : false;
                oBean.TrackId = Convert.ToInt64(oDict[StringTable.ReadString(13509)]);
                oBean.IsFavorite = (Convert.ToInt32(oDict[StringTable.ReadString(21008)]) == 1) ? true : false;
                // IsCompilation and PlayCount are read only outside schema version 1, matching the
                // two extra fields written by BindArtistParameters. For version 1 they keep
                // whatever a new TrackRecord holds.
                if (schemaVersion != 1)
                {
                    oBean.IsCompilation = (Convert.ToInt32(oDict[StringTable.ReadString(21443)]) == 1) ? true : false;
                    oBean.PlayCount = Convert.ToInt32(oDict[StringTable.ReadString(18644)]);
                }
                oBean.Title = (!(oDict[StringTable.ReadString(20045)] is DBNull)) ? oDict[StringTable.ReadString(20045)].ToString() : string.Empty;
                oBean.SortName = (!(oDict[StringTable.ReadString(20989)] is DBNull)) ? oDict[StringTable.ReadString(20989)].ToString() : string.Empty;
                oBean.Length = Convert.ToInt64(oDict[StringTable.ReadString(20968)]);
                oBean.TrackNumber = (!(oDict[StringTable.ReadString(21464)] is DBNull)) ? Convert.ToInt32(oDict[StringTable.ReadString(21464)]) : 0;
                oBean.Rating = (!(oDict[StringTable.ReadString(21491)] is DBNull)) ? Convert.ToInt32(oDict[StringTable.ReadString(21491)]) : 0;
                oBean.Bitrate = Convert.ToInt32(oDict[StringTable.ReadString(21512)]);
                
                return oBean;
            }

            /// <summary>
            /// Derives the next id from a scalar query, with separate rules for albums and for
            /// other records. The lNewAlbumKey argument is not read.
            /// </summary>
            private long NextId(bool bIsAlbum, long lNewAlbumKey)
            {
                long lPersistId = 0L;

                if (bIsAlbum)
                {
                    lPersistId = SqliteQueries.ExecuteScalarLong(database, SqlQueries.Text059, StringTable.ReadString(20942), true);
                    // When the album query returns 0, a fixed starting id is used. Otherwise the
                    // id steps by 1000 while that addition stays below long.MaxValue, and by 1
                    // near the top. For example, 5000 becomes 6000, and long.MaxValue - 500
                    // becomes long.MaxValue - 499.
                    if (lPersistId == 0L)
                        lPersistId = 8888888888888888889L;
                    else if (lPersistId < (9223372036854775807L - 1000))
                        lPersistId += 1000;
                    else
                        lPersistId += 1;
                }
                else
                {
                    lPersistId = SqliteQueries.ExecuteScalarLong(database, SqlQueries.Text058, StringTable.ReadString(20955), true);
                    // Non-album ids start from the absolute value of a new random id when the
                    // query returns 0. After that, each new id is 2 less than the stored one, so
                    // 1000 becomes 998.
                    if (lPersistId == 0L)
                        lPersistId = Math.Abs(MediaLibraryUtils.NewRandomId());
                    else
                        lPersistId -= 2;
                }

                return lPersistId;
            }
        }
    }
}
