using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Syromex.iTunes;
using Xunit;

namespace MobileTrans.Tests
{
    public class ITunesLibraryTests
    {
        // An empty library in the .itl layout: a big-endian outer container whose header carries
        // the version (four characters), and whose one child is the deflated, AES-encrypted payload of four sections
        // (tracks, playlists, albums, artists), each holding only its item counter; without
        // albums and artists, only the first two.
        internal static byte[] EmptyLibrary(Endian payloadEndian, bool withAlbumsAndArtists = true, string version = "12.1")
        {
            var payload = new MemoryStream();
            using (var writer = new EndianAwareBinaryWriter(payload, payloadEndian))
            {
                foreach (var section in new[] { (1, "mltm"), (2, "lphp"), (9, "mlim"), (11, "maim") })
                {
                    if (!withAlbumsAndArtists && section.Item1 > 2)
                        continue;
                    var header = new byte[4];
                    EndianAwareBinaryWriter.WriteInt(header, 0, section.Item1, payloadEndian);
                    var container = new NodeContainer("hsdh", header);
                    container.Children.Add(new Node(section.Item2, new byte[4]));
                    NodeHelper.Write(writer, container);
                }
            }
            byte[] plain = payload.ToArray();
            var deflated = new MemoryStream();
            using (var deflater = new DeflaterOutputStream(deflated))
                deflater.Write(plain, 0, plain.Length);
            byte[] compressed = deflated.ToArray();
            byte[] encrypted = iTunesLibrary.EnCrypt(compressed, compressed.Length);

            var rootHeader = new byte[100];
            rootHeader[4] = 4;
            Encoding.ASCII.GetBytes(version).CopyTo(rootHeader, 5);
            var root = new NodeContainer("hdfm", rootHeader);
            root.Children.Add(new UnknownNode(encrypted));
            var file = new MemoryStream();
            using (var writer = new EndianAwareBinaryWriter(file, Endian.Big))
                NodeHelper.Write(writer, root);
            return file.ToArray();
        }

        static iTunesLibrary SaveAndLoad(iTunesLibrary library)
        {
            var saved = new MemoryStream();
            library.Save(saved);
            return iTunesLibrary.FromStream(new MemoryStream(saved.ToArray()));
        }

        [Theory]
        [InlineData(Endian.Big)]
        [InlineData(Endian.Little)]
        public void ATrackAndAPlaylistAddedToALibrarySurviveSavingAndReading(Endian payloadEndian)
        {
            var library = iTunesLibrary.FromStream(new MemoryStream(EmptyLibrary(payloadEndian)));
            Track track = library.Tracks.Add("Pájaro", "/Music/pajaro.mp3", 4096, 183000, 256, 44100, 2019, 1);
            Playlist road = library.Playlists.Add("Road");
            ((NodeContainer)road.Data).Children.Add(new PlaylistItem(1, 7UL, track.Id, 0, "", payloadEndian).Data);

            var reread = SaveAndLoad(library);

            Assert.Equal(4, reread.Nodes.Count);
            Track back = Assert.Single(reread.Tracks.Cast<Track>());
            Assert.Equal(("Pájaro", "/Music/pajaro.mp3", 4096, 183000, (short)2019, 1),
                (back.Name, back.Path, back.Size, back.TotalTime, back.Year, back.MediaKind));
            Assert.Equal("file://localhost/Music/pajaro.mp3", back.GetProperty(TrackPropertyKind.Location));
            Playlist playlist = reread.Playlists.FindByName("Road");
            Assert.Equal(PlaylistKind.Common, playlist.Kind);
            Assert.Equal(back.Id, Assert.Single(playlist.Items.Cast<PlaylistItem>()).TrackId);
        }

        [Fact]
        public void ItemsAddedAfterReadingTakeTheIdAfterTheLargestRead()
        {
            var library = iTunesLibrary.FromStream(new MemoryStream(EmptyLibrary(Endian.Big)));
            library.Tracks.Add("One", "/Music/one.mp3", 1, 1, 128, 44100, 2001, 1);
            library.Playlists.Add("First");

            var reread = SaveAndLoad(library);

            Assert.Equal(2, reread.Tracks.Add("Two", "/Music/two.mp3", 1, 1, 128, 44100, 2002, 1).Id);
            Assert.Equal(2UL, reread.Playlists.Add("Second").Id);
        }

        [Fact]
        public void APlaylistIsFoundByItsIdNotByItsKind()
        {
            var library = iTunesLibrary.FromStream(new MemoryStream(EmptyLibrary(Endian.Big)));
            library.Playlists.Add("First");

            Assert.True(library.Playlists.Contains(1));
            Assert.False(library.Playlists.Contains(0));
        }

        [Fact]
        public void ATrackAddedToALibraryFromVersion12TakesTheLargerRecord()
        {
            var library = iTunesLibrary.FromStream(new MemoryStream(EmptyLibrary(Endian.Big, version: "12.0")));
            Track track = library.Tracks.Add("One", "/Music/one.mp3", 1, 1, 128, 44100, 2001, 1);

            Assert.Equal(724, ((NodeContainer)track.Data).Header.Length);
        }

        [Fact]
        public void ALibraryWithoutAlbumAndArtistListsIsSaved()
        {
            var library = iTunesLibrary.FromStream(new MemoryStream(EmptyLibrary(Endian.Big, false)));
            library.Tracks.Add("One", "/Music/one.mp3", 1, 1, 128, 44100, 2001, 1);

            var reread = SaveAndLoad(library);

            Assert.Equal("One", Assert.Single(reread.Tracks.Cast<Track>()).Name);
            Assert.Null(reread.Albums);
        }
    }
}
