/*
 * Stores a playlist's ID, name and track array, all fixed by the constructor. MusicCount and Size
 * are worked out again from the array on every read.
 */
namespace ZALRELIN.Device.iTunesBackup
{
    /// <summary>
    /// 播放列表
    /// </summary>
    public class PlayListInfo
    {
        public PlayListInfo(long id,string playListName,MusicDetail[] tracks)
        {
            _id=id;
            _name = playListName;
            _musics = tracks;
        }

        private long _id;
        private string _name=string.Empty;
        /// <summary>
        /// Field initializers run before the constructor body, so the tracks argument always
        /// replaces this empty array.
        /// </summary>
        private MusicDetail[] _musics = new MusicDetail[0];


        public long ID
        {
            get { return _id; }
        }
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// 歌曲数
        /// </summary>
        public int MusicCount 
        { 
            get { return _musics.Length; } 
        }
        public long Size
        {
            get
            {
                // Tracks of size 100 and 250 give 350, and an empty array gives 0.
                long size = 0;
                foreach (var m in _musics)
                {
                    size += m.Size;
                }
                return size;
            }
        }
        public MusicDetail[] Musics 
        {
            get { return _musics; }
        }
    }
}
