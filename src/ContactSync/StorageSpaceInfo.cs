/*
 * Holds one storage area's size figures, media kind, root path and write flag. Update sets them
 * together and derives Used from total and available, while the individual setters change only
 * their own field and never recompute Used.
 */
using System;

namespace ContactSync
{
	internal class StorageSpaceInfo : ZALRELIN.Device.IStorageSpaceInfo
	{
		public StorageSpaceInfo(ZALRELIN.Device.StoreMedium storeMedium, string rootPath)
		{
			this.storeMedium = storeMedium;
			this.rootPath = rootPath;
		}

		public void Update(ZALRELIN.Device.StoreMedium storeMedium, long total, long available, string rootPath)
		{
			this.storeMedium = storeMedium;
			// Negative sizes are clamped to zero before Used is derived: for total 100 and
			// available -5, available becomes 0 and used 100. Nothing caps available at total, so
			// total 10 and available 20 give used -10.
			this.total = Math.Max(0L, total);
			this.available = Math.Max(0L, available);
			used = this.total - this.available;
			this.rootPath = rootPath;
		}

		public long Total
		{
			get
			{
				return total;
			}
			set
			{
				total = value;
			}
		}

		public long Available
		{
			get
			{
				return available;
			}
			set
			{
				available = value;
			}
		}

		public long Used
		{
			get
			{
				return used;
			}
			set
			{
				used = value;
			}
		}

		public ZALRELIN.Device.StoreMedium StoreMedium
		{
			get
			{
				return storeMedium;
			}
		}

		public string RootPath
		{
			get
			{
				return rootPath;
			}
			set
			{
				rootPath = value;
			}
		}

		public ZALRELIN.Device.StorageMountState MountState
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		public bool CanWrite
		{
			get
			{
				return canWrite;
			}
			set
			{
				canWrite = value;
			}
		}

		private long total;

		private long available;

		private long used;

		private ZALRELIN.Device.StoreMedium storeMedium;

		private bool canWrite;

		/// <summary>
		/// Starts as an empty string rather than null; the constructor and Update overwrite it with
		/// the given path.
		/// </summary>
		private string rootPath = string.Empty;
	}
}
