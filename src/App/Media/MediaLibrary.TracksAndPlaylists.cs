/*
 * Implements the track, artwork and playlist operations that a sync session calls on the media
 * library, working against the shared context, database, fileSystem and id sets held by the
 * partial class. Imports read the incoming stream twice, once for tags and once through a COM
 * media decoder, build a MediaItem, derive a thumbnail and artwork, and queue a MediaEntry in
 * context.Playlists. Exports and artwork sends copy stored files into a destination stream and
 * report through the caller's ISyncCallback. Every store-changing method is wrapped in Start and
 * Stop, and several pass isClosed by reference so the context can change it before Stop runs.
 * Track and playlist ids come from random draws checked against trackIds and playlistIds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;

using ZALRELIN.Device;
using ZALRELIN.Common;

using Syromex.COM;
using Syromex.Multimedia;
using IPicture = TagLib.IPicture;
using MediaTypes = TagLib.MediaTypes;
using TagTypes = TagLib.TagTypes;
using Syromex.Multimedia.MediaInfo;


namespace App.Media
{
    internal partial class MediaLibrary : IMediaSource, IStatusControl, IDisposable
    {
        #region Public Methods

        public bool SendArtwork(long media_id, IStreamStorage dest_stream, int desired_height,
            int desired_width, ISyncCallback result)
        {
            // A missing record ends the call at once: the callback is completed and an error is
            // logged before false is returned.
            MediaItem media_info = context.FindRecord(media_id);

            if (media_info == null)
            {
                result.NotifyComplete();
                Loger.WriteLine(StringTable.ReadString(17866), LogLevel.Error);
                return false;
            }

            if (media_info.Priority == 2)
            {
                result.NotifyComplete();

                if (!isCancelled)
                {
                    Loger.WriteLine(StringTable.ReadString(17883), LogLevel.Error);
                }

                return false;
            }

            if (!isCancelled)
            {
                INativeDevice native_device = null;

                LoadManifest(ref native_device);

                if (!isCancelled)
                {
                    result.NotifyComplete();

                    if (!isCancelled)
                    {
                        Loger.WriteLine(StringTable.ReadString(17906), LogLevel.Error);
                    }

                    return false;
                }
            }

            int artwork_count;

            // artwork_count is filled by the lookup but is not read afterwards; an empty or null
            // list completes the callback and returns false.
            ArtworkInfo[] table_records_list = MetadataService.GetArtworkInfoList(320, progressReporter, media_id, media_info.State, backupDirectory, out artwork_count);

            if (table_records_list == null || table_records_list.Length == 0)
            {
                result.NotifyComplete();

                return false;
            }

            // GetBestMatchedArtwork picks one entry from the list using the caller's desired width
            // and height, and the rest of the method works only with that entry.
            ArtworkInfo cur_artwork_info = MetadataService.GetBestMatchedArtwork(desired_width, desired_height, table_records_list);

            bool successful_flag = false;

            // The artwork is streamed only when the artwork file exists; otherwise false is
            // returned. NotifyComplete is called on both paths.
            if (fileSystem.DeleteDirectory(cur_artwork_info.ArtworkFilePath))
            {
                using (Stream artwork_source_stream = fileSystem.OpenStream(cur_artwork_info.ArtworkFilePath, FileOpenMode.RdOnly))
                {
                    using (Stream cook_dest_stream = dest_stream.Create(FileOptions.SequentialScan))
                    {
                        // The callback is passed into cookie generation as well, and its boolean
                        // result becomes the method's return value.
                        successful_flag = MetadataService.GenerateCookieFromArtwork(cur_artwork_info, artwork_source_stream, cook_dest_stream, result);
                    }
                }

            }

            // On every path that reaches this point the callback is completed exactly once here,
            // whether or not any data was written.
            result.NotifyComplete();

            return successful_flag;
        }

        public bool ExportTrack(long media_id, IStreamStorage dest_stream, ISyncCallback sync_result)
        {
            // An unknown id completes the callback and returns false without opening any file.
            MediaMetaInfo media_info = FindTrackEntry(media_id);

            if (media_info == null)
            {
                sync_result.NotifyComplete();

                return false;
            }

            try
            {
                using (Stream source_stream = fileSystem.OpenStream(media_info.FilePath, FileOpenMode.RdOnly))
                {
                    using (Stream dest_file_stream = dest_stream.Create(FileOptions.SequentialScan))
                    {
                        // normal write
                        StreamCopier task = new StreamCopier(source_stream, dest_file_stream, sync_result, null, 1048576);

                        // On success NotifyComplete is not called in this method; sync_result is
                        // handed to StreamCopier instead, and the method returns true once the
                        // copy returns and both streams are disposed.
                        task.Copy();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Any open or copy failure is logged and reported as false; the callback is
                // marked failed and completed on this path.
                Loger.WriteLine(e.Message, LogLevel.Error);
                sync_result.Result = SyncResult.Failure;
                sync_result.NotifyComplete();
                return false;
            }
        }

        /// <summary>
        /// Draws random ids until one is not in trackIds, then records it there so later calls
        /// cannot return it again.
        /// </summary>
        public bool TryCreateTrackId(out long media_id, AccessFlags media_type)
        {
            // The loop keeps drawing until the id is absent from trackIds, so it ends only once a
            // free id is found; media_type does not take part in the choice.
            media_id = 0;

            do
            {
                media_id = MediaLibraryUtils.NewRandomId();
            }
            while (trackIds.Contains(media_id));

            // Adding the id straight away reserves it, so the next call cannot draw it again even
            // before any track is imported under it.
            trackIds.Add(media_id);

            return true;
        }

        public bool ImportTrack(long media_id, string name, string file_path, IStreamSource source_stream, AccessFlags media_type, ISyncCallback sync_result)
        {
            // Every change to the store runs between Start and Stop; the finally block
            // makes sure Stop runs on every exit.
            Start();

            try
            {
                using (Stream stream = source_stream.OpenRead(FileOptions.RandomAccess))
                {
                    if (null == stream || !stream.CanRead)
                    {
                        sync_result.NotifyComplete();
                        return false;
                    }

                    //检查空间大小,系统要求至少有1M的空间剩余，否则的话，不同步
                    DriveInfo info = new DriveInfo(destinationFolder);
                    // The file must leave more than 1 MiB free. Example: a 5,242,880-byte file
                    // gives 5,242,880 + 1,048,576 = 6,291,456, so the import is refused unless
                    // AvailableFreeSpace is at least 6,291,457 bytes.
                    if (stream.Length + 1048576 >= info.AvailableFreeSpace)
                    {
                        sync_result.ErrorText = StringTable.ReadString(17931);
                        sync_result.Result = SyncResult.Failure;
                        sync_result.NotifyComplete();

                        return false;
                    }

                    Stopwatch watch = new Stopwatch();
                    // watch is started here but this method does not read it later;
                    // TryReadMetadata keeps its own timing.
                    MediaLibraryUtils.StartTiming(watch);

                    Bitmap img_thumbnail = null;
                    MediaItem new_media_info = new MediaItem();
                    new_media_info.PersistentId = media_id;

                    // TryReadMetadata fills new_media_info from the tags and the decoder and sets
                    // its Location and FilePath; if neither source yields data, the import fails
                    // before anything is indexed.
                    if (!TryReadMetadata(new_media_info, file_path, stream, media_type, out img_thumbnail))
                    {
                        sync_result.Result = SyncResult.Failure;
                        sync_result.NotifyComplete();

                        return false;
                    }

                    // The thumbnail is passed to indexing even when it is null; artwork files are
                    // generated only when a thumbnail exists.
                    context.TryIndexThumbnail(new_media_info, img_thumbnail);

                    if (img_thumbnail != null)
                    {
                        MetadataService.GenerateArtworkFromImage(cachedPaths.ToArray(), progressReporter, img_thumbnail, new_media_info.PersistentId, new_media_info.State, backupDirectory);
                    }

                    if (new_media_info.Format == AccessFlags.Execute || new_media_info.Format == AccessFlags.Create)
                    {
                        List<DeviceItem> item_summaries = DeviceSyncHelper.ReadItemSummaries(database);

                        // Only the Execute and Create formats have their tags written to the
                        // device database, and this step runs against the current item summaries
                        // read just above.
                        DeviceSyncHelper.WriteTrackTags(database, item_summaries, new_media_info, cryptoKeys.SyncVersion);
                    }

                    // On success the callback is not completed here: it travels with the
                    // MediaEntry together with the source stream and thumbnail.
                    context.Playlists.Add(new MediaEntry(new_media_info, source_stream, img_thumbnail, sync_result));

                    return true;
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and turn into false after the callback is marked failed
                // and completed.
                Loger.WriteLine(e.Message, LogLevel.Error);
                sync_result.Result = SyncResult.Failure;
                sync_result.NotifyComplete();
                return false;
            }
            finally
            {
                // isClosed is set to true on every exit from an import, including the early
                // returns and the exception path, before Stop runs.
                isClosed = true;

                Stop();
            }
        }

        public bool TryMapTrackId(long media_media_id, AccessFlags media_type, out long out_media_media_id)
        {
            // The id is returned unchanged and the mapping always succeeds.
            out_media_media_id = media_media_id;

            return true;
        }

        public IPlaylistInfo[] GetPlaylists()
        {
            List<DeviceItem> media_ids_infos = context.GetDistinctMediaItems();

            // playlistIds is filled from the current items only while it is empty, so ids added
            // later by TryCreatePlaylistId are not overwritten by this pass.
            if (playlistIds.Count == 0)
            {
                // The converter delegate is created once and cached, so later fills reuse the same
                // GetPlaylistId binding.
                if (idConverter == null)
                {
                    idConverter = new Converter<DeviceItem, long>(GetPlaylistId);
                }

                playlistIds.AddRange(media_ids_infos.ConvertAll<long>(idConverter));
            }

            return media_ids_infos.ToArray();
        }

        public IPlaylistInfo FindPlaylist(long pid)
        {
            // The lookup goes straight to the context; no check against playlistIds is made.
            return context.GetMediaItem(pid);
        }

        public long[] GetPlaylistTracks(long persistent_id, AccessFlags media_type)
        {
            // Returns the ids the context holds for this playlist and media type as a new array.
            return context.FindPageIds(persistent_id, media_type).ToArray();
        }

        /// <summary>
        /// Same retry scheme as TryCreateTrackId but against playlistIds, which GetPlaylists may
        /// already hold the playlists' ids in.
        /// </summary>
        public bool TryCreatePlaylistId(out long media_id)
        {
            long temp_id = 0;

            do
            {
                temp_id = MediaLibraryUtils.NewRandomId();
            }
            while (playlistIds.Contains(temp_id));

            playlistIds.Add(temp_id);

            media_id = temp_id;

            return true;
        }

        public bool CreatePlaylist(long media_id, string value, out IPlaylistInfo item, ISyncCallback callback)
        {
            // Creation runs inside Start and Stop; exceptions are rethrown to the caller after the
            // finally block has run.
            Start();

            try
            {
                item = context.CreateMediaItem(media_id, value, callback);

                // The new item is written to the device database right after the context creates
                // it, so a failure here still leaves the context's item in place and then
                // rethrows.
                DeviceSyncHelper.UpdateNodeRecord(database, item);

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // isClosed is recomputed from the device keys on every exit, including a rethrown
                // exception.
                isClosed = DetectFormatCode(cryptoKeys) == 1;

                Stop();
            }
        }

        public bool TryGetPlaylistTimestamp(long media_id, out long out_media_id)
        {
            // Like TryMapTrackId, this returns the given id unchanged and always reports success.
            out_media_id = media_id;

            return true;
        }

        public bool DeletePlaylist(long media_id, ISyncCallback callback)
        {
            Start();

            try
            {
                // isClosed is passed by reference so the context can update it before Stop runs in
                // the finally block.
                return context.RemovePage(media_id, database, callback, ref isClosed);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Stop();
            }
        }

        public bool RenamePlaylist(long media_id, string value, ISyncCallback callback)
        {
            Start();

            try
            {
                // The same Start, context call, Stop pattern as deleting, with isClosed again open
                // to change by the context.
                return context.UpdatePageValue(media_id, database, value, callback, ref isClosed);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Stop();
            }
        }

        public bool SetPlaylistTimestamp(long media_id, long other_media_id, ISyncCallback callback)
        {
            Start();

            try
            {
                // Forwards to context.AddPageLink with both ids inside the same Start and Stop
                // bracket.
                return context.AddPageLink(media_id, database, other_media_id, callback, ref isClosed);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Stop();
            }
        }

        public bool AddTrackToPlaylist(long media_id, long other_media_id, ISyncCallback callback)
        {
            Start();

            try
            {
                // Forwards to context.RemovePageLink with both ids, passing isClosed by reference
                // as the other playlist operations do.
                return context.RemovePageLink(media_id, database, other_media_id, callback, ref isClosed);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                Stop();
            }
        }

        public AccessFlags DetectDeviceKinds()
        {
            // A product type whose lowercased text contains the table string gets a reduced set
            // without Write and Share; any other product type gets all seven flags.
            if (cryptoKeys.ProductType.ToLower().Contains(StringTable.ReadString(935)))
            {
                return AccessFlags.Read |
                    AccessFlags.Execute |
                    AccessFlags.Delete |
                    AccessFlags.Create |
                    AccessFlags.Modify;
            }

            return AccessFlags.Read |
                AccessFlags.Write |
                AccessFlags.Execute |
                AccessFlags.Delete |
                AccessFlags.Create |
                AccessFlags.Modify |
                AccessFlags.Share;
        }

        public void Dispose()
        {
            // Disposal only closes the context's databases; no other resources are released here.
            context.CloseDatabases();
        }

        #endregion

        #region Private Methods

        private bool TryReadMetadata(MediaItem media_info, string file_name_real_path, Stream source_stream, AccessFlags match_type, out Bitmap thumbnail)
        {
            Stopwatch watch = new Stopwatch();
            MediaLibraryUtils.StartTiming(watch);

            thumbnail = null;

            // Get metadata
            long last_source_position = source_stream.Position;

            TagLib.File meta_file = MediaLibraryUtils.OpenMetaFile(file_name_real_path, source_stream);

            source_stream.Position = last_source_position;

            IMediaFileInfo media_file_info = null;

            IRemoteMediaInfo imedia_decoder = null;

            // Get media information

            try
            {
                imedia_decoder = RemoteMediaInfoHelper.CreateInstance();

                // The decoder reads through a COM wrapper over the same stream; a failure here is
                // only logged, leaving media_file_info null so that tag data alone can still carry
                // the import.
                IMediaFileInfo temp_media_info = imedia_decoder.GetMediaInfo(file_name_real_path, new ComStreamSource(source_stream, file_name_real_path, false), FILE_TYPE.MEDIA_FILE, DEC_MODEL.DEC_MODEL_FULL);

                if (temp_media_info != null)
                {
                    // The result is wrapped in MediaFileInfo before the COM object is released on
                    // the next line.
                    media_file_info = new MediaFileInfo(temp_media_info);

                    COMHelper.DisposeComObject(temp_media_info);
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(13933), e.StackTrace), LogLevel.Error);
            }
            finally
            {
                source_stream.Position = last_source_position;

                COMHelper.DisposeComObject(imedia_decoder);
            }
            // get media information,END

            MediaLibraryUtils.LogTiming(watch, StringTable.ReadString(17956) + Path.GetFileName(file_name_real_path));
            MediaLibraryUtils.StartTiming(watch);


            // Either source alone is enough: a file with readable tags but no decoder result, or
            // the reverse, still produces a track.
            if (meta_file != null || media_file_info != null)
            {
                // Get Information
                media_info.FileSize2 = source_stream.Length;
                PopulateTrack(media_info, file_name_real_path, meta_file, media_file_info, match_type);
                // Get Information, END

                media_info.BaseLocationId = 1;

                media_info.Location = CreateUniqueName(Path.GetExtension(file_name_real_path));

                // The stored path joins destinationFolder with the table prefix and the unique
                // Location, and any forward slash in that relative part becomes the platform
                // separator before joining.
                media_info.FilePath = Path.Combine(destinationFolder, (StringTable.ReadString(17961) + media_info.Location).Replace('/', Path.DirectorySeparatorChar));

                try
                {
                    // Thumbnail failures are logged and do not fail the import, since true is
                    // still returned with thumbnail left null.
                    thumbnail = ExtractThumbnail(meta_file, file_name_real_path, source_stream, media_info.MediaType);
                }
                catch (Exception e)
                {
                    Loger.WriteLine(string.Format(StringTable.ReadString(13988), e.StackTrace), LogLevel.Error);
                }

                MediaLibraryUtils.LogTiming(watch, StringTable.ReadString(18000));

                return true;
            }

            return false;

        }

        private Bitmap ExtractThumbnail(TagLib.File meta_file, string target_file_name, Stream source_stream, FileMediaKind media_kind)
        {

            Bitmap image = null;

            if (meta_file != null)
            {
                // Only the first embedded picture is used, and only when it holds bytes.
                if (meta_file.Tag.Pictures.Length > 0)
                {
                    IPicture pic = meta_file.Tag.Pictures[0];

                    byte[] picture_data = pic.Data.Data;

                    if (picture_data != null && picture_data.Length > 0)
                    {
                        using (MemoryStream ms = new MemoryStream(picture_data))
                        {
                            using (System.Drawing.Image tempImage = System.Drawing.Image.FromStream(ms))
                            {
                                // The decoded image is copied into a new Bitmap because an image
                                // loaded with Image.FromStream needs its stream kept open; the
                                // copy stays valid after the MemoryStream and tempImage are
                                // disposed. Errors in this block are outside the try below and
                                // propagate to the caller, where TryReadMetadata catches them.
                                image = new Bitmap(tempImage);
                            }
                        }
                    }
                }
            }

            IRemoteMediaInfo imedia_info = null;

            long pos = source_stream.Position;
            try
            {
                // The decoder is given the stream from its start; the saved position is restored
                // in the finally block whether or not this succeeds.
                source_stream.Position = 0;

                imedia_info = RemoteMediaInfoHelper.CreateInstance();

                // Not got thumbnail from Metadata
                if (image == null && media_kind == FileMediaKind.Video)
                {
                    double process_time = 0;

                    IMarshalBitmapData thumbnailData = imedia_info.GetThumbnail(target_file_name, new ComStreamSource(source_stream, target_file_name, false), 480, 240, DEC_MODEL.DEC_MODEL_FULL, ref process_time);

                    if (thumbnailData != null)
                    {
                        using (Bitmap thumbnail = MarshalBitmapData.ToBitmap(thumbnailData))
                        {
                            // The frame is copied into a new Bitmap before the temporary bitmap
                            // and the COM data are released, so the returned image does not depend
                            // on either.
                            image = new Bitmap(thumbnail);
                        }

                        COMHelper.DisposeComObject(thumbnailData);
                    }
                }
            }
            catch (Exception e)
            {
                Loger.WriteLine(string.Format(StringTable.ReadString(13933), e.StackTrace), LogLevel.Error);
            }
            finally
            {
                source_stream.Position = pos;

                COMHelper.DisposeComObject(imedia_info);
            }

            // Returns the embedded picture if one was found, else the video frame, else null; a
            // decoder failure still leaves an already decoded embedded picture in place.
            return image;
        }
        #endregion
    }
}
