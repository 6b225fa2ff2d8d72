/*
 * Declares the nested record types that MediaLibrary passes through its sync work. MediaItem
 * exposes id, order, sort-name, location and video properties over stored fields and the
 * Properties map. It also derives a file-kind code, a duration and an extension hash from its
 * FilePath and numeric fields. MediaEntry bundles one item with its stream source, artwork bitmap
 * and sync callback, while ArtistInfo collects a list of items behind a callback; both inherit the
 * callback slot from CancelRegistration. LocationRecord pairs a sort order with a label, and
 * TrackKind gives bit values for kinds of track.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Data.Common;
using System.Data.SQLite;
using System.Xml.XPath;
using ZALRELIN.Device.IOS;
using App.Media;
namespace App.Media
{
    #region Backup Video

    internal partial class MediaLibrary : IMediaSource, IStatusControl, IDisposable
    {
        #region ResourceInfo
        private partial class MediaItem : MediaMetaInfo, AlbumListItem
        {
            //--------------------------------For iPod------------------------------------//

            public long GeniusId
            {
                // GeniusId reads and writes the field createdTicks. Several properties below
                // likewise keep their value in a field with a different name, such as sortOrder,
                // height, rows, offset, level and limit, so a write to that field anywhere else
                // changes the property too.
                get { return createdTicks; }
                set { createdTicks = value; }
            }

            public int GenreId
            {
                get { return genreId; }
                set { genreId = value; }
            }

            public long AlbumId
            {
                get { return albumId; }
                set { albumId = value; }
            }

            public int TrackArtistId
            {
                // TrackArtistId is kept in sortOrder, so it and any other user of that field read
                // the same number.
                get { return sortOrder; }
                set { sortOrder = value; }
            }

            public int ComposerId
            {
                get { return composerId; }
                set { composerId = value; }
            }


            public int TitleOrder
            {
                get { return titleOrder; }
                set { titleOrder = value; }
            }

            public int TrackArtistOrder
            {
                // TrackArtistOrder is kept in height.
                get { return height; }
                set { height = value; }
            }

            public int AlbumOrder
            {
                get { return albumOrder; }
                set { albumOrder = value; }
            }

            public int GenreOrder
            {
                get { return genreOrder; }
                set { genreOrder = value; }
            }

            public int ComposerOrder
            {
                get { return composerOrder; }
                set { composerOrder = value; }
            }

            public int AlbumArtistOrder
            {
                get { return albumArtistOrder; }
                set { albumArtistOrder = value; }
            }

            public int SeriesNameOrder
            {
                get { return rows; }
                set { rows = value; }
            }

            public int PhysicalOrder
            {
                get { return offset; }
                set { offset = value; }
            }

            public long AlbumArtistId
            {
                get { return albumArtistId; }
                set { albumArtistId = value; }
            }

            public long RealAlbumArtistId
            {
                get { return realAlbumArtistId; }
                set { realAlbumArtistId = value; }
            }

            public string SortName2
            {
                // Reads go through GetProperty, and writes go straight into the Properties map
                // under SortName, so every sort-name property shares storage with any other code
                // using the same MediaPropertyKind key.
                get { return GetProperty(MediaPropertyKind.SortName); }
                set { Properties[MediaPropertyKind.SortName] = value; }
            }

            public string SortAlbumName
            {
                get { return GetProperty(MediaPropertyKind.SortAlbum); }
                set { Properties[MediaPropertyKind.SortAlbum] = value; }
            }

            public string VirtualAlbumArtist
            {
                // VirtualAlbumArtist and the three virtual properties after it keep their text in
                // coverPath, subtitle, description and url respectively.
                get { return coverPath; }
                set { coverPath = value; }
            }

            public string VirtualArtist
            {
                get { return subtitle; }
                set { subtitle = value; }
            }

            public string VirtualSortAlbumArtist
            {
                get { return description; }
                set { description = value; }
            }

            public string VirtualSortArtist
            {
                get { return url; }
                set { url = value; }
            }

            /// <summary>The album's name as the track's file names it.</summary>
            public string AlbumGallery
            {
                // There is no setter, so the value is only whatever was stored under
                // MediaFileAlbum in the item's properties.
                get { return GetProperty(MediaPropertyKind.MediaFileAlbum); }
            }

            public string SortArtistName
            {
                get { return GetProperty(MediaPropertyKind.SortArtist); }
                set { Properties[MediaPropertyKind.SortArtist] = value; }
            }

            public string SortComposerName
            {
                get { return GetProperty(MediaPropertyKind.SortComposer); }
                set { Properties[MediaPropertyKind.SortComposer] = value; }
            }

            public int FileKindCode
            {
                get
                {
                    // Path.GetExtension keeps the leading dot and returns an empty string when the
                    // path has none, so song.mp3 is looked up as .MP3. A null FilePath makes
                    // ToUpper throw.
                    string extension = Path.GetExtension(FilePath).ToUpper().Trim();
                    // The three sets are checked in this order, so an extension found in more than
                    // one set gets the code of the first match.
                    if (artistKeys.Contains(extension))
                        return 301;

                    if (genreKeys.Contains(extension))
                        return 502;

                    if (bookExtensions.Contains(extension))
                        return 701;

                    // An unmatched extension, including the empty one, falls back to the same code
                    // as the first set.
                    return 301;
                }
            }

            public long DurationMilliseconds
            {
                // Multiplies Gain by SampleRate, divides by 1000, then truncates toward zero: Gain
                // 2 with SampleRate 44100 gives 88.2, returned as 88.
                get { return (long)(Gain * SampleRate / 1000d); }
            }

            public int VideWidth
            {
                // VideWidth is kept in level.
                get { return level; }
                set { level = value; }
            }

            public int VideoHeight
            {
                get { return videoHeight; }
                set { videoHeight = value; }
            }

            public long ExtensionHash
            {
                // The hash is recomputed from FilePath on every read, and any exception from
                // GetExtensionHash reaches the caller.
                get { return (long)MediaLibraryUtils.GetExtensionHash(FilePath); }
            }

            public int LocationKindId
            {
                get { return limit; }
                set { limit = value; }
            }

            public bool IsMovie
            {
                // IsMovie is kept in isEnabled.
                get { return isEnabled; }
                set { isEnabled = value; }
            }

            public string Grouping
            {
                get { return grouping; }
                set { grouping = value; }
            }

            public int BaseLocationId
            {
                get { return baseLocationId; }
                set { baseLocationId = value; }
            }

            public string Location
            {
                get { return location; }
                set { location = value; }
            }
        }

        /// <summary>
        /// A mutable pair of a sort order and a label; both can be replaced after construction
        /// through the setters.
        /// </summary>
        private class LocationRecord
        {
            private int sortOrder;
            private string label;

            public LocationRecord(int sortOrder, string label)
            {
                this.sortOrder = sortOrder;
                this.label = label;
            }

            public int SortOrder
            {
                get { return sortOrder; }
                set { sortOrder = value; }
            }

            public string Label
            {
                get { return label; }
                set { label = value; }
            }
        }

        #endregion

        /// <summary>
        /// Holds the sync callback that MediaEntry and ArtistInfo share through inheritance. The
        /// callback can be swapped later through Item, and null is stored as given.
        /// </summary>
        private class CancelRegistration
        {
            public CancelRegistration(ISyncCallback item)
            {
                this.item = item;
            }

            private ISyncCallback item;

            public ISyncCallback Item
            {
                get
                {
                    return item;
                }
                set
                {
                    item = value;
                }
            }
        }

        private class MediaEntry : MediaLibrary.CancelRegistration
        {
            /// <summary>
            /// Stores the four references as passed, with no null checks. Only the callback can
            /// change afterwards, through the inherited Item setter.
            /// </summary>
            public MediaEntry(MediaLibrary.MediaItem metadata, ZALRELIN.Device.IStreamSource    stream,System.Drawing.Bitmap  artwork,ISyncCallback item)
                : base(item)
            {
                this.metadata = metadata;
                this.stream = stream;
                this.artwork = artwork;

            }

            private MediaLibrary.MediaItem metadata;
            private ZALRELIN.Device.IStreamSource  stream;
             private System.Drawing.Bitmap      artwork;

            public ZALRELIN.Device.IStreamSource Stream
            {
                get { return stream; }
            }

            public MediaLibrary.MediaItem Metadata
            {
                get { return metadata; }
            }

            public Bitmap Artwork
            {
                get { return artwork; }
            }
        }

        private class ArtistInfo : MediaLibrary.CancelRegistration
        {
            private List<MediaLibrary.MediaItem> tracks;

            public ArtistInfo(ISyncCallback item)
                : base(item)
            {
                // The list is created here, so Tracks is never null. Callers fill it by adding to
                // the returned list, since there is no setter.
                tracks = new List<MediaLibrary.MediaItem>();
            }

            public List<MediaLibrary.MediaItem> Tracks
            {
                get { return tracks; }
            }
        }

        /// <summary>
        /// Values are bit flags. Ringtone is Video|Podcast, 2|4 = 6, so it shares both bits with
        /// those kinds. MusicVideo is Rental|Video, 2097152|2 = 2097154.
        /// </summary>
        private enum TrackKind
        {
            None = 0,
            Audio = 1,
            Video = 1 << 1,
            Podcast = 1 << 2,
            Ringtone = 1 << 1 | 1 << 2,
            Book = 1 << 3,
            Movie = 1 << 5,
            TvShow = 1 << 6,
            Rental = 1 << 21,
            MusicVideo = Rental | Video
        }
    }
    #endregion
}
