/*
 * Holds a fixed ID and size; with no Equals override, two instances that share an ID are still
 * different dictionary keys.
 */
namespace ZALRELIN.Device.iTunesBackup
{
    /// <summary>
    /// 音乐详情
    /// </summary>
    public class MusicDetail
    {
        public MusicDetail(int id, long size)
        {
            _id = id;
            _size = size;
        }

        private int _id;
        private long _size;

        public int ID
        {
            get { return _id; }
        }
        public long Size
        {
            get { return _size; }
        }
    }
}
