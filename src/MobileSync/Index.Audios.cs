/*
 * Music list holder; Music adds no members to AudioFile.
 */
namespace MobileSync
{
    internal class MusicList
    {
        public Music[] Musics;
    }

    internal class Music : AudioFile
    {
    }
}
