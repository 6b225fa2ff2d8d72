/*
 * Builds a MediaItem's metadata from a file path, optional TagLib tag data and optional media
 * stream info, then derives its TrackKind from the AccessFlags value and the detected media type.
 * PopulateTrack first sets defaults from the file name and overwrites them with tag values. It
 * then fills blank sort and display fields from related ones, and finally lets stream info
 * override duration, sample rate and media type. JoinNames flattens the tag's name arrays for it.
 * CreateUniqueName and RandomLetters produce random names and record them in the shared
 * knownLocations collection so later calls avoid repeats, and DetectFormatCode maps a device's
 * product type to a small integer code.
 */
using System;
using System.IO;

using Syromex.Multimedia;
using IPicture = TagLib.IPicture;
using MediaTypes = TagLib.MediaTypes;
using TagTypes = TagLib.TagTypes;

namespace App.Media
{
	using System.Drawing;
	using System.Data.SQLite;
	using System.ComponentModel;

	internal partial class MediaLibrary
	{		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="info"></param>
		/// <param name="path"></param>
		/// <param name="tagFile"></param>		
		/// <param name="mediaInfo"></param>
		/// <param name="format"></param>
		private void PopulateTrack(MediaItem info, string path, TagLib.File tagFile, IMediaFileInfo mediaInfo, AccessFlags format)
		{						
			// Defaults come from the file name, so the item has a name and sort name even when
			// tagFile is null; for example "a/Song.mp3" gives Name and SortName "Song".
			info.Format = format;
			info.Name = Path.GetFileNameWithoutExtension(path);
			info.SortName = info.Name;
			// Only Create and Execute seed Album and its sort field from the name here; with tag
			// data these are overwritten at once and restored further down only if the tag leaves
			// both blank.
			if ((format == AccessFlags.Create) || (format == AccessFlags.Execute))
			{
				info.Album = info.Name;
				info.SortArtistName = info.Album;
			}

			// Audio is the result when neither tag data nor stream info is supplied; tag data
			// rebuilds it below.
			info.MediaType = FileMediaKind.Audio;

			if (tagFile != null)
			{
				info.Bitrate = tagFile.Properties.AudioBitrate;
				info.SampleRate = tagFile.Properties.AudioSampleRate;

				// Tag album values replace the file-name defaults unconditionally, even when
				// blank; the fallback block further down repairs them.
				info.Album = tagFile.Tag.Album;
				info.SortArtistName = tagFile.Tag.AlbumSort;
				// A blank tag title keeps the file-name Name and SortName; a title without a sort
				// title makes SortName equal the title.
				if (!string.IsNullOrEmpty(tagFile.Tag.Title))
				{
					info.Name = tagFile.Tag.Title;
					string tempSortName = tagFile.Tag.TitleSort;
					if (!string.IsNullOrEmpty(tempSortName))
						info.SortName = tempSortName;
					else
						info.SortName = info.Name;
				}
				
				info.AlbumArtist = JoinNames(tagFile.Tag.AlbumArtists);
				info.SortName2 = JoinNames(tagFile.Tag.AlbumArtistsSort);
				info.Artist = JoinNames(tagFile.Tag.Performers);
				info.SortAlbumName = JoinNames(tagFile.Tag.PerformersSort);

				// Outside Share, blank sort fields borrow from their display fields, and the
				// Virtual fields use whichever of artist and album artist is present; when both
				// are blank the Virtual artist fields are left untouched.
				if (format != AccessFlags.Share)
				{
					if (string.IsNullOrEmpty(info.SortAlbumName))
					{
						if (!string.IsNullOrEmpty(info.Artist))
							info.SortAlbumName = info.Artist;
					}

					if (string.IsNullOrEmpty(info.SortName2))
					{
						if (!string.IsNullOrEmpty(info.AlbumArtist))
							info.SortName2 = info.AlbumArtist;
					}

					if (string.IsNullOrEmpty(info.AlbumArtist))
					{
						if (!string.IsNullOrEmpty(info.Artist))
						{
							info.VirtualAlbumArtist = info.Artist;
							info.VirtualArtist = info.Artist;
						}
					}
					else if (string.IsNullOrEmpty(info.Artist))
					{
						if (!string.IsNullOrEmpty(info.AlbumArtist))
						{
							info.VirtualArtist = info.AlbumArtist;
							info.VirtualAlbumArtist = info.AlbumArtist;
						}
					}
					else if (!string.IsNullOrEmpty(info.AlbumArtist))
					{
						if (!string.IsNullOrEmpty(info.Artist))
						{
							info.VirtualAlbumArtist = info.AlbumArtist;
							info.VirtualArtist = info.Artist;
						}
					}

					// The Virtual sort artist prefers the performers' sort names held in
					// SortAlbumName and falls back to VirtualArtist, which may still be unset.
					if (!string.IsNullOrEmpty(info.SortAlbumName))
						info.VirtualSortArtist = info.SortAlbumName;
					else
						info.VirtualSortArtist = info.VirtualArtist;

					if (!string.IsNullOrEmpty(info.SortName2))
						info.VirtualSortAlbumArtist = info.SortName2;
					else
						info.VirtualSortAlbumArtist = info.VirtualAlbumArtist;
				}
				else
				{
					// Share falls back to the track Name for a blank Artist, then fills every
					// Virtual field from the real values or from Artist.
					if(string.IsNullOrEmpty(info.Artist))
						info.Artist = info.Name;

					if(string.IsNullOrEmpty(info.SortAlbumName))
						info.SortAlbumName = info.Artist;

					info.VirtualArtist = info.Artist;
					info.VirtualSortArtist = info.SortAlbumName;
					if (string.IsNullOrEmpty(info.AlbumArtist))
						info.VirtualAlbumArtist = info.Artist;
					else
						info.VirtualAlbumArtist = info.AlbumArtist;

					if (string.IsNullOrEmpty(info.SortName2))
					{
						// SortName2 copies AlbumArtist even when that is blank, while the Virtual
						// sort value comes from VirtualAlbumArtist, which is blank only if Artist
						// is.
						info.SortName2 = info.AlbumArtist;
						info.VirtualSortAlbumArtist = info.VirtualAlbumArtist;
					}
					else
						info.VirtualSortAlbumArtist = info.SortName2;
				}

				info.Grouping2 = tagFile.Tag.Comment;
				// Rating is reset to zero and DateAdded is stamped with the local time on every
				// call that has tag data.
				info.Rating = 0;
				info.Composer = tagFile.Tag.FirstComposer;
				info.SortComposerName = tagFile.Tag.FirstComposerSort;
				if (!string.IsNullOrEmpty(info.Composer))
				{
					if (string.IsNullOrEmpty(info.SortComposerName))
						info.SortComposerName = info.Composer;
				}

				info.DateAdded = DateTime.Now;
				info.Description = tagFile.Properties.Description;

				// Gain receives the tag-reported duration in milliseconds; stream info below
				// replaces it with its own length multiplied by 1000.
				info.Gain = tagFile.Properties.Duration.TotalMilliseconds;

				// Album and its sort field fill each other when one is blank; if both are blank,
				// only Create and Execute fall back to the track name again.
				if (!string.IsNullOrEmpty(info.Album))
				{
					if (string.IsNullOrEmpty(info.SortArtistName))
						info.SortArtistName = info.Album;
				}
				else if (!string.IsNullOrEmpty(info.SortArtistName))
				{
					info.Album = info.SortArtistName;
				}
				else if ((format == AccessFlags.Create) || (format == AccessFlags.Execute))
				{
					info.Album = info.Name;
					info.SortArtistName = info.Album;
				}

				// The unsigned tag counts are cast to int; a tag without disc, track or year data
				// yields 0.
				info.DiscCount = (int)tagFile.Tag.DiscCount;
				info.DiscNumber = (int)tagFile.Tag.Disc;

				info.Genre = tagFile.Tag.FirstGenre;
				info.Grouping = tagFile.Tag.Grouping;
				info.TrackCount = (int)tagFile.Tag.TrackCount;
				info.TrackNumber = (int)tagFile.Tag.Track;
				info.Year = (int)tagFile.Tag.Year;
                // MediaType is rebuilt from the tag's media type flags, so a file reporting both
                // audio and video gets both bits, and one reporting neither stays None.
                info.MediaType = FileMediaKind.None;
                
				if ((tagFile.Properties.MediaTypes & MediaTypes.Video) == MediaTypes.Video)
				{
                    info.MediaType |= FileMediaKind.Video;
				}

                if ((tagFile.Properties.MediaTypes & MediaTypes.Audio) == MediaTypes.Audio)
				{
                    info.MediaType |= FileMediaKind.Audio;
				}

				// The Apple tag is tried first and Id3v2 only if it is absent; with neither, the
				// show name and the two dates are not set.
				MetaTag tag = tagFile.GetTag(TagTypes.Apple);
				if (tag == null)
				{
					tag = tagFile.GetTag(TagTypes.Id3v2);
				}

				if (tag != null)
				{
					info.ShowName = tag.FeedUrl;
					info.ReleasedDate = tag.ReleaseDate;
					info.PurchasedDate = tag.PurchaseDate;
				}
			}

			// Stream info is applied after the tag, so it wins: MediaType resets to Audio, and a
			// video stream in the first program switches it to Video and supplies the frame size.
			if (mediaInfo != null)
			{
				info.MediaType = FileMediaKind.Audio;
				// With no programs only MediaType changes; Gain and SampleRate keep the tag
				// values.
				if (mediaInfo.Programs.Count > 0)
				{
					info.Gain = mediaInfo.Length * 1000.0;
					IMediaProgramInfo program = mediaInfo.Programs[0];
					if (program != null)
					{
						if (program.AudioStreams != null)
						{
							if (program.AudioStreams.Count > 0)
							{
								IMediaAudioInfo audio = program.AudioStreams[0];
								if (audio != null)
								{
									info.SampleRate = audio.SampleRate;
								}
							}
						}

						if (program.VideoStreams != null)
						{
							if (program.VideoStreams.Count > 0)
							{
								IMediaVideoInfo video = program.VideoStreams[0];
								if (video != null)
								{
									info.ArtworkSize2 = new Size(video.Width, video.Height);
									info.VideWidth = video.Width;
									info.VideoHeight = video.Height;

									info.MediaType = FileMediaKind.Video;
								}
							}
						}
					}
				}
			}

            // Only an exact Video value counts, so a combined Audio|Video value from the tag flags
            // leaves IsMovie false, as does the Modify format.
            if (info.MediaType == FileMediaKind.Video && format != AccessFlags.Modify)
            {
                info.IsMovie = true;
            }
            else
            {
                info.IsMovie = false;
            }

            // ResolveContentKind throws ArgumentException for combinations it does not map, so
            // this call can fail after every other field is already filled.
            info.Kind = ResolveContentKind(format, info.MediaType);
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="format"></param>
        /// <param name="kind"></param>
        /// <returns></returns>
        private TrackKind ResolveContentKind(AccessFlags format, FileMediaKind kind)
        {
            // Each format accepts only certain media kinds; cases that break fall through to the
            // final throw, for example Read with Video, or Delete with None.
            switch (format)
            {
                case AccessFlags.Read:
                    if (kind == FileMediaKind.Audio) return TrackKind.Audio;
                    break;
                // Execute and Create accept any media kind and choose only by whether it is
                // exactly Video.
                case AccessFlags.Execute:
                    if (kind == FileMediaKind.Video) return TrackKind.Ringtone;
                    return TrackKind.Podcast;
                case AccessFlags.Create:
                    if (kind == FileMediaKind.Video) return TrackKind.MusicVideo;
                    return TrackKind.Rental;
                case AccessFlags.Delete:
                    if (kind == FileMediaKind.Audio) return TrackKind.Book;
                    break;
                // Write, Admin and Share ignore the media kind entirely.
                case AccessFlags.Write:
                case AccessFlags.Admin:
                    return TrackKind.Video;
                case AccessFlags.Modify:
                    if (kind == FileMediaKind.Video) return TrackKind.Movie;
                    break;
                case AccessFlags.Share:
                    return TrackKind.TvShow;
                default:
                    // Format values outside the listed cases throw, with a message built from a
                    // string-table entry and the media kind.
                    throw new ArgumentException(StringTable.ReadString(18005) + kind);
            }
            throw new ArgumentException(format.ToString() + kind.ToString());
        }

        /// <summary>
        /// 获取多个数据数组为一个字符串
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        private string JoinNames(string[] property)
        {
            // Null and empty arrays give null, but an array holding only blank entries gives an
            // empty string.
            if (property == null) return null;
            if (property.Length == 0) return null;
            string finalValue = string.Empty;
            for (int i = 0; i < property.Length; i++)
            {
                // Blank entries are skipped and the separator read from the string table goes only
                // between non-blank names. For {"A", "", "B"}, "A" is taken alone because its
                // neighbour is blank and "B" is appended after a new separator; {"A", "B"} appends
                // the separator after "A" and then "B" directly, so both give A, separator, B.
                if (string.IsNullOrEmpty(property[i])) continue;
                if (i + 1 < property.Length)
                {
                    if (!string.IsNullOrEmpty(property[i + 1]))
                    {
                        finalValue = finalValue + property[i] + StringTable.ReadString(2256);
                        continue;
                    }
                }
                if (string.IsNullOrEmpty(finalValue))
                {
                    finalValue = finalValue + property[i];
                    continue;
                }
                // This check avoids a doubled separator when the previous step already appended
                // one.
                if (finalValue.EndsWith(StringTable.ReadString(2256)))
                {
                    finalValue += property[i];
                }
                else
                {
                    finalValue = finalValue + StringTable.ReadString(2256) + property[i];
                }
            }
            return finalValue;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="suffix"></param>
        /// <returns></returns>
        private string CreateUniqueName(string suffix)
        {
            bool exists = true;
            string uniqueName = string.Empty;
            // Each attempt joins two random digits formatted by a string-table pattern, the
            // separator, four random letters and the suffix, retrying until knownLocations lacks
            // the result.
            while (exists)
            {
                Guid guid = Guid.NewGuid();
                // Seeding from a fresh GUID's hash keeps Random instances created in quick
                // succession from repeating the same sequence.
                Random random = new Random(guid.GetHashCode());
                string folderPart = string.Format(StringTable.ReadString(18072), random.Next(0, 10), random.Next(0, 10));
                string filePart = RandomLetters() + suffix;
                uniqueName = folderPart + StringTable.ReadString(2256) + filePart;
                exists = knownLocations.Contains(uniqueName);
            }
            // Recording the name reserves it, so later calls skip it while it stays in
            // knownLocations.
            knownLocations.Add(uniqueName);
            return uniqueName;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        private string RandomLetters()
        {
            string letters = string.Empty;
            Random random = new Random(Guid.NewGuid().GetHashCode());
            // Four letters from 26 give 456,976 combinations, times 100 for the two digits of the
            // folder part.
            for (int i = 0; i < 4; i++)
            {
                int iName = random.Next(65, 91); // 取ASCII = 65 到 90的 26个字母
                letters += ((char)iName).ToString();
            }
            return letters;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private int DetectFormatCode(IosDeviceBackup device)
        {
            // ProductType is lower-cased before each check, so a table string with upper-case
            // letters can never match; the first match in this order wins, and a null ProductType
            // throws NullReferenceException.
            if (device.ProductType.ToLower().Contains(StringTable.ReadString(924)))
            {
                return 1;
            }
            if (device.ProductType.ToLower().Contains(StringTable.ReadString(935)))
            {
                return 2;
            }
            if (device.ProductType.ToLower().Contains(StringTable.ReadString(946)))
            {
                return 3;
            }
            // A product type matching none of the three entries throws ArgumentException rather
            // than returning a default code.
            throw new ArgumentException(StringTable.ReadString(18087));
        }
    }
}
