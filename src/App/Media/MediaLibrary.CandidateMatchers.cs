/*
 * Holds small predicate objects that let the artist sync worker find the library or device entry
 * equal to a given one. Each matcher keeps one reference in a field, which is assigned before
 * Matches is called. Matches then compares the candidate's identifier with that reference's
 * identifier; ItemClosure compares sort names instead. The static helpers turn genre, composer and
 * media records into Candidate values so they can be passed to these predicates.
 */
namespace App.Media
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Text;


    internal partial class MediaLibrary : IMediaSource, IStatusControl, global::System.IDisposable
    {

        private partial class ArtistSyncWorker
        {
            /// <summary>
            /// These helpers have no logic of their own, since each expression body relies on an
            /// implicit conversion from the record type to Candidate.
            /// </summary>
            private static Candidate ToCandidate(MediaLibrary.GenreRecord genre) => genre;
            private static Candidate PersonToCandidate(MediaLibrary.ComposerEntry composer) => composer;
            private static Candidate MediaToCandidate(MediaLibrary.MediaItem media) => media;
            private sealed class ReferenceIdFilter
            {

                /// <summary>
                /// Assign this before calling Matches, because its PersistentId is the value every
                /// tested track is compared against.
                /// </summary>
                internal MediaMetaInfo key;


                public ReferenceIdFilter()
                {
                }

                internal bool Matches(Candidate item)
                {
                    // The "as" cast yields null for any Candidate that is not a MediaItem, so
                    // reading its id then throws NullReferenceException; callers must pass only
                    // MediaItem candidates. Matching compares the two tracks' ids (PersistentId).
                    return (item as MediaLibrary.MediaItem).PersistentId == key.PersistentId;
                }
            }

            private sealed class ItemMatcher
            {

                internal DeviceItem target;


                public ItemMatcher()
                {
                }

                /// <summary>
                /// Unlike the other matchers, this one compares DeviceItem ids directly with no
                /// cast, so any DeviceItem can be passed.
                /// </summary>
                internal bool Matches(DeviceItem item)
                {
                    return item.Id == target.Id;
                }
            }

            private sealed class KeyFilter
            {

                internal MediaLibrary.AlbumRecord expected;


                public KeyFilter()
                {
                }

                internal bool Matches(Candidate item)
                {
                    // As with the other casting matchers, the cast gives null for a candidate that
                    // is not an AlbumRecord, so only album candidates should reach this method.
                    return (item as MediaLibrary.AlbumRecord).Id == expected.Id;
                }
            }

            private sealed class DescriptorFilter
            {

                internal MediaLibrary.TrackRecord expected;


                public DescriptorFilter()
                {
                }

                internal bool Matches(Candidate item)
                {
                    // Track candidates are matched on TrackId rather than on an Id member.
                    return (item as MediaLibrary.TrackRecord).TrackId == expected.TrackId;
                }
            }

            private sealed class ArtistHolder
            {

                internal MediaLibrary.ArtistRecord expected;


                public ArtistHolder()
                {
                }

                internal bool Matches(Candidate item)
                {
                    return (item as MediaLibrary.ArtistRecord).Id == expected.Id;
                }
            }


            /// <summary>
            /// This matcher tests GenreRecord candidates, matching them on Id against the expected
            /// genre.
            /// </summary>
            private sealed class PersonFilter
            {

                internal MediaLibrary.GenreRecord expected;

                public PersonFilter()
                {
                }

                internal bool Matches(Candidate item)
                {
                    return (item as MediaLibrary.GenreRecord).Id == expected.Id;
                }
            }

            /// <summary>
            /// This matcher tests ComposerEntry candidates, matching them on Id against the
            /// expected entry.
            /// </summary>
            private sealed class ComposerChange
            {

                internal MediaLibrary.ComposerEntry expected;
                public ComposerChange()
                {
                }

                internal bool Matches(Candidate item)
                {
                    return (item as MediaLibrary.ComposerEntry).Id == expected.Id;
                }
            }

            private sealed class ItemClosure
            {

                internal MediaLibrary.MediaItem sortTarget;
                public ItemClosure()
                {
                }

                internal bool Matches(Candidate item)
                {
                    // Different media items that share a SortName all match, so one target can
                    // select several candidates.
                    return (item as MediaLibrary.MediaItem).SortName == sortTarget.SortName;
                }
            }
        }

        private partial class SqlQueries
        {
            /// <summary>
            /// The constructor is empty, so SqlQueries gets no state from it.
            /// </summary>
            public SqlQueries()
            {
            }
        }
    }
}
