/*
 * Builds one MediaItem from a database row handed over as a dictionary of column name to value,
 * inside the nested ArtistSyncWorker of MediaLibrary. Nullable id and sort columns become -1 when
 * the row holds DBNull, and nullable text columns become an empty string. A few flag columns
 * decide the item's TrackKind, which then selects its Format and MediaType. One extra lookup runs
 * a scalar query through the worker's database helper to resolve an album series name, and
 * LoadTrackDetails is called last on the finished item.
 */
using System;
using System.Collections.Generic;

using ZALRELIN.Common.Data;
using ZALRELIN.Device.IOS;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;

namespace App.Media
{
    internal partial class MediaLibrary : IMediaSource, IStatusControl, IDisposable
    {
        private partial class ArtistSyncWorker
        {
            /// <summary>
            /// Used by MapTrack only to resolve album series names, so it must be assigned before
            /// any row with a non-null album_series_pid is mapped.
            /// </summary>
            private SqliteHelper database;

            /// <summary>
            /// Every key read here must exist in the dictionary, since a missing key makes the
            /// indexer throw. Columns converted without a DBNull check must hold numbers, because
            /// converting DBNull throws InvalidCastException. These are location_type, the flag
            /// columns, media_kind, data_kind, disc and track counts, volume_normalization and
            /// year.
            /// </summary>
            private MediaItem MapTrack(Dictionary<string, object> row)
            {
                try
                {
                    MediaItem mediaInfo = new MediaItem();
                    mediaInfo.PersistentId = Convert.ToInt64(row["item_pid"]);
                    // Each nullable id below follows the same pattern: DBNull gives -1, so a row
                    // whose album_artist_pid is DBNull yields AlbumArtistId -1, while 42 yields
                    // 42.
                    if (row["album_artist_pid"] is System.DBNull)
                    {
                        mediaInfo.AlbumArtistId = -1;
                    }
                    else
                    {
                        mediaInfo.AlbumArtistId = Convert.ToInt64(row["album_artist_pid"]);
                    }
                    if (row["album_pid"] is System.DBNull)
                    {
                        mediaInfo.AlbumId = -1;
                    }
                    else
                    {
                        mediaInfo.AlbumId = Convert.ToInt64(row["album_pid"]);
                    }
                    if (row["composer_pid"] is System.DBNull)
                    {
                        mediaInfo.ComposerId = -1;
                    }
                    else
                    {
                        // From here on ids are converted to 32-bit values, so a stored value
                        // outside the Int32 range throws OverflowException and fails the whole
                        // row.
                        mediaInfo.ComposerId =
                            Convert.ToInt32(row["composer_pid"]);
                    }
                    if (row["genre_id"] is System.DBNull)
                    {
                        mediaInfo.GenreId = -1;
                    }
                    else
                    {
                        mediaInfo.GenreId = Convert.ToInt32(row["genre_id"]);
                    }
                    if (row["artist_pid"] is System.DBNull)
                    {
                        mediaInfo.TrackArtistId = -1;
                    }
                    else
                    {
                        mediaInfo.TrackArtistId = Convert.ToInt32(row["artist_pid"]);
                    }
                    if (row["sort_album_artist"] is System.DBNull)
                    {
                        mediaInfo.AlbumArtistOrder = -1;
                    }
                    else
                    {
                        mediaInfo.AlbumArtistOrder =
                            Convert.ToInt32(row["sort_album_artist"]);
                    }
                    if (row["sort_album"] is System.DBNull)
                    {
                        mediaInfo.AlbumOrder = -1;
                    }
                    else
                    {
                        mediaInfo.AlbumOrder =
                            Convert.ToInt32(row["sort_album"]);
                    }
                    if (row["sort_artist"] is System.DBNull)
                    {
                        mediaInfo.TrackArtistOrder = -1;
                    }
                    else
                    {
                        mediaInfo.TrackArtistOrder =
                            Convert.ToInt32(row["sort_artist"]);
                    }
                    if (row["sort_composer"] is System.DBNull)
                    {
                        mediaInfo.ComposerOrder = -1;
                    }
                    else
                    {
                        mediaInfo.ComposerOrder =
                            Convert.ToInt32(row["sort_composer"]);
                    }
                    if (row["sort_series_name"] is System.DBNull)
                    {
                        mediaInfo.SeriesNameOrder = -1;
                    }
                    else
                    {
                        mediaInfo.SeriesNameOrder =
                            Convert.ToInt32(row["sort_series_name"]);
                    }
                    if (row["sort_show"] is System.DBNull)
                    {
                        mediaInfo.PhysicalOrder = -1;
                    }
                    else
                    {
                        mediaInfo.PhysicalOrder = Convert.ToInt32(row["sort_show"]);
                    }
                    // 0xffffffff marks a missing genre_id, so the genre text is read only when an
                    // id is present. A stored id equal to 4294967295 would also leave Genre empty.
                    long GenreKindId =
                        row["genre_id"] is System.DBNull ? 0xffffffff
                        : Convert.ToInt64(row["genre_id"]);
                    mediaInfo.Genre = GenreKindId != 0xffffffff ? row["genre"].ToString() :
                        string.Empty;
                    if (row["sort_genre_id"] is System.DBNull)
                    {
                        mediaInfo.GenreOrder = -1;
                    }
                    else
                    {
                        // A conversion failure is swallowed here, so GenreOrder is simply not
                        // assigned by this method and mapping continues.
                        try
                        {
                            mediaInfo.GenreOrder = Convert.ToInt32(row["sort_genre_id"]);
                        }
                        catch { }
                    }
                    if (row["sort_name"] is System.DBNull)
                    {
                        mediaInfo.TitleOrder = -1;
                    }
                    else
                    {
                        mediaInfo.TitleOrder = Convert.ToInt32(row["sort_name"]);
                    }
                    mediaInfo.Album = row["album"] is System.DBNull ? string.Empty : row["album"].ToString();
                    // The flags are compared with exactly 1, so any other value, including 2,
                    // counts as false.
                    int location_type = Convert.ToInt32(row["location_type"]);
                    int is_video = Convert.ToInt32(row["is_video"]);
                    int is_music = Convert.ToInt32(row["is_music"]);
                    int movie_flag = Convert.ToInt32(row["movie_flag"]);
                    mediaInfo.IsMovie = (movie_flag == 1 ? true : false);
                    int media_kind = Convert.ToInt32(row["media_kind"]);
                    mediaInfo.MediaKind = media_kind;
                    // The branches are checked in order: location_type first, then is_video, then
                    // is_music, and media_kind only as a fallback. For example, location_type 0,
                    // is_video 1 and movie_flag 1 give MusicVideo, while all three flags 0 with
                    // media_kind 8 give (TrackKind)8.
                    if (location_type == 1)
                    {
                        if (mediaInfo.IsMovie)
                        {
                            mediaInfo.Kind = TrackKind.Ringtone;
                        }
                        else
                        {
                            mediaInfo.Kind = TrackKind.Podcast;
                        }
                    }
                    else if (is_video == 1)
                    {
                        if (mediaInfo.IsMovie)
                        {
                            mediaInfo.Kind = TrackKind.MusicVideo;
                        }
                        else
                        {
                            mediaInfo.Kind = TrackKind.Rental;
                        }
                    }
                    else if (is_music == 1)
                    {
                        mediaInfo.Kind = TrackKind.Movie;
                    }
                    else
                    {
                        // The cast does not check that the number is a defined TrackKind member,
                        // so an unknown media_kind is kept as a raw enum value.
                        mediaInfo.Kind = (TrackKind)media_kind;
                    }
                    // This must follow the kind selection above, because Format is derived from
                    // the final Kind.
                    mediaInfo.Format = this.ToMediaCategory(mediaInfo.Kind);
                    mediaInfo.AlbumArtist = row["album_artist"] is System.DBNull ? string.Empty :
                        row["album_artist"].ToString();
                    mediaInfo.Artist = row["artist"] is System.DBNull ? string.Empty : row["artist"].ToString();
                    mediaInfo.State = Convert.ToInt32(row["data_kind"]);
                    // Bitrate and SampleRate are assigned only when present; otherwise they keep
                    // whatever MediaItem starts with.
                    if (!(row["bitrate"] is System.DBNull))
                    {
                        mediaInfo.Bitrate = Convert.ToInt32(row["bitrate"]);
                    }
                    mediaInfo.Grouping2 = row["class_name"] is System.DBNull ? string.Empty : row["class_name"].ToString();
                    mediaInfo.Composer = row["composer"] is System.DBNull ? string.Empty : row["composer"].ToString();
                    mediaInfo.Description = row["description"] is System.DBNull ? string.Empty :
                        row["description"].ToString();
                    mediaInfo.DiscCount = Convert.ToInt32(row["disc_count"]);
                    mediaInfo.DiscNumber = Convert.ToInt32(row["disc_number"]);
                    mediaInfo.Gain = Convert.ToDouble(row["volume_normalization"]);
                    mediaInfo.Name = row["samplecount"] is System.DBNull ? string.Empty : row["samplecount"].ToString();
                    mediaInfo.Grouping = row["grouping"] is System.DBNull ? string.Empty : row["grouping"].ToString();
                    // The grouping text is stored both in the Grouping field and in Properties, so
                    // code reading either one sees the same value.
                    mediaInfo.Properties.Add(MediaPropertyKind.MediaFileGrouping, mediaInfo.Grouping);
                    mediaInfo.GeniusId = row["cloud_genius_info"] is System.DBNull ? 0 : Convert.ToInt64(row["cloud_genius_info"]);
                    // The whole OR chain is the condition, because || binds tighter than ?:. Kind
                    // TvShow gives Video, and so does any item with IsMovie true; everything else
                    // gives Audio.
                    mediaInfo.MediaType = (mediaInfo.Kind == TrackKind.Movie ||
                        mediaInfo.Kind == TrackKind.TvShow || mediaInfo.IsMovie ? FileMediaKind.Video : FileMediaKind.Audio);
                    // A DBNull or zero timestamp maps to DateTime.MinValue instead of being
                    // converted. Any other value goes through TimeConverter.FromCoreDataSeconds,
                    // and generic_release_date below follows the same rule.
                    long date_added = row["date_added"] is System.DBNull ? 0 : Convert.ToInt64(row["date_added"]);
                    mediaInfo.DateModified = date_added == 0 ? DateTime.MinValue : TimeConverter.FromCoreDataSeconds(date_added);
                    long generic_release_date = row["generic_release_date"] is System.DBNull ? 0 : Convert.ToInt64(row["generic_release_date"]);
                    mediaInfo.ReleasedDate = generic_release_date == 0 ? DateTime.MinValue : TimeConverter.FromCoreDataSeconds(generic_release_date);
                    if (!(row["samplerate"] is System.DBNull))
                    {
                        mediaInfo.SampleRate = Convert.ToInt32(row["samplerate"]);
                    }
                    mediaInfo.TrackNumber = Convert.ToInt32(row["track_number"]);
                    mediaInfo.TrackCount = Convert.ToInt32(row["track_count"]);
                    mediaInfo.Year = Convert.ToInt32(row["year"]);
                    mediaInfo.SortName = row["sort_name"] is System.DBNull ? string.Empty : row["sort_name"].ToString();
                    mediaInfo.SortAlbumName = row["codec_type"] is System.DBNull ? string.Empty :
                        row["codec_type"].ToString();
                    mediaInfo.SortArtistName = row["sort_series_name"] is System.DBNull ? string.Empty : row["sort_series_name"].ToString();
                    mediaInfo.SortName2 = row["album_name"] is System.DBNull ? string.Empty : row["album_name"].ToString();
                    // The column name comes from StringTable at run time and is looked up twice,
                    // once for the DBNull test and once for the value.
                    mediaInfo.SortComposerName = row[StringTable.ReadString(24140)] is System.DBNull ? string.Empty : row[StringTable.ReadString(24140)].ToString();
                    mediaInfo.Properties.Add(MediaPropertyKind.MediaFileAlbum, row["album_name"] is System.DBNull ? string.Empty : row["album_name"].ToString());

                    mediaInfo.Volume = row["vol_adjust"] is System.DBNull ? 0 : Convert.ToInt32(row["vol_adjust"]);
                    int Compilation = row["compilation_flag"] is System.DBNull ? 0 :
                        Convert.ToInt32(row["compilation_flag"]);
                    mediaInfo.Compilation = (Compilation == 1 ? true : false);
                    // -1 means the row has no album series. In that case an empty string is still
                    // added, so the MediaFileAlbumSeries property is set on both paths.
                    int _order_id_ = row["album_series_pid"] is System.DBNull ? -1 :
                        Convert.ToInt32(row["album_series_pid"]);
                    if (_order_id_ == -1)
                    {
                        mediaInfo.Properties.Add(MediaPropertyKind.MediaFileAlbumSeries, string.Empty);
                    }
                    else
                    {
                        // The series id is formatted into SqlQueries.Text011 and run as a scalar
                        // query. Convert.ToString turns a null or DBNull result into an empty
                        // string, so a series with no match still adds an empty name.
                        string album_series_name = Convert.ToString(
                            this.database.ExecuteScalar(
                                string.Format(
                                    SqlQueries.Text011,
                                    _order_id_
                                )
                            )
                        );
                        mediaInfo.Properties.Add(MediaPropertyKind.MediaFileAlbumSeries, album_series_name);
                    }

                    mediaInfo.BPM = row["bpm"] is System.DBNull ? 0 : Convert.ToInt32(row["bpm"]);
                    // This is called after every field is set, so LoadTrackDetails sees the fully
                    // mapped item.
                    this.LoadTrackDetails(mediaInfo);
                    return mediaInfo;
                }
                catch (Exception e)
                {
                    // Any conversion, key or query exception from the row is passed on to the
                    // caller, and no partial MediaItem is returned.
                    throw e;
                }
            }
        }
    }
}
