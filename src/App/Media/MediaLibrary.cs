/*
 * Flushes batched media changes to a device. Stop counts down a batch nesting level, and
 * ResetTracks, UpdateTrack and RemoveTrack each open one with Start. Only the outermost Stop does
 * the work queued in context: it copies each pending playlist entry to its device path and records
 * it in the database, uploads or deletes per-item files, and rebuilds the artwork database when
 * artwork or artists changed. It re-exports the manifest when isClosed is set or item ids are
 * pending, then completes the pending callbacks and clears the queues. ProcessEntry rebuilds
 * playlist membership during the manifest step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace App.Media {
    internal partial class MediaLibrary
        : IMediaSource
        , IStatusControl
        , IDisposable {

        #region Batch

        /// <summary>
        /// An unmatched call does nothing: when pendingBatchCount is already zero the counter is
        /// left alone, so it cannot go negative. With two nested levels, the first Stop takes the
        /// count from 2 to 1 and returns, and only the second reaches 0 and flushes.
        /// </summary>
        public void Stop() {
            if( pendingBatchCount > 0) {
                pendingBatchCount--;
                if( pendingBatchCount == 0) {
                    // An exception thrown during the flush fails every pending callback, and
                    // allowIncremental is still set in the finally block either way.
                    try {
                        // Set when a successfully copied entry carries artwork. Together with any
                        // pending artists, it decides whether the artwork database is rebuilt
                        // further down.
                        bool artworkChanged = false;
                        foreach( MediaEntry entry in context.Playlists) {
                            MediaItem item = entry.Metadata;
                            // A cancelled entry writes no file. Its metadata is re-imported from
                            // the record looked up by PersistentId.
                            if( entry.Item.Result == ZALRELIN.Device.SyncResult.Cancelled) {
                                // FindTrackEntry returns a MediaMetaInfo, and the as cast gives
                                // null when that record is not a MediaItem.
                                item = FindTrackEntry( item.PersistentId) as MediaItem;
                                context.ImportMetadata( item, null, progressReporter, cachedPaths.ToArray(), backupDirectory);
                            }
                            else {
                                string directory = Path.GetDirectoryName( item.FilePath);
                                if( !fileSystem.PathExists( directory)) {
                                    fileSystem.FileExists( directory);
                                }
                                using( Stream source = entry.Stream.OpenRead( FileOptions.SequentialScan)) {
                                    using( Stream target = fileSystem.OpenStream( item.FilePath, FileOpenMode.WrOnly)) {
                                        // entry.Item is handed to the copier, and its Result is
                                        // read right after the copy to choose between recording
                                        // the track and rolling it back.
                                        StreamCopier copier = new StreamCopier( source, target, entry.Item, null, 1048576, false);
                                        copier.Copy();
                                    }
                                }
                                if( entry.Item.Result == ZALRELIN.Device.SyncResult.Success) {
                                    if( database != null) {
                                        char separator = Path.DirectorySeparatorChar;
                                        // The file has already been written under the full path,
                                        // so shortening FilePath here affects only what the
                                        // database stores. The path is cut at its first separator
                                        // and '/' replaces the separators: on Windows
                                        // "E:\Music\a.mp3" gives index 2, then "\Music\a.mp3",
                                        // then "/Music/a.mp3". A path with no separator gives
                                        // index -1, Substring throws, and the catch below fails
                                        // every pending item.
                                        int index = item.FilePath.IndexOf( separator);
                                        item.FilePath = item.FilePath.Substring( index);
                                        item.FilePath = item.FilePath.Replace( separator, '/');
                                        // Artwork size is passed as a pixel count, or 0 when there
                                        // is no artwork; a 300 by 300 image gives 90000.
                                        int artworkPixels = entry.Artwork != null ? entry.Artwork.Width * entry.Artwork.Height : 0;
                                        DeviceSyncHelper.WriteTrackRecord( database, item, item.Format, item.State, artworkPixels, cryptoKeys.SyncVersion);
                                        DeviceSyncHelper.MatchesFirstItemInList( database, item.PersistentId);
                                    }
                                    if( entry.Artwork != null) {
                                        artworkChanged = true;
                                    }
                                }
                                else {
                                    // When the copy did not succeed, the written file is removed
                                    // if it exists and the metadata is re-imported, the same as
                                    // for a cancelled entry.
                                    if( File.Exists( item.FilePath)) {
                                        fileSystem.DeleteFile( item.FilePath);
                                    }
                                    context.ImportMetadata( item, null, progressReporter, cachedPaths.ToArray(), backupDirectory);
                                }
                            }
                        }

                        foreach( long itemId in context.ItemIds) {
                            // Each pending id is formatted as uppercase hexadecimal into a
                            // string-table pattern, so id 255 contributes "FF" to the file name.
                            string name = string.Format( StringTable.ReadString( 17720), Convert.ToString( itemId, 16).ToUpper());
                            string devicePath = Path.Combine( destinationFolder, Path.Combine( entriesFolder, name + StringTable.ReadString( 17745)));
                            string localPath = Path.Combine( baseFolder, name + StringTable.ReadString( 17745));
                            // A local file means the copy is uploaded to the device path, and no
                            // local file means the device copy is deleted, so for each pending id
                            // the device follows the local folder.
                            if( File.Exists( localPath)) {
                                using( FileStream stream = new FileStream( localPath, FileMode.Open, FileAccess.Read)) {
                                    if( !DeviceFileManager.CopyStreamToDevice( fileSystem, devicePath, stream)) {
                                        // A failed upload throws, which aborts the rest of the
                                        // flush. The catch below fails every pending item.
                                        throw new ArgumentException( StringTable.ReadString( 17758));
                                    }
                                }
                            }
                            else {
                                fileSystem.DeleteFile( devicePath);
                            }
                        }

                        // isClosed is set in the finally block of each editing method. It makes
                        // the flush close the databases, restore files and reopen them before the
                        // manifest is rebuilt.
                        if( isClosed) {
                            context.CloseDatabases();
                            RestoreFiles();
                            context.OpenDatabases();
                        }

                        if( artworkChanged || context.Artists.Count > 0) {
                            // The artwork database is written to a file in backupDirectory, then
                            // read back whole into buffer and passed to WriteBackupFile for a copy
                            // under baseFolder.
                            using( Stream stream = fileSystem.OpenStream( Path.Combine( backupDirectory, StringTable.ReadString( 12349)), FileOpenMode.WrOnly)) {
                                MetadataService.WriteArtworkDatabase( progressReporter, stream);
                            }
                            using( Stream stream = fileSystem.OpenStream( Path.Combine( backupDirectory, StringTable.ReadString( 12349)), FileOpenMode.RdOnly)) {
                                buffer = new byte[ stream.Length];
                                stream.Read( buffer, 0, (int)stream.Length);
                                MetadataService.WriteBackupFile( buffer, Path.Combine( baseFolder, StringTable.ReadString( 17769)));
                            }
                            DirectoryInfo backupFolder = new DirectoryInfo( backupDirectory);
                            // Each top-level backup file matching the string-table pattern is
                            // uploaded to targetDirectory. Unlike the per-item and manifest
                            // uploads, a false result here does not abort the flush.
                            foreach( FileInfo file in backupFolder.GetFiles( StringTable.ReadString( 11126), SearchOption.TopDirectoryOnly)) {
                                using( Stream stream = new FileStream( file.FullName, FileMode.Open, FileAccess.Read)) {
                                    DeviceFileManager.CopyStreamToDevice( fileSystem, Path.Combine( targetDirectory, file.Name), stream);
                                }
                            }
                            artworkChanged = false;
                        }

                        // The manifest is rebuilt only when the databases were restored or
                        // per-item files changed.
                        if( isClosed || context.ItemIds.Count != 0) {
                            List<DeviceItem> deviceItems = DeviceSyncHelper.ReadItemSummaries( database);
                            if( deviceItems != null) {
                                foreach( DeviceItem deviceItem in deviceItems) {
                                    // Only new items and items whose Playlist action is Execute or
                                    // Create get their membership rebuilt by ProcessEntry.
                                    if( deviceItem.IsNew || deviceItem.Playlist == ItemAction.Execute || deviceItem.Playlist == ItemAction.Create) {
                                        ProcessEntry( deviceItem);
                                    }
                                }
                            }
                            // The database is exported into manifestPath. When DetectFormatCode
                            // returns 1 its header is rewritten with hostId, and the file is then
                            // uploaded under manifestName, where a failed upload throws into the
                            // catch.
                            using( Stream stream = fileSystem.OpenStream( manifestPath, FileOpenMode.WrOnly)) {
                                DeviceSyncHelper.ExportLibraryBlock( database, cryptoKeys.ProductType, cryptoKeys.CacheKey, stream);
                            }
                            if( DetectFormatCode( cryptoKeys) == 1) {
                                DeviceSyncHelper.RewriteFileHeader( manifestPath, cryptoKeys.hostId);
                            }
                            SaveEncryptedFile( StringTable.ReadString( 17808));
                            using( FileStream stream = new FileStream( manifestPath, FileMode.Open, FileAccess.Read)) {
                                if( !DeviceFileManager.CopyStreamToDevice( fileSystem, manifestName, stream)) {
                                    throw new ArgumentException( StringTable.ReadString( 17837));
                                }
                            }
                            // Cleared only after the manifest upload succeeds, so if anything
                            // above throws, isClosed stays set.
                            isClosed = false;
                        }

                        // Every playlist entry is notified with the result it already holds. The
                        // artwork bitmaps are disposed here.
                        foreach( MediaEntry entry in context.Playlists) {
                            if( entry.Artwork != null) {
                                entry.Artwork.Dispose();
                            }
                            entry.Item.NotifyComplete();
                        }
                        // Artists count as successes unless they were already cancelled, while
                        // every entry in Changes is marked successful.
                        foreach( ArtistInfo artist in context.Artists) {
                            foreach( MediaItem track in artist.Tracks) {
                                if( fileSystem.DeleteDirectory( track.FilePath)) {
                                    fileSystem.DeleteFile( track.FilePath);
                                }
                            }
                            if( artist.Item.Result != ZALRELIN.Device.SyncResult.Cancelled) {
                                artist.Item.Result = ZALRELIN.Device.SyncResult.Success;
                            }
                            artist.Item.NotifyComplete();
                        }
                        foreach( CancelRegistration change in context.Changes) {
                            change.Item.Result = ZALRELIN.Device.SyncResult.Success;
                            change.Item.NotifyComplete();
                        }
                        // Pending collections are cleared here after a flush with no exception,
                        // and in the catch below after one that throws.
                        context.Artists.Clear();
                        context.Playlists.Clear();
                        context.ItemIds.Clear();
                        context.Changes.Clear();
                    }
                    catch( Exception ex) {
                        // No later flush is owed the dropped work: every pending callback
                        // completes with the failure, and the next CheckAccess reloads the library
                        // from the drive.
                        foreach( CancelRegistration pending in context.Playlists.Concat<CancelRegistration>( context.Artists).Concat( context.Changes)) {
                            // Playlists, artists and changes are walked as one sequence of
                            // CancelRegistration. ItemIds holds only ids and has no callback to
                            // fail.
                            pending.Item.Result = ZALRELIN.Device.SyncResult.Failure;
                            pending.Item.ErrorText = ex.Message;
                            pending.Item.NotifyComplete();
                        }
                        context.Artists.Clear();
                        context.Playlists.Clear();
                        context.ItemIds.Clear();
                        context.Changes.Clear();
                    }
                    finally {
                        allowIncremental = true;
                    }
                }
            }
        }

        /// <summary>
        /// Pause and Resume have empty bodies, so batching depends on the Start and Stop counter
        /// alone.
        /// </summary>
        public void Pause() {
        }

        public void Resume() {
        }

        /// <summary>
        /// Brings one device item's playlist into the database. If track info exists for the id,
        /// its children are relinked. Otherwise a record is written with UpdateDetails, and a zero
        /// return counts as success. On success the playlist is filled: Execute and Create items
        /// take every track of that kind, and other items take their current member list.
        /// </summary>
        private void ProcessEntry( DeviceItem deviceItem) {
            long id = deviceItem.Id;
            bool updated = false;
            if( DeviceSyncHelper.TryGetTrackInfo( database, id)) {
                long childId;
                int childCount;
                if( database.GetVersion( id, out childCount) == 0) {
                    // Children are visited from childCount - 1 down to 0, so three children give
                    // indices 2, 1, 0. A nonzero status from GetChild skips that child.
                    for( int index = childCount - 1; index >= 0; index--) {
                        if( database.GetChild( id, index, out childId) == 0) {
                            database.LinkObject( id, childId);
                        }
                    }
                }
                // Set even when GetVersion or GetChild report a nonzero status, so the playlist is
                // refilled in either case.
                updated = true;
            }
            else {
                // The fifth argument is 1 only for Execute items. The action itself is passed as
                // an int, and the modification time is converted with ToAppleEpochLocal.
                updated = database.UpdateDetails( id, 0, 0, 24, deviceItem.Playlist != ItemAction.Execute ? 0 : 1, 0, 0L, 0, (int)deviceItem.Playlist, 0
                    , (int)TimeConverter.ToAppleEpochLocal( deviceItem.DateModified), deviceItem.Path) == 0;
            }
            if( updated) {
                switch( deviceItem.Playlist) {
                case ItemAction.Execute:
                    foreach( MediaMetaInfo info in GetTracksByKind( AccessFlags.Execute)) {
                        DeviceSyncHelper.AddToPlaylist( database, id, info.PersistentId);
                    }
                    break;
                case ItemAction.Create:
                    foreach( MediaMetaInfo info in GetTracksByKind( AccessFlags.Create)) {
                        DeviceSyncHelper.AddToPlaylist( database, id, info.PersistentId);
                    }
                    break;
                default:
                    foreach( long memberId in GetPlaylistTracks( id, AccessFlags.All)) {
                        DeviceSyncHelper.AddToPlaylist( database, id, memberId);
                    }
                    break;
                }
            }
        }

        #endregion Batch

        #region Entries

        /// <summary>
        /// Passes straight through to context, with the flags choosing which records are counted.
        /// </summary>
        public bool TryGetTrackCount( out int count, AccessFlags flags) {
            return context.TryReadPageCount( out count, flags);
        }

        /// <summary>
        /// Passes straight through to context, which reports the size through the out parameter and
        /// progress through callback.
        /// </summary>
        public bool TryGetSizeAndReport( out long size, AccessFlags flags, ISyncCallback callback) {
            return context.TryWritePages( out size, flags, callback);
        }

        /// <summary>
        /// Start opens a batch level that the Stop call in the finally block
        /// closes. Setting isClosed forces the databases to be restored and the manifest to be
        /// re-exported during the flush.
        /// </summary>
        public bool ResetTracks( AccessFlags flags, ISyncCallback callback) {
            Start();
            try {
                return context.AddBatch( flags, database, progressReporter, cachedPaths.ToArray(), backupDirectory, callback);
            }
            finally {
                isClosed = true;
                Stop();
            }
        }

        /// <summary>
        /// Records are loaded on every call, but trackIds and knownLocations are filled only while
        /// one of them is empty. Once both hold entries, later calls add no duplicates.
        /// </summary>
        public MediaMetaInfo[] GetTracksByKind( AccessFlags flags) {
            List<MediaItem> items = context.LoadRecords( flags);
            if( trackIds.Count == 0 || knownLocations.Count == 0) {
                foreach( MediaItem item in items) {
                    trackIds.Add( item.PersistentId);
                    knownLocations.Add( item.Location);
                }
            }
            return items.ToArray();
        }

        public MediaMetaInfo FindTrackEntry( long id) {
            return context.FindRecord( id);
        }

        /// <summary>
        /// The basic fields are written to the database at once, and title-order work is queued in
        /// context. The Start and Stop pair makes this call a batch level of its own, and the
        /// finally block marks isClosed so the flush rebuilds the manifest.
        /// </summary>
        public bool UpdateTrack( MediaMetaInfo info, ISyncCallback callback) {
            Start();
            try {
                DeviceSyncHelper.WriteItemBasics( database, info);
                return context.UpdateTitleOrder( info, callback);
            }
            finally {
                isClosed = true;
                Stop();
            }
        }

        /// <summary>
        /// Unlike the other two editing methods, any exception from TryAddPhoto is caught and
        /// reported as false. The finally block still sets isClosed and closes the batch level.
        /// </summary>
        public bool RemoveTrack( long id, ISyncCallback callback) {
            Start();
            try {
                return context.TryAddPhoto( id, database, progressReporter, cachedPaths.ToArray(), backupDirectory, callback);
            }
            catch( Exception) {
                return false;
            }
            finally {
                isClosed = true;
                Stop();
            }
        }

        #endregion Entries
    }
}
