/*
 * Wraps one track record as a fixed-layout byte header held in a NodeContainer, plus a
 * PropertyCollection of string properties built over the same container. Numeric, date and flag
 * accessors read and write the header in place at fixed byte offsets, in the byte order chosen at
 * construction. String accessors first map TrackPropertyKind to HohmKind through ConvertKind and
 * then go to the collection. Constructors either adopt a loaded node and check its children, or
 * allocate a zero-filled header and fill it in; each sets m_endian first, then m_data and
 * m_properties, before any accessor is used. The AlbumId and ArtistId setters and the artwork
 * members depend on m_library for lookups and file paths.
 */
using System;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Text;
using System.Resources;
using System.Collections.Generic;

namespace Syromex.iTunes
{
    /// <summary>
    /// A track of the iTunes library.
    /// </summary>
    public class Track : IItem
    {
        /// <summary>
        /// Holds the header bytes and the child property nodes; every fixed-offset accessor below
        /// works directly on m_data.Header, so the header must be long enough for the offset being
        /// used.
        /// </summary>
        private NodeContainer m_data;
        /// <summary>
        /// String-property view over m_data, built with the same endian; it is created right after
        /// m_data in each constructor because Name, Path and the other string accessors go through
        /// it.
        /// </summary>
        private PropertyCollection m_properties;
        /// <summary>
        /// Owning library, null until other internal code sets it; the AlbumId and ArtistId setters
        /// throw while it is null, and ArtworkFilePath reads its LibraryPersistentId and
        /// LibFilePath.
        /// </summary>
        internal iTunesLibrary m_library = null;

        /// <summary>
        /// Set to true only by Delete.
        /// </summary>
        private bool m_isDisposed = false;

        /// <summary>
        /// Adopts an existing node as this track: the node is converted to a NodeContainer checked
        /// against Constants.HohmSignatureString, then each child is passed to
        /// NodeHelper.AssetHohmType. m_properties is created before the loop because the message
        /// built for each child reads Id from the header and Name from the properties.
        /// </summary>
        internal Track(INode nodeHohm, Endian endian, int loadingPolicy)
            : this(endian)
        {
            m_data = iTunesLibrary.ConvertNodeContainer(nodeHohm, Constants.HohmSignatureString);

            m_properties = new PropertyCollection(m_data, endian);

            foreach (INode child in m_data.Children)
            {
                // The message is formatted for every child, whether or not the check on that child
                // fails.
                NodeHelper.AssetHohmType(string.Format(Constants.ErrMsg_UnknownChildNodeForLoadingPolicy, this.Id, this.Name),
                    child, endian);
            }
        }

        /// <summary>
        /// Byte order for every multi-byte header field and for the property collection; the Big
        /// initializer is overwritten by the private constructor, which the other three
        /// constructors chain to first.
        /// </summary>
        private Endian m_endian = Endian.Big;

        private Track(Endian endian)
        {
            m_endian = endian;
        }

        internal Track(int guid, ulong itemId, string name, Endian endian, string libPath, string itemPath,
            int mediaKind, int totalLength)
            : this(endian)
        {
            byte[] header = new byte[totalLength];
            m_data = new NodeContainer(Constants.HohmSignatureString, header);
            m_properties = new PropertyCollection(m_data, endian);

            Id = guid;
            Pid = itemId;

            this.MediaKind = mediaKind;

            Name = name;
            SetProperty(TrackPropertyKind.FeedURL, itemPath);
            SetProperty(TrackPropertyKind.Location, itemPath);

            // Written as 1; on a fresh all-zero header this field would otherwise read as not
            // visible.
            Visible = true;
        }

        /// <summary>
        /// Creates a track for a file over a zero-filled header of totalLength bytes. It fills the
        /// numeric fields, sets both dates to the current local time, and derives the four-byte
        /// Fucc field from the path's extension.
        /// </summary>
        internal Track(int guid, ulong itemId, string name, Endian endian, string path, int size,
            int totalTime, short bitrate, int sampleRate, short year, int mediaKind, int totalLength)
            : this(endian)
        {
            byte[] header = new byte[totalLength];
            m_data = new NodeContainer(Constants.HohmSignatureString, header);
            m_properties = new PropertyCollection(m_data, endian);

            Id = guid;

            this.MediaKind = mediaKind;

            Pid = itemId;

            Name = name;
            // The Path setter also writes Location through BuildLocation; a null or empty path
            // leaves both unset.
            Path = path;

            DateModified = DateTime.Now;
            DateAdded = DateTime.Now;
            Size = size;
            TotalTime = totalTime;
            Bitrate = bitrate;
            SampleRate = sampleRate;
            Year = year;

            Visible = true;

            // Example: "C:/music/song.mp3" gives ".mp3", which is trimmed and uppercased to "MP3",
            // giving "MP3 file". A path without an extension gives " file". A null path makes
            // GetExtension return null, so TrimStart throws, the empty catch swallows the
            // exception and fucc stays empty.
            string fucc = string.Empty;
            try
            {
                fucc = System.IO.Path.GetExtension(path).TrimStart('.').ToUpper() + " file";
            }
            catch { }

            Fucc = fucc;
        }

        /// <summary>
        /// Deletes the track.
        /// </summary>
        public void Delete()
        {
            // Only sets the m_isDisposed flag; the header and properties are not changed here.
            m_isDisposed = true;
        }

        /// <summary>
        /// Writes the data.
        /// </summary>
        /// <param name="srcOffset">The destination offset.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        public void WriteHeaderData(int srcOffset, byte[] buffer, int offset, int length)
        {
            // The MemoryStream writes straight into the existing header array and cannot grow, so
            // a srcOffset plus length beyond the header end throws NotSupportedException.
            using (MemoryStream ms = new MemoryStream(m_data.Header))
            {
                ms.Position = srcOffset;
                ms.Write(buffer, offset, length);
                // ToArray returns a copy of the same length, so m_data.Header now refers to a new
                // array. Code holding the old array still sees these bytes but not later writes.
                m_data.Header = ms.ToArray();
            }
        }

        /// <summary>
        /// Reads the data.
        /// </summary>
        /// <param name="srcOffset">The destination offset.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="length">The length.</param>
        public void ReadHeaderData(int srcOffset, byte[] buffer, int offset, int length)
        {
            using (MemoryStream ms = new MemoryStream(m_data.Header))
            {
                ms.Position = srcOffset;
                // Copies up to length bytes from header offset srcOffset into buffer at offset.
                // Near the end of the header fewer bytes are copied, and the rest of buffer keeps
                // its contents.
                ms.Read(buffer, offset, length);
            }
        }

        /// <summary>
        /// Gets the specified property.
        /// </summary>
        /// <param name="kind">The kind.</param>
        /// <returns></returns>
        public string GetProperty(TrackPropertyKind kind)
        {
            // The kind goes through ConvertKind, so any TrackPropertyKind it does not list throws
            // NotSupportedException before the collection is reached.
            return m_properties.GetStringValue(ConvertKind(kind));
        }

        public bool TryGetPropertys(TrackPropertyKind kind, out string value)
        {
            // ConvertKind runs before the lookup, so an unmapped kind throws instead of returning
            // false.
            return m_properties.TryGetStringValue(ConvertKind(kind), out value);
        }

        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <param name="kind">The kind.</param>
        /// <param name="value">The value.</param>
        public void SetProperty(TrackPropertyKind kind, string value)
        {
            // Same mapping as GetProperty; the Name, Album and other string properties below call
            // SafeSetStringValue the same way.
            m_properties.SafeSetStringValue(ConvertKind(kind), value);
        }

        public bool RemoveProperty(TrackPropertyKind kind)
        {
            // Removes only the mapped entry; removing Path leaves the Location entry that the Path
            // setter wrote alongside it.
            return m_properties.Remove(ConvertKind(kind));
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates the property collection only, not the header fields.
            return m_properties.GetEnumerator();
        }

        /// <summary>
        /// Translates a public property kind into the HohmKind key used by PropertyCollection. Most
        /// cases keep the same name; the exceptions are Name to MediaTitle, Show to Series and
        /// EpisodeId to Episode. A kind that is not listed falls out of the switch and throws
        /// NotSupportedException, so a new TrackPropertyKind value needs a case here before any
        /// accessor can use it.
        /// </summary>
        HohmKind ConvertKind(TrackPropertyKind kind)
        {
            switch (kind)
            {
                case TrackPropertyKind.Name:
                    return HohmKind.MediaTitle;
                case TrackPropertyKind.Album:
                    return HohmKind.Album;
                case TrackPropertyKind.Artist:
                    return HohmKind.Artist;
                case TrackPropertyKind.Genre:
                    return HohmKind.Genre;
                case TrackPropertyKind.Kind:
                    return HohmKind.Kind;
                case TrackPropertyKind.Comments:
                    return HohmKind.Comments;
                case TrackPropertyKind.Category:
                    return HohmKind.Category;
                case TrackPropertyKind.Location:
                    return HohmKind.Location;
                case TrackPropertyKind.Composer:
                    return HohmKind.Composer;
                case TrackPropertyKind.Path:
                    return HohmKind.Path;
                case TrackPropertyKind.Grouping:
                    return HohmKind.Grouping;
                case TrackPropertyKind.Description:
                    return HohmKind.Description;
                case TrackPropertyKind.DownloadURL:
                    return HohmKind.DownloadURL;
                case TrackPropertyKind.iTunesSummary:
                    return HohmKind.iTunesSummary;
                case TrackPropertyKind.iTunesPodcastKeywords:
                    return HohmKind.iTunesPodcastKeywords;
                case TrackPropertyKind.Show:
                    return HohmKind.Series;
                case TrackPropertyKind.EpisodeId:
                    return HohmKind.Episode;
                case TrackPropertyKind.AlbumArtist:
                    return HohmKind.AlbumArtist;
                case TrackPropertyKind.ContentRating:
                    return HohmKind.ContentRating;
                case TrackPropertyKind.AssetInfo:
                    return HohmKind.AssetInfo;
                case TrackPropertyKind.SortName:
                    return HohmKind.SortName;
                case TrackPropertyKind.SortAlbum:
                    return HohmKind.SortAlbum;
                case TrackPropertyKind.SortArtist:
                    return HohmKind.SortArtist;
                case TrackPropertyKind.SortAlbumArtist:
                    return HohmKind.SortAlbumArtist;
                case TrackPropertyKind.Copyright:
                    return HohmKind.Copyright;
                case TrackPropertyKind.VersionName:
                    return HohmKind.VersionName;
                case TrackPropertyKind.PackageName:
                    return HohmKind.PackageName;
                case TrackPropertyKind.SortComposer:
                    return HohmKind.SortComposer;
                case TrackPropertyKind.SortSeries:
                    return HohmKind.SortSeries;
                case TrackPropertyKind.FeedURL:
                    return HohmKind.FeedURL;
                case TrackPropertyKind.Flavor:
                    return HohmKind.Flavor;
                case TrackPropertyKind.CloudArtworkToken:
                    return HohmKind.CloudArtworkToken;
                case TrackPropertyKind.ReDownloadParams:
                    return HohmKind.ReDownloadParams;
                case TrackPropertyKind.Acount:
                    return HohmKind.Acount;
                case TrackPropertyKind.AlbumFeedURL:
                    return HohmKind.AlbumFeedURL;
                case TrackPropertyKind.PodcastUnknown1:
                    return HohmKind.PodcastUnknown1;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each accessor below reads or writes m_data.Header in place at a fixed byte offset:
        /// 32-bit and 16-bit values in m_endian order, single bytes as they are. ChildCount is the
        /// 32-bit value at offset 0, and its setter is private.
        /// </summary>
        public int ChildCount
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 0, m_endian); }
            private set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 0, value, m_endian); }
        }

        public int Id
        {
            // Id at offset 4 is the sole input to GetHashCode, and through it to Equals.
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 4, m_endian); }
            private set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 4, value, m_endian); }
        }

        public bool Visible
        {
            // Any positive value reads as visible, and zero or a negative value reads as hidden;
            // the setter writes 1 or 0.
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 8, m_endian) > 0; }
            private set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 8, value ? 1 : 0, m_endian); }
        }

        internal int Unknown0xC
        {
            // The 32-bit value at offset 12 (0xC).
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 12, m_endian); }
            private set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 12, value, m_endian); }
        }

        public string MacOSFileType
        {
            // Four ASCII bytes at offsets 16 to 19, returned without byte-order handling; there is
            // no setter.
            get { return Encoding.ASCII.GetString(m_data.Header, 16, 4); }
        }

        public DateTime DateModified
        {
            // Dates at offsets 20, 88, 108 and 272 use LibraryHelper's Local helpers, while
            // PurchasedDate and ReleaseDate at 144 and 148 use the Utc ones. Each date takes four
            // bytes, as the next field starting at 24 shows.
            get { return LibraryHelper.ReadDateTimeAsLocal(m_data.Header, 20, m_endian); }
            set { LibraryHelper.WriteDateTimeAsLocal(m_data.Header, 20, value, m_endian); }
        }

        public int Size
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 24, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 24, value, m_endian); }
        }

        public int TotalTime
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 28, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 28, value, m_endian); }
        }

        public int TrackNumber
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 32, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 32, value, m_endian); }
        }

        public int TrackCount
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 36, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 36, value, m_endian); }
        }

        internal short Unknown0x28
        {
            // Offsets 40, 42, 44 and 46 each hold a short, so this field, Year, Bitrate and
            // Unknown0x2E share the eight bytes from 40 to 47.
            get { return EndianAwareBinaryReader.ReadInt16(m_data.Header, 40, m_endian); }
            set { EndianAwareBinaryWriter.Write(m_data.Header, 40, value, m_endian); }
        }

        public short Year
        {
            get { return EndianAwareBinaryReader.ReadInt16(m_data.Header, 42, m_endian); }
            set { EndianAwareBinaryWriter.Write(m_data.Header, 42, value, m_endian); }
        }

        public short Bitrate
        {
            get { return EndianAwareBinaryReader.ReadInt16(m_data.Header, 44, m_endian); }
            set { EndianAwareBinaryWriter.Write(m_data.Header, 44, value, m_endian); }
        }

        internal short Unknown0x2E
        {
            get { return EndianAwareBinaryReader.ReadInt16(m_data.Header, 46, m_endian); }
            set { EndianAwareBinaryWriter.Write(m_data.Header, 46, value, m_endian); }
        }

        public int SampleRate
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 48, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 48, value, m_endian); }
        }

        public int Volume
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 52, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 52, value, m_endian); }
        }

        internal int Unknown0x38
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 56, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 56, value, m_endian); }
        }

        internal int Unknown0x3C
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 60, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 60, value, m_endian); }
        }

        public int PlayCountUser
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 64, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 64, value, m_endian); }
        }

        internal short Unknown0x44
        {
            get { return EndianAwareBinaryReader.ReadInt16(m_data.Header, 68, m_endian); }
            set { EndianAwareBinaryWriter.Write(m_data.Header, 68, value, m_endian); }
        }

        public bool IsCompilation
        {
            // The value is read as unsigned, so any nonzero value at offset 70 counts as a
            // compilation; the setter writes 1 or 0.
            get { return EndianAwareBinaryReader.ReadUInt16(m_data.Header, 70, m_endian) > 0; }
            set { EndianAwareBinaryWriter.Write(m_data.Header, 70, (ushort)(value ? 1 : 0), m_endian); }
        }

        internal int Unknown0x48
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 72, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 72, value, m_endian); }
        }

        internal int Unknown0x4C
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 76, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 76, value, m_endian); }
        }

        internal int Unknown0x50
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 80, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 80, value, m_endian); }
        }

        public int PlayCountRecent
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 84, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 84, value, m_endian); }
        }

        public DateTime LastPlayDate
        {
            get { return LibraryHelper.ReadDateTimeAsLocal(m_data.Header, 88, m_endian); }
            set { LibraryHelper.WriteDateTimeAsLocal(m_data.Header, 88, value, m_endian); }
        }

        public short DiscNumber
        {
            get { return EndianAwareBinaryReader.ReadInt16(m_data.Header, 92, m_endian); }
            set { EndianAwareBinaryWriter.Write(m_data.Header, 92, value, m_endian); }
        }

        public short DiscCount
        {
            get { return EndianAwareBinaryReader.ReadInt16(m_data.Header, 94, m_endian); }
            set { EndianAwareBinaryWriter.Write(m_data.Header, 94, value, m_endian); }
        }

        public byte Rating
        {
            // Rating is the single byte at 96, with no byte-order conversion; Unknown0x61 is the
            // byte right after it.
            get { return m_data.Header[96]; }
            set { m_data.Header[96] = value; }
        }

        internal byte Unknown0x61
        {
            get { return m_data.Header[97]; }
            set { m_data.Header[97] = value; }
        }

        internal short Unknown0x62
        {
            get { return EndianAwareBinaryReader.ReadInt16(m_data.Header, 98, m_endian); }
            set { EndianAwareBinaryWriter.Write(m_data.Header, 98, value, m_endian); }
        }

        internal int Unknown0x64
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 100, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 100, value, m_endian); }
        }

        internal int Unknown0x68
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 104, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 104, value, m_endian); }
        }

        public DateTime DateAdded
        {
            get { return LibraryHelper.ReadDateTimeAsLocal(m_data.Header, 108, m_endian); }
            set { LibraryHelper.WriteDateTimeAsLocal(m_data.Header, 108, value, m_endian); }
        }

        internal int Unknown0x70
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 112, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 112, value, m_endian); }
        }

        /// <summary>
        /// Pid formatted as 16 uppercase hex digits with leading zeros; for example, Pid 0x1A2B
        /// gives "0000000000001A2B". ArtworkFilePath uses it as part of the file name.
        /// </summary>
        public string PersistentID { get { return Pid.ToString("X16"); } }

        public ulong Pid
        {
            // The 64-bit value at offset 116, occupying header bytes 116 to 123.
            get { return EndianAwareBinaryReader.ReadUInt64(m_data.Header, 116, m_endian); }
            set { EndianAwareBinaryWriter.Write(m_data.Header, 116, value, m_endian); }
        }

        public ulong AlbumPersistentId
        {
            get
            {
                // Guards the 8-byte field at 300: len > 152 means the header is longer than 308
                // bytes. For a 620-byte header len is 464 and the value is read. For a 308-byte
                // header len is 152, so the getter returns 0 and the setter writes nothing.
                long len = m_data.Header.LongLength - 156;
                if (len > 152)
                {
                    return EndianAwareBinaryReader.ReadUInt64(m_data.Header, 300, m_endian);
                }
                return 0;
            }
            set
            {
                long len = m_data.Header.LongLength - 156;
                if (len > 152)
                {
                    EndianAwareBinaryWriter.Write(m_data.Header, 300, value, m_endian);
                }
            }
        }

        public string Fucc
        {
            get
            {
                // The four bytes at 128 are read as an int in m_endian order and turned back into
                // bytes with Util.ToBytes before ASCII decoding, so the text depends on both
                // conversions using the same byte order.
                int value = EndianAwareBinaryReader.ReadInt32(m_data.Header, 128, m_endian);
                return Encoding.ASCII.GetString(Util.ToBytes(value));
            }
            private set
            {
                // Called only from the file constructor; Util.ToInt32 packs the ASCII bytes of the
                // text into an int, which is stored at 128 in m_endian order.
                byte[] bytes = Encoding.ASCII.GetBytes(value);
                int val = Util.ToInt32(bytes, 0);
                EndianAwareBinaryWriter.WriteInt(m_data.Header, 128, val, m_endian);
            }
        }

        internal int Unknown0x84
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 132, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 132, value, m_endian); }
        }

        internal int Unknown0x88
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 136, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 136, value, m_endian); }
        }

        internal int Unknown0x8C
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 140, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 140, value, m_endian); }
        }

        public DateTime PurchasedDate
        {
            get { return LibraryHelper.ReadDateTimeAsUtc(m_data.Header, 144, m_endian); }
            set { LibraryHelper.WriteDateTimeAsUtc(m_data.Header, 144, value, m_endian); }
        }

        public DateTime ReleaseDate
        {
            get { return LibraryHelper.ReadDateTimeAsUtc(m_data.Header, 148, m_endian); }
            set { LibraryHelper.WriteDateTimeAsUtc(m_data.Header, 148, value, m_endian); }
        }

        public ushort BPM
        {
            get { return EndianAwareBinaryReader.ReadUInt16(m_data.Header, 152, m_endian); }
            set { EndianAwareBinaryWriter.Write(m_data.Header, 152, value, m_endian); }
        }

        public string Unknown0xA6
        {
            // Raw bytes 154 to 203 exposed as a hex string; the setter goes through WriteData,
            // which rejects text that does not decode to exactly 50 bytes.
            get { return ReadData(154, 50); }
            set { WriteData(154, 50, value); }
        }

        public int SkipCountUser
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 204, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 204, value, m_endian); }
        }

        public int AlbumId
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 208, m_endian); }
            set
            {
                // The id is written before the library checks, so the header holds the new value
                // even when one of the exceptions below is thrown.
                EndianAwareBinaryWriter.WriteInt(m_data.Header, 208, value, m_endian);

                if (m_library == null)
                {
                    throw new InvalidOperationException("It's necessary to load a valid library to get data related to album");
                }

                // On success, the album's Name becomes Album, its Artist2 becomes Artist and its
                // Artist becomes AlbumArtist. This is the only way AlbumArtist is set, because its
                // setter is private.
                Album album = m_library.Albums.Find(value);
                if (album == null)
                {
                    throw new InvalidOperationException("This track might be assgined to incorrect album");
                }

                this.Album = album.Name;
                this.Artist = album.Artist2;
                this.AlbumArtist = album.Artist;
            }
        }

        public string Unknown0xE0
        {
            // Raw bytes 212 to 255 as hex; a write must decode to exactly 44 bytes.
            get { return ReadData(212, 44); }
            set { WriteData(212, 44, value); }
        }

        public int EpisodeNumber
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 256, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 256, value, m_endian); }
        }

        public int Season
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 260, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 260, value, m_endian); }
        }

        internal int Unknown0x104
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 264, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 264, value, m_endian); }
        }

        public int SkipCountRecent
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 268, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 268, value, m_endian); }
        }

        public DateTime LastSkipDate
        {
            get { return LibraryHelper.ReadDateTimeAsLocal(m_data.Header, 272, m_endian); }
            set { LibraryHelper.WriteDateTimeAsLocal(m_data.Header, 272, value, m_endian); }
        }

        public string Unknown0x120
        {
            // Raw bytes 276 to 467 as hex; WriteData needs exactly 192 bytes.
            get { return ReadData(276, 192); }
            set { WriteData(276, 192, value); }
        }

        public int ArtistId
        {
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 468, m_endian); }
            set
            {
                // Same order as AlbumId: the header is written first, then the id is looked up in
                // m_library.Artists, and only Artist is copied, from the found artist's Name.
                EndianAwareBinaryWriter.WriteInt(m_data.Header, 468, value, m_endian);

                if (m_library == null)
                {
                    throw new InvalidOperationException("It's necessary to load a valid library to get data related to album");
                }

                Artist artist = m_library.Artists.Find(value);
                if (artist == null)
                {
                    throw new InvalidOperationException("This track might be assgined to incorrect album");
                }

                this.Artist = artist.Name;
            }
        }

        public string Unknown0x1E4
        {
            // Raw bytes 472 to 615 as hex; a write must decode to exactly 144 bytes.
            get { return ReadData(472, 144); }
            set { WriteData(472, 144, value); }
        }

        public int MediaKind
        {
            // Last fixed field, at bytes 616 to 619; a header shorter than 620 bytes cannot hold
            // it.
            get { return EndianAwareBinaryReader.ReadInt32(m_data.Header, 616, m_endian); }
            set { EndianAwareBinaryWriter.WriteInt(m_data.Header, 616, value, m_endian); }
        }

        public string Tail
        {
            // Every byte from 620 to the end of the header; for a 620-byte header it is empty. The
            // setter must supply exactly Length - 620 bytes, so it cannot change the header
            // length.
            get { return ReadData(620, m_data.Header.Length - 620); }
            set { WriteData(620, m_data.Header.Length - 620, value); }
        }

        public int HeaderLength
        {
            get { return m_data.Header.Length; }
        }

        private string ReadData(int srcOffset, int length)
        {
            // Returns what Util.BytesToHexString makes of length bytes starting at srcOffset;
            // pairs with WriteData for the hex-typed Unknown and Tail properties.
            return Util.BytesToHexString(m_data.Header, srcOffset, length);
        }

        private void WriteData(int srcOffset, int length, string data)
        {
            // The decoded bytes must match length exactly, or InvalidOperationException is thrown
            // before anything is copied. On success the bytes overwrite the header in place, so
            // the header is never resized here.
            byte[] buffer = Util.StringToHexBytes(data);
            if (buffer.Length != length)
            {
                throw new InvalidOperationException();
            }
            Array.Copy(buffer, 0, m_data.Header, srcOffset, length);
        }

        private byte HexCharToByte(char highPart, char lowPart)
        {
            // Shifts the high nibble left by four and ORs in the low nibble: 'A' and '5' give 10
            // << 4 | 5 = 165, which is 0xA5.
            return (byte)((HexCharToByte(highPart) << 4) | HexCharToByte(lowPart));
        }

        private static byte HexCharToByte(char c)
        {
            // Digits map to 0 to 9 through c - '0'. Anything above '9' uses c + 10 - 'A', so 'A'
            // to 'F' give 10 to 15, and only uppercase letters land in that range.
            if (c <= '9')
            {
                return (byte)(c - '0');
            }
            return (byte)(c + 10 - 'A');
        }

        public string Name
        {
            // Stored under HohmKind.MediaTitle, through ConvertKind.
            get { return m_properties.GetStringValue(ConvertKind(TrackPropertyKind.Name)); }
            set { m_properties.SafeSetStringValue(ConvertKind(TrackPropertyKind.Name), value); }
        }

        public string Album
        {
            get { return m_properties.GetStringValue(ConvertKind(TrackPropertyKind.Album)); }
            set { m_properties.SafeSetStringValue(ConvertKind(TrackPropertyKind.Album), value); }
        }

        public string Artist
        {
            get { return m_properties.GetStringValue(ConvertKind(TrackPropertyKind.Artist)); }
            set { m_properties.SafeSetStringValue(ConvertKind(TrackPropertyKind.Artist), value); }
        }

        public string AlbumArtist
        {
            get { return m_properties.GetStringValue(ConvertKind(TrackPropertyKind.AlbumArtist)); }
            // The setter is private; AlbumArtist is filled in only from the album found by the
            // AlbumId setter.
            private set { m_properties.SafeSetStringValue(ConvertKind(TrackPropertyKind.AlbumArtist), value); }
        }

        public string Genre
        {
            get { return m_properties.GetStringValue(ConvertKind(TrackPropertyKind.Genre)); }
            set { m_properties.SafeSetStringValue(ConvertKind(TrackPropertyKind.Genre), value); }
        }

        public string Path
        {
            get { return m_properties.GetStringValue(ConvertKind(TrackPropertyKind.Path)); }
            set
            {
                // Null or empty values are ignored, leaving Path and Location unchanged; otherwise
                // Location is rebuilt from the new path so the two stay in step.
                if (!String.IsNullOrEmpty(value))
                {
                    m_properties.SafeSetStringValue(ConvertKind(TrackPropertyKind.Path), value);
                    m_properties.SafeSetStringValue(ConvertKind(TrackPropertyKind.Location), BuildLocation(value));
                }
            }
        }

        public string Composer
        {
            get { return m_properties.GetStringValue(ConvertKind(TrackPropertyKind.Composer)); }
            set { m_properties.SafeSetStringValue(ConvertKind(TrackPropertyKind.Composer), value); }
        }

        public string Show
        {
            // Show is stored under HohmKind.Series, and EpisodeId below under HohmKind.Episode.
            get { return m_properties.GetStringValue(ConvertKind(TrackPropertyKind.Show)); }
            set { m_properties.SafeSetStringValue(ConvertKind(TrackPropertyKind.Show), value); }
        }

        public string Grouping
        {
            get { return m_properties.GetStringValue(ConvertKind(TrackPropertyKind.Grouping)); }
            set { m_properties.SafeSetStringValue(ConvertKind(TrackPropertyKind.Grouping), value); }
        }

        public string EpisodeId
        {
            get { return m_properties.GetStringValue(ConvertKind(TrackPropertyKind.EpisodeId)); }
            set { m_properties.SafeSetStringValue(ConvertKind(TrackPropertyKind.EpisodeId), value); }
        }

        public static string BuildLocation(string path)
        {
            string location;
            string fileLocationPrefix = @"file://localhost";
            if (path.Trim().StartsWith("/"))
            {
                location = fileLocationPrefix + path;
            }
            else
            {
                location = fileLocationPrefix + "/" + path;
            }
            return location;
        }

        public INode Data
        {
            // Returns the live container; changes made through it, including to Header, are seen
            // by every accessor here.
            get { return m_data; }
        }

        public PropertyCollection Properties
        {
            // The same collection the string accessors use, not a copy.
            get { return m_properties; }
        }

        /// <summary>
        /// Builds &lt;library file directory&gt;/Album Artwork/Small/&lt;library persistent
        /// id&gt;/&lt;three nibble folders&gt;/&lt;library persistent
        /// id&gt;_&lt;PersistentID&gt;.ipa, joined with '/' on any platform. Returns an empty
        /// string when the library has no persistent id.
        /// </summary>
        public string ArtworkFilePath
        {
            get
            {
                string libPersistentId = m_library.LibraryPersistentId;
                if (string.IsNullOrEmpty(libPersistentId))
                {
                    return string.Empty;
                }
                if (string.IsNullOrEmpty(this.PersistentID))
                {
                    return string.Empty;
                }

                StringBuilder sb = new StringBuilder();

                FileInfo fileInfo = new FileInfo(m_library.LibFilePath);
                sb.Append(fileInfo.Directory)
                    .Append('/').Append("Album Artwork")
                    .Append('/').Append("Small")
                    .Append('/');

                // BitConverter gives Pid in machine byte order, and the array is reversed when
                // m_endian is Big, so the nibbles naming the folders depend on both. Where
                // BitConverter.IsLittleEndian is true and Pid is 0x1234567890ABCDEF, Little keeps
                // byte 7 = 0x12 and byte 6 = 0x34, giving folders 0x02/0x01/0x04. Big gives byte 7
                // = 0xEF and byte 6 = 0xCD, giving 0x0F/0x0E/0x0D.
                byte[] itemIdBytes = BitConverter.GetBytes(Pid);
                if (m_endian == Endian.Big)
                {
                    Array.Reverse(itemIdBytes);
                }

                sb.Append(libPersistentId)
                    .Append('/')
                    .Append(string.Format("0x{0:X2}", itemIdBytes[7] & 0xf))
                    .Append('/').Append(string.Format("0x{0:X2}", (itemIdBytes[7] >> 4) & 0xf))
                    .Append('/').Append(string.Format("0x{0:X2}", itemIdBytes[6] & 0xf))
                    .Append('/').Append(libPersistentId).Append('_').Append(PersistentID).Append(".ipa");

                return sb.ToString();
            }
        }

        public bool HasArtwork
        {
            // File.Exists returns false for an empty path, so a library without a persistent id
            // reports no artwork.
            get { return File.Exists(this.ArtworkFilePath); }
        }

        public List<byte[]> Artworks
        {
            get
            {
                // Reads the artwork file as a run of blocks, big-endian regardless of m_endian,
                // and returns the payload of each block whose signature equals
                // Constants.DataSignatureString. Any exception, including the validation failures
                // below, is written to Trace, and the blocks collected so far are returned. A
                // missing or damaged file therefore gives an empty or partial list, not an error.
                List<byte[]> artworks = new List<byte[]>();
                try
                {
                    string path = this.ArtworkFilePath;
                    if (File.Exists(path) == false)
                    {
                        return artworks;
                    }

                    using (FileStream fs = File.OpenRead(path))
                    {
                        using (EndianAwareBinaryReader reader = new EndianAwareBinaryReader(fs, Endian.Big))
                        {
                            // rest counts the bytes not yet consumed; each pass consumes exactly
                            // blockLength, which the range check keeps within what remains.
                            long rest = fs.Length;
                            while (rest > 0)
                            {
                                int blockLength = reader.ReadInt32();
                                // A block's length includes its length field and signature, so it
                                // is at least 8, and it may not run past the end of the file.
                                if (blockLength < 8 || blockLength > rest)
                                {
                                    throw new InvalidDataException(string.Format("Invalid artwork block length: {0}", blockLength));
                                }
                                string signature = Util.ReadSignature(reader);
                                if (signature == Constants.DataSignatureString)
                                {
                                    // offsetLength is measured from the block start, and 12 bytes
                                    // (length, signature, offset) are already read, so the seek
                                    // skips offsetLength - 12. Example: blockLength 1000 and
                                    // offsetLength 32 skip 20 bytes and read a 968-byte payload.
                                    int offsetLength = reader.ReadInt32();
                                    if (offsetLength < 12 || offsetLength > blockLength)
                                    {
                                        throw new InvalidDataException(string.Format("Invalid artwork data offset: {0}", offsetLength));
                                    }
                                    reader.BaseStream.Seek(offsetLength - 12, SeekOrigin.Current);
                                    byte[] bytes = new byte[blockLength - offsetLength];
                                    reader.Read(bytes, 0, bytes.Length);
                                    artworks.Add(bytes);
                                }
                                else
                                {
                                    // Other blocks are skipped whole: blockLength minus the 8
                                    // bytes already read.
                                    long seek2 = reader.BaseStream.Seek(blockLength - 8, SeekOrigin.Current);
                                }
                                rest -= blockLength;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(string.Format("Cannot get artworks: {0}", ex));
                }
                return artworks;
            }
        }

        /// <summary>
        /// Two tracks are equal when their hash codes match, and GetHashCode takes those from Id
        /// alone; null or non-Track arguments are unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Track track = obj as Track;
            if (track != null)
            {
                if (track.GetHashCode() == this.GetHashCode())
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // int.GetHashCode returns the value itself, so the hash is the Id at header offset 4.
            // Rewriting those bytes, for example through WriteHeaderData, changes the hash of a
            // track that is already in a hashed collection.
            return this.Id.GetHashCode();
        }
    }
}
