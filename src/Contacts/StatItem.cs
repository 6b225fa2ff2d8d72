/*
 * Holds a mutable count and total byte size. Scanners call IncrementCount and AddSize per item,
 * and loaders overwrite or reset the value through the Count setter. IsDirtied stays false in
 * every code path shown.
 */
using ZALRELIN.Device;

namespace Contacts
{
    class StatItem : IStatItem
    {
        long _size;
        int _count;
        bool _isDirtied;

        public StatItem()
        {
        }

        public StatItem(int count, long size)
        {
            _count = count;
            _size = size;
            _isDirtied = false;
        }

        public void IncrementCount()
        {
            _count++;
        }

        public void AddSize(long size)
        {
            _size += size;
        }

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        public long Size
        {
            get { return _size; }
        }

        public bool IsDirtied
        {
            get { return _isDirtied; }
        }
    }
}
