/*
 * Defines the record types that MediaLibrary nests to carry library rows: a MediaItem that extends
 * MediaMetaInfo, plus plain genre, track, artist, composer and album records, all six implementing
 * AlbumListItem. MediaItem does not store its visibility and priority. It computes them on each
 * read from Kind and State, so a change to either shows up at once. Its sort name is not a field
 * but goes through the inherited property store under one key. The other records are bags of
 * auto-properties that return exactly what was last assigned, or the type default until then.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device.IOS;
namespace App.Media {
        internal partial class MediaLibrary: IMediaSource,IStatusControl, IDisposable {
        private partial class MediaItem: MediaMetaInfo, AlbumListItem {

#region Fields

            /// <summary>
            /// Backing field for Kind; nothing in this class reads it except through that property,
            /// so Visibility follows any assignment to Kind.
            /// </summary>
            private MediaLibrary.TrackKind kind;
            /// <summary>
            /// Backing field for State; it starts at 0, so a newly created item reports Priority 2
            /// until State is set to something else.
            /// </summary>
            int state;

#endregion

#region Properties


            /// <summary>
            /// The getter reads through GetProperty and the setter writes the Properties indexer
            /// directly, both keyed by TitleAnnotation_PATH, so a value set here is the one the
            /// next GetProperty call for that key sees.
            /// </summary>
            public string SortName {
                get {
                    return GetProperty( MediaPropertyKind.TitleAnnotation_PATH);
                }
                set {
                    Properties[ MediaPropertyKind.TitleAnnotation_PATH] = value;
                }
            }
            public MediaLibrary.TrackKind Kind {
                get {
                    return kind;
                }
                set {
                    kind = value;
                }
            }
            /// <summary>
            /// Gives 0 when Kind is Audio or Movie and 1 for every other TrackKind value, for
            /// example Movie gives 0 and any non-audio, non-movie kind gives 1; it is recomputed on
            /// each read.
            /// </summary>
            public int Visibility {
                get {
                    if (Kind == TrackKind.Audio || Kind == TrackKind.Movie) {
                        return 0;
                    }
                    return 1;
                }
            }
            /// <summary>
            /// Returns Visibility unchanged, so the two always agree.
            /// </summary>
            public int VisibilityLevel {
                get {
                    return Visibility;
                }
            }
            /// <summary>
            /// Only a State of exactly 0 yields 2; any other value, negative ones included, yields
            /// 1, for example State 3 gives 1.
            /// </summary>
            public int Priority {
                get {
                    if (State == 0) {
                        return 2;
                    }
                    return 1;
                }
            }
            public int State {
                get {
                    return state;
                }
                set {
                    state = value;
                }
            }

#endregion

#region Variables

            /// <summary>
            /// Each MediaItem builds its own list instance from StringTable entries when it is
            /// constructed, so changing one item's list does not affect another item.
            /// </summary>
            private List<string> bookExtensions = new List<string>() {
                      StringTable.ReadString(67643),
                                              StringTable.ReadString(67652),
                                          };
            /// <summary>
            /// Same per-instance construction as the list above, holding a single StringTable
            /// entry.
            /// </summary>
            private List<string> artistKeys = new List<string>() {
                      StringTable.ReadString(67661),
                                          };
            /// <summary>
            /// Built per instance like the lists above, from four StringTable entries in this
            /// order.
            /// </summary>
            private List<string> genreKeys = new List<string>() {
                      StringTable.ReadString(67670),
                                              StringTable.ReadString(67679),
                                              StringTable.ReadString(67688),
                                              StringTable.ReadString(67697),
                                          };

            /// <summary>
            /// Fields marked DebuggerBrowsable Never do not appear in the debugger's variable
            /// windows; to inspect them, type their names into a watch expression.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private long createdTicks;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int genreId;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private long albumId;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int sortOrder;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int composerId;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int titleOrder;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int height;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int albumOrder;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int genreOrder;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int composerOrder;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int albumArtistOrder;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int rows;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int offset;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private long albumArtistId;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private long realAlbumArtistId;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private string coverPath;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private string subtitle;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private string description;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private string url;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int level;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int videoHeight;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int limit;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private bool isEnabled;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private string grouping;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private int baseLocationId;
            [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never)] private string location;

#endregion

#region constructor

#endregion
        }
        /// <summary>
        /// Genre row as a plain data holder; GenreOrder2 and NewGenreOrder are independent values,
        /// and nothing here copies one into the other.
        /// </summary>
        private class GenreRecord: AlbumListItem {

#region Fields

#endregion

#region Properties

            public string SortName {get;set;}
            public int Id {
                get;
                set;
            }
            public string Name {
                get;
                set;
            }
            /// <summary>
            /// Declared as long while Id is int, so order values are not limited to the int range.
            /// </summary>
            public long GenreOrder2 {
                get;
                set;
            }
            public long NewGenreOrder {
                get;
                set;
            }
            public bool IsVisible {
                get;
                set;
            }
            public bool IsLocked {
                get;
                set;
            }
            public int TrackCount {
                get;
                set;
            }
            public int AlbumCount {
                get;
                set;
            }

#endregion

#region Variables

#endregion

#region constructor

#endregion
        }
        /// <summary>
        /// Track row as a plain data holder; no property validates or derives from another, so
        /// consistency between fields is up to whoever fills the record.
        /// </summary>
        private class TrackRecord: AlbumListItem {

#region Fields

#endregion

#region Properties

            public long TrackId {
                get;
                set;
            }
            public int DiscNumber {
                get;
                set;
            }
            /// <summary>
            /// Holds an album identifier of the same long type as AlbumRecord.Id, but no link
            /// between the two is enforced here.
            /// </summary>
            public long AlbumId2 {
                get;
                set;
            }
            public long ArtistId {
                get;
                set;
            }
            public string Title {
                get;
                set;
            }
            public string SortName {get;set;}
            public long Length {
                get;
                set;
            }
            public long NewNameOrder {get;set;}
            public string FilePath {
                get;
                set;
            }
            public int TrackNumber {
                get;
                set;
            }
            /// <summary>
            /// IsFavorite, IsHidden and IsDeleted are independent flags, so any combination,
            /// including hidden and deleted together, can be stored.
            /// </summary>
            public bool IsFavorite {
                get;
                set;
            }
            public bool IsHidden {
                get;
                set;
            }
            public bool IsDeleted {
                get;
                set;
            }
            /// <summary>
            /// Accepts any int; no range is checked on assignment.
            /// </summary>
            public int Rating {
                get;
                set;
            }
            public long ArtistOrder {get;set;}
            public int Year {
                get;
                set;
            }
            public int PlayCount {
                get;
                set;
            }
            public bool IsCompilation {
                get;
                set;
            }
            public int Bitrate {
                get;
                set;
            }

#endregion

#region Variables
#endregion

#region constructor

#endregion
        }
        /// <summary>
        /// Artist row as a plain data holder; its Kind is a plain int, unlike MediaItem.Kind, which
        /// is a TrackKind, so the two cannot be compared without a conversion.
        /// </summary>
        private class ArtistRecord: AlbumListItem {

#region Fields

#endregion

#region Properties

            public int Id {
                get;
                set;
            }
            public int Kind {
                get;
                set;
            }
            public string Name {
                get;
                set;
            }
            public string SortName {get;set;}
            public long Popularity {
                get;
                set;
            }
            public long NewNameOrder {get;set;}
            public bool IsVisible {
                get;
                set;
            }
            public bool IsLocked {
                get;
                set;
            }
            public bool IsFavorite {
                get;
                set;
            }
            public int AlbumCount {
                get;
                set;
            }
            public int TrackCount {
                get;
                set;
            }
            /// <summary>
            /// Stored flag only; it is not derived from any artwork data in this record.
            /// </summary>
            public bool HasArtwork {
                get;
                set;
            }

#endregion

#region Variables

#endregion

#region constructor

#endregion
        }
        /// <summary>
        /// Composer row that keeps an old and a new value side by side for both identifier (Id,
        /// NewId) and order (NameOrder, NewNameOrder); each pair is read back exactly as set.
        /// </summary>
        private class ComposerEntry: AlbumListItem {

#region Fields

#endregion

#region Properties

            public int Id {
                get;
                set;
            }
            public int NewId {
                get;
                set;
            }
            public string Name {
                get;
                set;
            }
            public string SortName {get;set;}
            public long NameOrder {
                get;
                set;
            }
            public bool IsVisible {
                get;
                set;
            }
            public bool IsLocked {
                get;
                set;
            }
            public long NewNameOrder {get;set;}

#endregion

#region Variables

#endregion

#region constructor

#endregion
        }
        /// <summary>
        /// Album row whose Id is a long, while the genre, artist and composer records use int
        /// identifiers.
        /// </summary>
        private class AlbumRecord: AlbumListItem {

#region Fields

#endregion

#region Properties

            public long Id {
                get;
                set;
            }
            public string Name {
                get;
                set;
            }
            public string SortName {get;set;}
            /// <summary>
            /// Stores whatever long is assigned; no unit or lower bound is applied here.
            /// </summary>
            public long Size {
                get;
                set;
            }
            public bool IsVisible {
                get;
                set;
            }
            public bool IsLocked {
                get;
                set;
            }
            /// <summary>
            /// Set independently of TrackRecord.IsCompilation, so an album and its tracks can
            /// disagree unless the code that fills them keeps the two in step.
            /// </summary>
            public bool IsCompilation {
                get;
                set;
            }
            public long NewNameOrder {get;set;}

#endregion

#region Variables

#endregion

#region constructor

#endregion
        }
    }
}
