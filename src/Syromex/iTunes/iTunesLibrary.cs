/*
 * Loads a binary media library: it reads an outer big-endian node container, decrypts and inflates
 * the payload held in that container's first child, parses the payload into nodes, and turns the
 * nodes into collections of playlists, tracks, albums and artists plus a settings block.
 * FromStream parses the outer container and calls the private constructor; the constructor runs
 * InitTopInfo, which does all decoding and classification, and FromStream then reads the
 * persistent id. Save runs the same path in reverse. It first renumbers the Order values of string
 * properties, then serializes the inner nodes, deflates them, encrypts the same prefix, replaces
 * the first child's data and writes the outer container. The outer header supplies the version,
 * the byte order of its own fields and the encrypted length.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using Syromex.iTunes.Properties;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System.Diagnostics;
using System.Collections;
using System.Globalization;

namespace Syromex.iTunes
{
	public class iTunesLibrary
	{
		#region Fields
		private const int FOLDER_LIST_OFFSET_INDEX_100 = 660;
		private const int TRACK_LIST_OFFSET_INDEX_100 = 736;
		private const int HDR_FILE_DATA_LENGTH_INDEX = 3420;
		/// <summary>
		/// Byte offset in the outer header of the encrypted-prefix length that EncryptedDataLength
		/// reads and writes.
		/// </summary>
		private const int TOP_LEVEL_OFFSET_INDEX = 80;
		private const int LIBRARY_ALL_DATA_OFFSET_INDEX = 88;

		private NodeContainer nodeContainer;
		/// <summary>
		/// Byte order of the decoded payload, chosen by its first four bytes; every inner reader,
		/// writer and collection uses it.
		/// </summary>
		private Endian fileEndian;
		/// <summary>
		/// Byte order of fields inside the outer header (persistent id, encrypted length), chosen
		/// by the outer signature.
		/// </summary>
		private Endian nodeEndian;
		public string LibFilePath;

		/// <summary>
		/// Its ASCII bytes are the AES key for both Decrypt and EnCrypt, so loading and saving must
		/// use the same value.
		/// </summary>
		private const string HDR_AES_KEY = "BHUILuilfghuila3";

		/// <summary>
		/// Payload after decryption and inflation, as it was at load time; Save does not update it.
		/// </summary>
		private byte[] fileData;

		private Settings settings;
		private PlaylistCollection playlists;
		private TrackCollection tracks;
		private AlbumCollection albums;
		private ArtistCollection artists;

		/// <summary>
		/// Static, so every instance shares the reader from the most recent FromStream call, and
		/// Close on any instance closes that reader.
		/// </summary>
		private static EndianAwareBinaryReader binStream;
		/// <summary>
		/// Sixteen lowercase hex digits set by ParseiTunesLibrary; stays null if that parse fails.
		/// </summary>
		public string LibraryPersistentId;
		#endregion

		#region Construtor/Destructor
		/// <summary>
		/// Runs NodeHelper.InitLog once before the first instance is built or any static member is
		/// used.
		/// </summary>
		static iTunesLibrary()
		{
			NodeHelper.InitLog();
		}

		/// <summary>
		/// Inner payload nodes in file order; Save writes them back in this same order.
		/// </summary>
		List<INode> nodes = new List<INode>();
		/// <summary>
		/// All decoding happens in InitTopInfo, so construction throws when the payload lacks a
		/// track list or a playlist list.
		/// </summary>
		private iTunesLibrary(NodeContainer libraryNodeContainer)
		{
			this.nodeContainer = libraryNodeContainer;
			InitTopInfo();
		}

		/// <summary>
		/// The stream must be readable, and its whole length is handed to the parser. The outer
		/// container is always read big-endian, whatever its signature says. LibFilePath is
		/// assigned only after parsing succeeds and defaults to an empty string.
		/// </summary>
		public static iTunesLibrary FromStream(Stream stream, string libFilePath = "")
		{
			if (stream == null || !stream.CanRead)
				throw new ArgumentException(Resources.ExceptionStreamIsNullOrCantRead);

			// The reader is stored in the static field and left open so Close can release it
			// later.
			binStream = new EndianAwareBinaryReader(stream, Endian.Big);
			NodeContainer rootNode = NodeHelper.ParseNodeContainer(binStream, (int)stream.Length);

			iTunesLibrary theiTunesLibrary = new iTunesLibrary(rootNode);
			theiTunesLibrary.ParseiTunesLibrary();
			theiTunesLibrary.LibFilePath = libFilePath;
			return theiTunesLibrary;
		}

		public void Close()
		{
			if (binStream != null)
			{
				binStream.Close();
			}
		}

		private void ParseiTunesLibrary()
		{
			try
			{
				// Header byte 4 holds the length of the version text that starts at byte 5, as
				// Version also reads it; the persistent-id area follows it. For example, if byte 4
				// is 4, the search starts at byte 9.
				int libraryPersistentIdOffset = 5 + nodeContainer.Header[4];
				int libraryPersistentIdLength = nodeContainer.Header.Length - libraryPersistentIdOffset;
				byte[] libraryPersistentIdData = new byte[libraryPersistentIdLength];
				Array.Copy(nodeContainer.Header, libraryPersistentIdOffset, libraryPersistentIdData, 0, libraryPersistentIdLength);

				int i = 0;
				// Skips leading zero bytes. The id is the eight bytes that start one past the
				// first nonzero byte: for data 00 00 05 ..., i stops at 2 and the read starts at
				// 3.
				for (; i < libraryPersistentIdLength - 8; ++i)
				{
					if (libraryPersistentIdData[i] == 0)
						continue;
					break;
				}
				++i;
				UInt64 iLibraryPersistentId = EndianAwareBinaryReader.ReadUInt64(libraryPersistentIdData, i, nodeEndian);
				// The "x16" format pads to 16 lowercase hex digits, so a value of 0xAB becomes
				// 00000000000000ab.
				LibraryPersistentId = iLibraryPersistentId.ToString("x16");
			}
			catch (Exception e)
			{
				// A failure here is only traced; the library still loads, with LibraryPersistentId
				// left null.
				Trace.WriteLine(String.Format(Resources.ErrorReadLibraryPersistentId, e));
			}
		}

		/// <summary>
		/// Initiate the properties in iTunesLibrary.
		/// </summary>
		private void InitTopInfo()
		{
			nodeEndian = Endian.Big;
			// The signature "qdyh" marks little-endian header fields; any other signature keeps
			// them big-endian.
			if (nodeContainer.Signature == "qdyh")
			{
				nodeEndian = Endian.Little;
			}

			// The first outer child must be an UnknownNode holding the encrypted, compressed
			// payload; the cast throws otherwise.
			UnknownNode unknownNode = (UnknownNode)nodeContainer.Children[0];
			// Only a prefix is encrypted. Its length comes from the header, capped at the data
			// size, and a header value of zero means the whole data. For example, a header value
			// of 102400 with 50010 bytes of data gives 50010, which Decrypt rounds down to 50000,
			// leaving the last 10 bytes as they are.
			int encryptedLength = Math.Min(EncryptedDataLength, unknownNode.Data.Length);
			if (encryptedLength == 0)
			{
				encryptedLength = unknownNode.Data.Length;
			}

			byte[] decryptFileData = Decrypt(unknownNode.Data, encryptedLength);
			// If inflation fails, Decompress returns null and the signature check below throws.
			fileData = Decompress(decryptFileData);
			fileEndian = Endian.Big;
			// A payload that starts with "hsdh" is big-endian; anything else is read as
			// little-endian.
			if (!string.Equals(System.Text.Encoding.ASCII.GetString(fileData, 0, 4), "hsdh"))
			{
				fileEndian = Endian.Little;
			}

			using (MemoryStream ms = new MemoryStream(fileData))
			{
				using (EndianAwareBinaryReader binReader = new EndianAwareBinaryReader(ms, fileEndian))
				{
					// Parses top-level nodes until the payload is used up; NodeHelper.Parse
					// receives the total length, and null results are dropped.
					while (binReader.BaseStream.Position < binReader.BaseStream.Length)
					{
						INode node = NodeHelper.Parse(binReader, fileData.Length);

						if (node != null) {
							nodes.Add(node);
						}
					}
				}
			}

			// Nodes that are not "hsdh" containers make HdfmInfo throw and are skipped. Types that
			// have no case below, such as the media path, are ignored here, and a later node of
			// the same type replaces the earlier collection.
			foreach(INode node in nodes)
			{
				HdfmInfo hdri = null;
				try
				{
					hdri = new HdfmInfo(node, fileEndian);
				}					
				catch { continue; };

				switch (hdri.HodfmType)
				{
					case HdfmInfo.HDFM_TYPE_APP_PLAYLIST_LIST:
						playlists = new PlaylistCollection((NodeContainer)node, this, fileEndian);
						break;
					case HdfmInfo.HDFM_TYPE_TRACK_LIST:
						tracks = new TrackCollection((NodeContainer)node, this, fileEndian);
						break;
					case HdfmInfo.HDFM_TYPE_ALBUM_LIST:
						albums = new AlbumCollection((NodeContainer)node, this, fileEndian);
						break;
					case HdfmInfo.HDFM_TYPE_ARTIST_LIST:
						artists = new ArtistCollection((NodeContainer)node, this, fileEndian);
						break;
					case HdfmInfo.HDFM_TYPE_SETTING:
						settings = new Settings((NodeContainer)node, fileEndian);
						break;
				}
			}

			// Only tracks and playlists are required; albums, artists and settings may stay null.
			if (tracks == null || playlists == null)
				throw new Exception(Resources.ExceptionCouldnIndexTrackAndPlaylist);
		}

		/// <summary>
		/// Track tables must run first; the sort-key ranks from RefreshOtherIndexes are computed
		/// separately and do not depend on them.
		/// </summary>
		private void RefreshIndexes()
		{
			RefreshTrackIndexes();
			RefreshOtherIndexes();
		}

		/// <summary>
		/// Gives each string property an Order number from a shared table. Identical text gets the
		/// same number, and each new text gets the next number in the order it is first met,
		/// starting at 1. Kinds listed in one KindList share one table, so an artist and a composer
		/// with the same text get the same number. Tables live only for this call, so numbering
		/// restarts from scratch on every save.
		/// </summary>
		private void RefreshTrackIndexes()
		{
			const int BASE_ALBUM_INDEX = 1;
			const int BASE_ARTIST_INDEX = 1;
			const int BASE_GENRE_INDEX = 1;
			const int BASE_KIND_INDEX = 1;
			const int BASE_COMMENTS_INDEX = 1;
			const int BASE_CATEGORY_INDEX = 1;
			const int BASE_GROUPING_INDEX = 1;
			const int BASE_DESCRIPTION_INDEX = 1;
			const int BASE_SERIES_INDEX = 1;
			const int BASE_EPISODE_INDEX = 1;
			const int BASE_PATH_INDEX = 1;

			const int BASE_DOWNLOAD_URL_INDEX = 1;

			List<TableMapping> tableMappings = new List<TableMapping>();

			#region
			TableMapping trackAlbumTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.Album, HohmKind.AlbumName },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_ALBUM_INDEX
			};

			TableMapping trackArtistTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.Artist, HohmKind.Composer, HohmKind.AlbumArtist,HohmKind.AlbumNodeArtist,HohmKind.AlbumNodeArtist2, HohmKind.ArtisName },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_ARTIST_INDEX
			};

			TableMapping trackGenreTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.Genre },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_GENRE_INDEX
			};

			TableMapping trackKindTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.Kind },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_KIND_INDEX
			};

			TableMapping trackCommentsTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.Comments },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_COMMENTS_INDEX
			};

			TableMapping trackCategoryTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.Category },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_CATEGORY_INDEX
			};

			TableMapping trackGroupingTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.Grouping },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_GROUPING_INDEX
			};

			TableMapping trackDescriptionTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.Description },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_DESCRIPTION_INDEX
			};

			TableMapping trackSeriesTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.Series },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_SERIES_INDEX
			};

			TableMapping trackEpisodeTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.Episode },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_EPISODE_INDEX
			};

			// Path and location values share one numbering table.
			TableMapping trackPathTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.Path, HohmKind.Location },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_PATH_INDEX
			};

			TableMapping trackFeedURLTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.FeedURL, HohmKind.AlbumFeedURL },
				IndexList = new Dictionary<string, int>(),
				CurrentIndex = BASE_DOWNLOAD_URL_INDEX
			};
			#endregion

			#region Collect mapping
			tableMappings.Add(trackAlbumTableMapping);
			tableMappings.Add(trackArtistTableMapping);
			tableMappings.Add(trackGenreTableMapping);
			tableMappings.Add(trackKindTableMapping);
			tableMappings.Add(trackCommentsTableMapping);
			tableMappings.Add(trackCategoryTableMapping);
			tableMappings.Add(trackGroupingTableMapping);
			tableMappings.Add(trackDescriptionTableMapping);
			tableMappings.Add(trackSeriesTableMapping);
			tableMappings.Add(trackEpisodeTableMapping);
			tableMappings.Add(trackPathTableMapping);
			tableMappings.Add(trackFeedURLTableMapping);
			#endregion

			#region
			// Titles and download URLs are numbered per track, not per distinct text. For example,
			// three titled tracks get 2, 3 and 4 even if their titles match.
			const int BASE_TRACK_NAME_INDEX = 2;
			const int BASE_DOWNLOAD_FILE_PATH = 1;

			int trackNameIndex = BASE_TRACK_NAME_INDEX;
			int downloadFilePathIndex = BASE_DOWNLOAD_FILE_PATH;
			#endregion

			foreach (Track track in Tracks)
			{
				Property p;

				p = track.Properties.Find(HohmKind.MediaTitle);
				if (p != null)
					p.Order = trackNameIndex++;

				p = track.Properties.Find(HohmKind.DownloadURL);
				if (p != null)
					p.Order = downloadFilePathIndex++;

				// Each track passes through all twelve tables, and the tables keep growing across
				// tracks.
				foreach (TableMapping mapping in tableMappings)
				{
					RefreshIndexes(track.Properties, mapping);
				}
			}
			#region Album and Artist index
			// Albums and artists reuse the track tables, so a name already numbered on a track
			// keeps that number, and new names continue the count. A library without these
			// lists has none to number.
			if (albums != null)
				foreach (Album album in albums)
				{
					RefreshIndexes(album.Properties, trackAlbumTableMapping);

					RefreshIndexes(album.Properties, trackArtistTableMapping);

					RefreshIndexes(album.Properties, trackFeedURLTableMapping);
				}

			if (artists != null)
				foreach (Artist artist in Artists)
				{
					RefreshIndexes(artist.Properties, trackArtistTableMapping);
				}
			#endregion
		}
		/// <summary>
		/// Gives sort-key properties their rank in a case-sensitive invariant-culture ordering of
		/// all distinct values. It needs two passes because a rank is known only after every value
		/// has been collected. For example, the values "b", "A" and "a" get ranks a=1, A=2, b=3.
		/// Sort artist and sort album artist share one rank table.
		/// </summary>
		private void RefreshOtherIndexes()
		{
			List<TableMapping> tableMappings = new List<TableMapping>();

			TableMapping trackSortNameTableMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.SortName },
				IndexList = new Dictionary<string, int>()
			};

			TableMapping trackSortAlbumMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.SortAlbum },
				IndexList = new Dictionary<string, int>()
			};

			TableMapping trackSortArtistMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.SortArtist, HohmKind.SortAlbumArtist },
				IndexList = new Dictionary<string, int>()
			};

			TableMapping trackSortComposerMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.SortComposer },
				IndexList = new Dictionary<string, int>()
			};

			TableMapping trackSortSeriesMapping = new TableMapping()
			{
				KindList = new List<HohmKind>() { HohmKind.SortSeries },
				IndexList = new Dictionary<string, int>()
			};

			tableMappings.Add(trackSortNameTableMapping);
			tableMappings.Add(trackSortAlbumMapping);
			tableMappings.Add(trackSortArtistMapping);
			tableMappings.Add(trackSortComposerMapping);
			tableMappings.Add(trackSortSeriesMapping);

			foreach (Track track in Tracks)
			{

				foreach (TableMapping mapping in tableMappings)
				{
					foreach (HohmKind kind in mapping.KindList)
					{
						Property p = track.Properties.Find(kind);
						if (p != null)
						{
							// Storing 0 only registers the distinct value, so duplicates collapse
							// into one key; the real rank is set below.
							mapping.IndexList[p.GetStringValue()] = 0;
						}
					}
				}
			}
			// The false argument makes the comparison case-sensitive, so values that differ only
			// in case get separate ranks.
			IComparer comparer = StringComparer.Create(CultureInfo.InvariantCulture, false);
			foreach (TableMapping mapping in tableMappings)
			{
				ArrayList values = new ArrayList();
				values.AddRange(mapping.IndexList.Keys);
				values.Sort(comparer);
				// Ranks start at 1 with no gaps.
				int index = 1;
				foreach (string s in values)
				{
					mapping.IndexList[s] = index++;
				}
			}

			foreach (Track track in Tracks)
			{
				foreach (TableMapping mapping in tableMappings)
				{
					UpdateIndex(track.Properties, mapping);
				}
			}
		}

		/// <summary>
		/// Changes the mapping's IndexList and CurrentIndex, so repeated calls share one numbering
		/// across tracks, albums and artists. For example, with table {"X":1,"Y":2} and
		/// CurrentIndex 3, a property "Y" gets 2, and a property "Z" gets 3 and moves CurrentIndex
		/// to 4. A property whose lookup throws is traced and skipped.
		/// </summary>
		private static void RefreshIndexes(PropertyCollection properties, TableMapping mapping)
		{
			foreach (HohmKind kind in mapping.KindList)
			{
				Property p = properties.Find(kind);
				if (p != null)
				{
					try
					{
						int index;
						if (mapping.IndexList.TryGetValue(p.GetStringValue(), out index))
						{
							p.Order = index;
						}
						else
						{
							p.Order = mapping.CurrentIndex;
							mapping.IndexList[p.GetStringValue()] = mapping.CurrentIndex;
							mapping.CurrentIndex++;
						}
					}
					catch (Exception e)
					{
						Trace.WriteLine(string.Format("RefreshIndexes exception: {0}", e.StackTrace));
					}
				}
			}
		}

		/// <summary>
		/// Expects every value to be in the table already. A value that is missing raises an
		/// exception that is caught and traced, leaving that property's Order unchanged.
		/// </summary>
		private static void UpdateIndex(PropertyCollection properties, TableMapping mapping)
		{
			foreach (HohmKind kind in mapping.KindList)
			{
				Property p = properties.Find(kind);
				if (p != null)
				{
					try
					{
						int index;
						if (mapping.IndexList.TryGetValue(p.GetStringValue(), out index))
						{
							p.Order = index;
						}
						else
						{
							throw new InvalidOperationException();
						}
					}
					catch (Exception e)
					{
						Trace.WriteLine(string.Format("RefreshIndexes exception: {0}", e.StackTrace));
					}
				}
			}
		}


		/// <summary>
		/// Steps in order: renumber, serialize the inner nodes with the payload byte order,
		/// deflate, encrypt the prefix, replace the first child's data, and write the outer
		/// container big-endian. The encrypted length reuses the header value, capped at the
		/// compressed size, and the header itself is not changed. The in-memory root keeps the new
		/// encrypted bytes after the call.
		/// </summary>
		internal void Save(Stream stream, bool refreshIndexes)
		{
			if (refreshIndexes)
			{
				RefreshIndexes();
			}

			using (MemoryStream ms = new MemoryStream())
			{
				using (EndianAwareBinaryWriter binWriter = new EndianAwareBinaryWriter(ms, fileEndian))
				{
					foreach (INode node in nodes)
					{
						NodeHelper.Write(binWriter, node);
					}
				}

				// MemoryStream.ToArray still returns the bytes after the writer above has closed
				// the stream.
				byte[] decryptFileData = ms.ToArray();
				byte[] compressFileData = Compress(decryptFileData);

				int encryptedLength = Math.Min(EncryptedDataLength, compressFileData.Length);
				if (encryptedLength == 0)
				{
					encryptedLength = compressFileData.Length;
				}

				byte[] encryptFileData = EnCrypt(compressFileData, encryptedLength);

				// save
				(nodeContainer.Children[0] as UnknownNode).Data = encryptFileData;

				using (EndianAwareBinaryWriter binWriter = new EndianAwareBinaryWriter(stream, Endian.Big))
				{
					NodeHelper.Write(binWriter, nodeContainer);
				}
			}
		}

		/// <summary>
		/// Fixed record sizes are passed to the collections as their header length.
		/// </summary>
		private int PlaylistRecordSize
		{
			get { return 3408; }
		}

		private int TrackRecordSize
		{
			get
			{
				// Libraries from version 11.1 on use the larger 724-byte record. For example, 11.1,
				// 12.0 and 12.3 give 724, while 11.0 gives 648.
				return (Version >= new Version(11, 1)) ? 724 : 648;
			}
		}

		private int ArtistRecordSize
		{
			get { return 68; }
		}

		private int AlbumRecordSize
		{
			get { return 76; }
		}

		/// <summary>
		/// Saves the iTunes Library to a stream.
		/// </summary>
		/// <param name="stream">Must be writable.</param>
		public void Save(Stream stream)
		{
			// The public overload always renumbers property indexes before writing.
			Save(stream, true);
		}

		/// <summary>
		/// File data in decoded order
		/// </summary>
		[XmlIgnore]
		public byte[] FileData
		{
			get { return fileData; }
		}

		[XmlArray("Nodes")]
		public IList<INode> Nodes
		{
			// Returns the live list, so adding or removing nodes changes what Save writes.
			get { return nodes; }
		}

		public NodeContainer Root
		{
			get { return nodeContainer; }
		}

		[XmlAnyAttribute]
		public Version Version
		{
			// Parses the version text at header byte 5, whose length is in byte 4; System.Version
			// throws if the text is not in dotted numeric form. TrackRecordSize depends on this
			// value.
			get { return new Version(System.Text.Encoding.ASCII.GetString(nodeContainer.Header, 5, nodeContainer.Header[4])); }
		}

		internal int EncryptedDataLength
		{
			// Read and written at header offset 80 with the header byte order; the setter changes
			// the header that Save writes out.
			get { return EndianAwareBinaryReader.ReadInt32(nodeContainer.Header, TOP_LEVEL_OFFSET_INDEX, nodeEndian); }
			set { EndianAwareBinaryWriter.WriteInt(nodeContainer.Header, TOP_LEVEL_OFFSET_INDEX, value, nodeEndian); }
		}

		public Settings Settings
		{
			get { return settings; }
		}

		/// <summary>
		/// Gets a collection of playlists in the database.
		/// </summary>
		public PlaylistCollection Playlists
		{
			get { return playlists; }
		}

		/// <summary>
		/// Gets a collection of tracks in the database.
		/// </summary>
		public TrackCollection Tracks
		{
			get { return tracks; }
		}

		public ArtistCollection Artists
		{
			get { return artists; }
		}

		public AlbumCollection Albums
		{
			get { return albums; }
		}

		/// <summary>
		/// Returns the text of the first child of the first media-path container that has children,
		/// decoded with Encoding.Default, so the result depends on the platform's default encoding.
		/// Returns an empty string when no such node exists.
		/// </summary>
		public string iTunesMediaPath
		{
			get
			{
				if (nodes.Count > 0)
				{
					foreach (INode node in nodes)
					{
						HdfmInfo hdri = null;
						try
						{
							hdri = new HdfmInfo(node, fileEndian);
						}
						catch { continue; }

						if (hdri.HodfmType == HdfmInfo.HDFM_TYPE_MEDIA_PATH && node is NodeContainer)
						{
							NodeContainer container = node as NodeContainer;
							if (container.Children.Count > 0)
							{
								INode child = container.Children[0];
								return Encoding.Default.GetString((child as UnknownNode).Data);
							}
						}
					}
				}
				return string.Empty;
			}
		}
		#endregion

		#region Nested classes
		/// <summary>
		/// KindList names the property kinds that share one table, IndexList maps text to its
		/// number, and CurrentIndex is the next number given to new text.
		/// </summary>
		private class TableMapping
		{
			public List<HohmKind> KindList;
			public Dictionary<string, int> IndexList;
			public int CurrentIndex;
		}

		/// <summary>
		/// Reads the type number from the first four bytes of an "hsdh" container header, in the
		/// payload byte order. The constructor throws ArgumentException for any other node, and
		/// callers catch it to skip that node.
		/// </summary>
		private class HdfmInfo
		{
			public const int HDFM_TYPE_TRACK_LIST = 1;
			public const int HDFM_TYPE_APP_PLAYLIST_LIST = 2;
			public const int HDFM_TYPE_MEDIA_PATH = 4;
			public const int HDFM_TYPE_ALBUM_LIST = 9;
			public const int HDFM_TYPE_ARTIST_LIST = 11;
			public const int HDFM_TYPE_SETTING = 12;

			private NodeContainer nodeContainer;
			private Endian ft;
			public HdfmInfo(INode node, Endian endian)
			{
				this.ft = endian;
				nodeContainer = ConvertNodeContainer(node, "hsdh");
			}
			public int HodfmType
			{
				get
				{
					return EndianAwareBinaryReader.ReadInt32(nodeContainer.Header, 0, ft);
				}
			}
		}
		/// <summary>
		/// Represents a collection of playlists.
		/// </summary>
		public class PlaylistCollection : NodeItemsCollection
		{
			/// <summary>
			/// Largest Id passed to ItemAdded; it only grows, so ids are not reused after a
			/// removal.
			/// </summary>
			private ulong maxId;
			internal iTunesLibrary _owner;
			internal PlaylistCollection(NodeContainer nodeContainer, iTunesLibrary owner, Endian endian)
				: base(nodeContainer, "iphp", "lphp", "plph", endian, owner.PlaylistRecordSize)
			{
				this._owner = owner;
			}

			protected override IItem NewItem(NodeContainer node)
			{
				return new Playlist(node, endian, headLength);
			}

			/// <summary>
			/// Adds a playlist to the collection.
			/// </summary>
			/// <param name="name">The name of the playlist.</param>
			public Playlist Add(string name)
			{
				// A new playlist's Id is one past the largest Id seen so far.
				Playlist newPlaylist = new Playlist((maxId + 1), name, endian, headLength);
				this.Add(newPlaylist);
				return newPlaylist;
			}

			protected override void ItemAdded(IItem item)
			{
				maxId = Math.Max(maxId, ((Playlist)item).Id);
			}

			/// <summary>
			/// Looks up by Id, casting to ulong, so a negative id wraps: -1 becomes
			/// 18446744073709551615.
			/// </summary>
			public bool Contains(int id)
			{
				return (Find((ulong)id) != null);
			}

			public Playlist Find(ulong id)
			{
				foreach (Playlist playlist in this)
				{
					if (playlist.Id == id)
					{
						return playlist;
					}
				}
				return null;
			}



			public bool Remove(ulong id)
			{
				Playlist playlist = Find(id);
				return Remove(playlist);
			}

			public new Playlist this[int index]
			{
				get { return (Playlist)base[index]; }
			}

			/// <summary>
			/// Returns the first playlist flagged IsMaster, or null if none is flagged.
			/// </summary>
			public Playlist Master
			{
				get
				{
					foreach (Playlist playlist in this)
					{
						if (playlist.IsMaster) return playlist;
					}
					return null;
				}
			}

			/// <summary>
			/// These shortcuts call Find(int), which matches DistinguishedKind, not Id;
			/// Contains(int) casts its argument to ulong and so matches Id.
			/// </summary>
			public Playlist Music
			{
				get { return Find((int)PlaylistKind.Music); }
			}

			public Playlist Movies
			{
				get { return Find((int)PlaylistKind.Movies); }
			}

			public Playlist TVShows
			{
				get { return Find((int)PlaylistKind.TVShows); }
			}

			public Playlist Book
			{
				get { return Find((int)PlaylistKind.Book); }
			}

			public Playlist Tones
			{
				get { return Find((int)PlaylistKind.Tones); }
			}

			public Playlist Genius
			{
				get { return Find((int)PlaylistKind.Genius); }
			}

			public Playlist MusicVideo
			{
				get
				{
					// Falls back to the second music-video kind value when the first one is
					// absent.
					Playlist p = Find((int)PlaylistKind.MusicVideo);
					if (null == p)
						p = Find((int)PlaylistKind.MusicVideo2);

					return p;
				}
			}

			public Playlist HomeVideos
			{
				get { return Find((int)PlaylistKind.HomeVideos); }
			}

			public Playlist AudioBooks
			{
				get { return Find((int)PlaylistKind.AudioBooks); }
			}

			public Playlist iTunesU
			{
				get { return Find((int)PlaylistKind.ITunesU); }
			}

			public Playlist Podcast
			{
				get { return Find((int)PlaylistKind.Podcasts); }
			}

			public Playlist Application
			{
				get { return Find((int)PlaylistKind.Applications); }
			}

			/// <summary>
			/// Searches for a playlist by type.
			/// </summary>
			public Playlist Find(int distinguishedKind)
			{
				// Returns the first match in collection order, or null.
				foreach (Playlist playlist in this)
				{
					if (playlist.DistinguishedKind == distinguishedKind) return playlist;
				}
				return null;
			}

			/// <summary>
			/// Searches for a playlist by name.
			/// </summary>
			public Playlist FindByName(string name)
			{
				foreach (Playlist playlist in this)
				{
					if (playlist.Name == name)
					{
						return playlist;
					}
				}
				return null;
			}

			/// <summary>
			/// Searches for a Common Playlist by name.
			/// </summary>
			public Playlist FindCommonPlaylistByName(string name)
			{
				// Name comparison is ordinal and case-sensitive, and the playlist must also be of
				// the Common kind.
				foreach (Playlist playlist in this)
				{
					if (playlist.Name == name)
					{
						if (playlist.Kind == PlaylistKind.Common)
						{
							return playlist;
						}
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Every track, whether enumerated in the constructor, built by NewItem or passed to
		/// ItemAdded, gets its m_library set to the owning library.
		/// </summary>
		public class TrackCollection : NodeItemsCollection
		{
			private int maxId;
			private iTunesLibrary owner;
			internal TrackCollection(NodeContainer nodeContainer, iTunesLibrary owner, Endian endian)
				: base(nodeContainer, "iltm", "mltm", "rths", endian, owner.TrackRecordSize)
			{
				this.owner = owner;
				foreach (Track track in this)
				{
					track.m_library = owner;
				}
			}

			public Track Add(string name, string path, int size, int totalTime, short bitRate, int sampleRate, short year, int mediaKind)
			{
				// The Id is one past the largest Id seen; the second id comes from
				// Util.GenerateRandomLongId.
				Track track = new Track((maxId + 1), Util.GenerateRandomLongId(), name, endian, path, size, totalTime, bitRate, sampleRate, year, mediaKind, headLength);
				this.Add(track);
				return track;
			}

			public Track Add(string name, string category, string feedURL, int mediaKind)
			{
				// The feed URL is passed for two constructor parameters, and DateAdded is set to
				// local time now.
				Track track = new Track((maxId + 1), Util.GenerateRandomLongId(), name, endian, feedURL, feedURL, mediaKind, headLength);
				track.DateAdded = DateTime.Now;
				this.Add(track);
				return track;
			}

			protected override IItem NewItem(NodeContainer container)
			{
				Track t = new Track(container, endian, headLength);
				t.m_library = owner;
				return t;
			}

			protected override void ItemAdded(IItem item)
			{
				((Track)item).m_library = owner;
				maxId = Math.Max(maxId, ((Track)item).Id);
			}

			public bool Contains(int id)
			{
				return (Find(id) != null);
			}

			/// <summary>
			/// Find(int) matches Id while Find(ulong) matches Pid, so an argument's static type
			/// chooses which field is searched.
			/// </summary>
			public Track Find(int id)
			{
				foreach (Track track in this)
				{
					if (track.Id == id) return track;
				}

				return null;
			}

			public Track Find(ulong pid)
			{
				foreach (Track track in this)
				{
					if (track.Pid == pid) return track;
				}
				return null;
			}

			public bool Remove(int id)
			{
				Track t = Find(id);
				return Remove(t);
			}

			public new Track this[int index]
			{
				get { return (Track)base[index]; }
			}
		}

		public class ArtistCollection : NodeItemsCollection
		{
			private int maxId;
			public ArtistCollection(NodeContainer nodeContainer, iTunesLibrary owner, Endian endian)
				: base(nodeContainer, "iama", "maim", "sper", endian, owner.ArtistRecordSize)
			{
			}

			protected override IItem NewItem(NodeContainer container)
			{
				Artist a = new Artist(container, endian, headLength);
				return a;
			}

			protected override void ItemAdded(IItem item)
			{
				maxId = Math.Max(maxId, ((Artist)item).Id);
			}

			public Artist Add(string name)
			{
				Artist a = new Artist((maxId + 1), Util.GenerateRandomLongId(), name, this.endian, headLength);
				this.Add(a);
				return a;
			}

			public bool Contains(int id)
			{
				return (this.Find(id) != null);
			}

			public Artist Find(int id)
			{
				foreach (Artist item in this)
				{
					if (item.Id == id)
						return item;
				}
				return null;
			}

			/// <summary>
			/// Exact ordinal name match; returns the first hit or null.
			/// </summary>
			public Artist Find(string artist)
			{
				foreach (Artist item in this)
				{
					if (string.Equals(item.Name, artist))
						return item;
				}
				return null;
			}

			public bool Remove(int id)
			{
				Artist a = this.Find(id);
				return Remove(a);
			}

			public new Artist this[int index]
			{
				get { return (Artist)base[index]; }
			}
		}

		public class AlbumCollection : NodeItemsCollection
		{
			private int maxId;
			public AlbumCollection(NodeContainer nodeContainer, iTunesLibrary owner, Endian endian)
				: base(nodeContainer, "iila", "mlim", "sbla", endian, owner.AlbumRecordSize)
			{
			}

			protected override IItem NewItem(NodeContainer container)
			{
				return new Album(container, endian, headLength);
			}

			public Album Add(string name, ulong trackId, string artist, string artist2)
			{
				// This local shadows the field and only holds the next id; the field changes only
				// in ItemAdded.
				int maxId = this.maxId + 1;
				Album a = new Album(maxId, Util.GenerateRandomLongId(), trackId, name, this.endian, artist, artist2, string.Empty, headLength);
				a.Kind = AlbumKind.Normal;
				this.Add(a);
				return a;
			}

			public Album Add(string name, string url, AlbumKind kind)
			{
				int maxId = this.maxId + 1;
				Album a = new Album(maxId, Util.GenerateRandomLongId(), 0, name, this.endian, string.Empty, string.Empty, url, headLength);
				a.Kind = kind;
				this.Add(a);
				return a;
			}

			protected override void ItemAdded(IItem item)
			{
				this.maxId = Math.Max(this.maxId, ((Album)item).Id);
			}

			public bool Contains(int id)
			{
				return (this.Find(id) != null);
			}

			public Album Find(int id)
			{
				foreach (Album item in this)
				{
					if (item.Id == id)
						return item;
				}
				return null;
			}

			/// <summary>
			/// Albums with an empty or null FeedURL are skipped, so a search for an empty string
			/// never matches.
			/// </summary>
			public Album Find(string feedUrl)
			{
				foreach (Album album in this)
				{
					string Url = album.FeedURL;
					if (!string.IsNullOrEmpty(Url) && string.Equals(feedUrl, Url))
						return album;
				}
				return null;
			}

			public bool Remove(int id)
			{
				Album a = Find(id);

				return Remove(a);
			}

			public new Album this[int index]
			{
				get { return (Album)base[index]; }
			}
		}

		/// <summary>
		/// Decrypts the given range in whole 16-byte AES blocks with ECB mode and no padding. Bytes
		/// before the offset and after the rounded range are copied unchanged, so the output is the
		/// same length as the input. For example, a length of 50 decrypts 48 bytes and keeps the
		/// last 2 as they are.
		/// </summary>
		internal static byte[] Decrypt(byte[] data, int enCryptDataLength)
		{
			return Decrypt(data, 0, enCryptDataLength);
		}

		internal static byte[] Decrypt(byte[] data, int offset, int length)
		{
			try
			{
				// aes require 16 bytes per length
				length = length - length % 16;

				byte[] key = Encoding.ASCII.GetBytes(HDR_AES_KEY);
				byte[] iv = Encoding.ASCII.GetBytes(HDR_AES_KEY);
				// ECB mode handles each block on its own, which is why a prefix can be decrypted
				// while the rest of the data stays untouched.
				Rijndael rijndael = Rijndael.Create();
				rijndael.Mode = CipherMode.ECB;
				rijndael.Padding = PaddingMode.None;

				using (ICryptoTransform decryptTransform = rijndael.CreateDecryptor(key, iv))
				{
					using (MemoryStream sourceStream = new MemoryStream())
					{
						byte[] decryptFileData = decryptTransform.TransformFinalBlock(data, offset, length);
						if (offset > 0)
						{
							sourceStream.Write(data, 0, offset);
						}
						sourceStream.Write(decryptFileData, 0, decryptFileData.Length);

						// Appends the tail that lies past the processed range, including any bytes
						// dropped by the rounding.
						sourceStream.Write(data, offset + length, data.Length - (offset + length));

						return sourceStream.ToArray();
					}
				}
			}
			catch (NotSupportedException e)
			{
				// Only NotSupportedException is wrapped; any other exception propagates as it is.
				throw new ItlException("DoDecrypt exception", e);
			}
		}

		public static byte[] EnCrypt(byte[] data, int enCryptDataLength)
		{
			return EnCrypt(data, 0, enCryptDataLength);
		}


		/// <summary>
		/// Mirror of Decrypt using the encryptor, with the same rounding and copying of the
		/// untouched bytes, so a save keeps the same layout that loading expects.
		/// </summary>
		public static byte[] EnCrypt(byte[] data, int offset, int length)
		{
			try
			{
				// aes require 16 bytes per length
				length = length - length % 16;

				byte[] key = Encoding.ASCII.GetBytes(HDR_AES_KEY);
				byte[] iv = Encoding.ASCII.GetBytes(HDR_AES_KEY);
				Rijndael rijndael = Rijndael.Create();
				rijndael.Mode = CipherMode.ECB;
				rijndael.Padding = PaddingMode.None;

				using (ICryptoTransform encryptTransform = rijndael.CreateEncryptor(key, iv))
				{
					using (MemoryStream sourceStream = new MemoryStream())
					{
						byte[] encryptFileData = encryptTransform.TransformFinalBlock(data, offset, length);
						if (offset > 0)
						{
							sourceStream.Write(data, 0, offset);
						}
						sourceStream.Write(encryptFileData, 0, encryptFileData.Length);

						sourceStream.Write(data, offset + length, data.Length - (offset + length));
						return sourceStream.ToArray();
					}
				}
			}
			catch (NotSupportedException e)
			{
				throw new ItlException("DoDecrypt exception", e);
			}
		}

		/// <summary>
		/// Inflates zlib data into a temporary file and reads it back. The temporary file is
		/// deleted in every case, and any failure is traced and yields null.
		/// </summary>
		internal static byte[] Decompress(byte[] data)
		{
			byte[] retData = null;
			string tempFileName = Path.GetTempFileName();
			try
			{
				using (Stream sourceStream = File.OpenWrite(tempFileName))
				{
					using (MemoryStream ms = new MemoryStream(data))
					{
						using (InflaterInputStream inflaterStream = new InflaterInputStream(ms))
						{
							byte[] buffer = new byte[1024];
							int readLength = 0;
							while ((readLength = inflaterStream.Read(buffer, 0, buffer.Length)) > 0)
							{
								sourceStream.Write(buffer, 0, readLength);
							}
						}
					}
				}

				using (FileStream fs = File.OpenRead(tempFileName))
				{
					retData = new byte[fs.Length];
					fs.Read(retData, 0, retData.Length);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine(string.Format("Decompress {0}", e));
			}
			finally
			{
				File.Delete(tempFileName);
			}

			return retData;
		}


		/// <summary>
		/// Deflates data into a zlib stream in memory. The deflater must be disposed before ToArray
		/// so its final block is flushed.
		/// </summary>
		internal static byte[] Compress(byte[] data)
		{
			using (MemoryStream msOut = new MemoryStream())
			{
				using (MemoryStream ms = new MemoryStream(data))
				{
					using (DeflaterOutputStream outStream = new DeflaterOutputStream(msOut))
					{
						byte[] buffer = new byte[1024];
						int readLength = 0;
						while ((readLength = ms.Read(buffer, 0, buffer.Length)) > 0)
						{
							outStream.Write(buffer, 0, readLength);
						}
					}
				}
				return msOut.ToArray();
			}
		}

		/// <summary>
		/// Compares the signature ordinally. A null node, or any node that is not a NodeContainer,
		/// also throws ArgumentException.
		/// </summary>
		public static NodeContainer ConvertNodeContainer(INode node, string signature)
		{
			if (!(node is NodeContainer) || !string.Equals(((NodeContainer)node).Signature, signature))
			{
				throw new ArgumentException(string.Format("Node container dosen't represent a '{0}' container.", signature));
			}

			return (NodeContainer)node;
		}

		#endregion
	}
}
