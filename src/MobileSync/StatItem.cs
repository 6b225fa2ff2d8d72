/*
 * Holds one category's count and size together with a dirty flag. A new item from the
 * parameterless constructor, and any item after Reset, is zero and dirty. The constructor that
 * takes a count and a size gives a clean item.
 */
using ZALRELIN.Device;

namespace MobileSync
{
	internal class StatItem : IStatItem
	{
		private long size;

		private int count;

		private bool isDirtied;

		public StatItem()
			: base()
		{
			this.isDirtied = true;
		}

		public StatItem(int count, long size)
			: base()
		{
			this.count = count;
			this.size = size;
			this.isDirtied = false;
		}

		public void Reset()
		{
			this.count = 0;
			this.size = 0L;
			this.isDirtied = true;
		}

		public long Size
		{
			get
			{
				return this.size;
			}
			set
			{
				this.size = value;
			}
		}

		public int Count
		{
			get
			{
				return this.count;
			}
			set
			{
				this.count = value;
			}
		}

		public bool IsDirtied
		{
			get
			{
				return this.isDirtied;
			}
			set
			{
				this.isDirtied = value;
			}
		}
	}
}
