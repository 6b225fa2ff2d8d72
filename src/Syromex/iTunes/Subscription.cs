/*
 * Models a subscription block as one root container dot followed by a flat list of item dots, all
 * sharing one byte order. Parsing reads the root first, then hands the remaining byte count to the
 * item list, which keeps reading dots until that count is used up. Writing emits the root and then
 * each item in list order. TotalLength sums header and data lengths over the same dots.
 */
using System;
using System.IO;
using System.Collections;

namespace Syromex.iTunes
{
	public class Subscription
	{
		/// <summary>
		/// Root dot; a new subscription starts it as an "sbsp" container holding an empty "sbpl"
		/// container.
		/// </summary>
		private DotContainer m_StartDot = null;
		private NativeSubscriptionItems m_Items = null;
		private Endian m_Endian = Endian.Little;

		public Subscription(Endian endian)
		{
			this.m_Endian  = endian;
			this.m_Items = new NativeSubscriptionItems(endian);

			m_StartDot = new DotContainer("sbsp", endian);
			this.m_StartDot.Children.Add(new DotContainer("sbpl", endian));
		}

		public Subscription(Byte [] buffer, Endian endian)
		{
			this.m_Endian = endian;
			m_Items = new NativeSubscriptionItems(endian);

			using (MemoryStream stream = new MemoryStream(buffer))
			{
				EndianAwareBinaryReader reader = new EndianAwareBinaryReader(stream, endian);

				try
				{
          this.Parse(reader, buffer.Length, endian);
				}
				finally
				{
					if (reader != null)
						(reader as IDisposable).Dispose();
				}
			}
	}

		public Boolean Parse(BinaryReader reader, Int64 length, Endian endian)
		{
			Int32 configurationLength = 0;

			// The first dot must be a container; otherwise this cast throws InvalidCastException.
			m_StartDot = (DotContainer) DotHelper.Parse(reader, endian);

			configurationLength += (m_StartDot.HeaderLength +
				m_StartDot.DataLength);

			// Items occupy whatever follows the root: for a 1000-byte buffer whose root has a
			// 12-byte header and 200 bytes of data, 788 bytes are left for items.
			m_Items.ParseItems(reader, (Int32) length - configurationLength,
				endian);

			return true;
		}

		public Boolean Write(BinaryWriter writer)
		{
			if (!this.m_StartDot.Write(writer))
				return false;

			if (!this.m_Items.WriteItems(writer))
				return false;

			return true;
		}

		public DotContainer Start
		{
			get { return this.m_StartDot; }
		}

		public NativeSubscriptionItems Children
		{
			get { return this.m_Items; }
		}
		internal Int32 TotalLength
		{
			get
			{
				// Root size plus each item's header and data size, the same measure Parse uses to
				// step through the buffer.
				Int32 dataLength = this.m_StartDot.HeaderLength +
					this.m_StartDot.DataLength;

				foreach (SubscriptionItem item in this.m_Items)
				{
					dataLength += item.Data.HeaderLength;
					dataLength += item.Data.DataLength;
				}

				return dataLength;
			}
		}

		public class NativeSubscriptionItems : System.Collections.ICollection
		{
			private Endian m_Endian = Endian.Little;
			private ArrayList myArrayList = new ArrayList();

			internal NativeSubscriptionItems(Endian endian)
			{
				this.m_Endian = endian;
			}

			internal Boolean ParseItems(BinaryReader reader, Int32 length, Endian endian)
			{
				int configurationLength = 0;

				// Each parsed dot advances the count by its header plus data length, so the loop
				// ends once the given byte count is reached or passed.
				while (configurationLength < length)
				{
					IDot dot = DotHelper.Parse(reader, endian);

					if (dot != null)
					{
						// Parsed items go straight into the list, bypassing Add, so OnItemAdded is
						// not called for them.
						SubscriptionItem item = new SubscriptionItem(dot, endian);
						configurationLength += (dot.HeaderLength + dot.DataLength);

						myArrayList.Add(item);
					}
				}

				return true;
			}

			internal Boolean WriteItems(BinaryWriter writer)
			{
				// Stops at the first item that fails to write, leaving earlier items already
				// written.
				foreach (SubscriptionItem item in this)
				{
					if (!item.Data.Write(writer))
						return false;
				}

				return true;
			}

			protected void OnItemAdded(SubscriptionItem value)
			{

			}

			protected void OnItemRemoved(SubscriptionItem value)
			{

			}

			public void Add(String url, UInt64 trackPid)
			{
				SubscriptionItem item = new SubscriptionItem(url, trackPid, this.m_Endian);
				this.Add(item);
			}

			private void Add(SubscriptionItem value)
			{
				this.myArrayList.Add(value);
				this.OnItemAdded(value);
			}

			public bool Contains(UInt64 trackPid)
			{
				return (this.Find(trackPid) != null);
			}

			public SubscriptionItem Find(UInt64 trackPid)
			{
				foreach (SubscriptionItem item in this.myArrayList)
				{
					if (item.TrackPId == trackPid)
						return item;
				}

				return null;
			}

			public SubscriptionItem Find(String feedUrl)
			{
				foreach (SubscriptionItem item in this.myArrayList)
				{
					// Comparison ignores case under the invariant culture; the first match wins.
					if (String.Equals(item.Url, feedUrl, StringComparison.InvariantCultureIgnoreCase))
						return item;
				}

				return null;
			}

			public bool Remove(UInt64 trackPid)
			{
				SubscriptionItem item = this.Find(trackPid);
				// A PID with no match gives a null item, which Remove reports as false.
				return this.Remove(item);
			}

			public bool Remove(SubscriptionItem item)
			{
				if (item != null)
				{
					this.myArrayList.Remove(item);
					return true;
				}

				return false;
			}

			public bool RemoveAt(int index)
			{
				if (index < 0 || index >= this.myArrayList.Count) { throw new System.ArgumentOutOfRangeException(); }

				SubscriptionItem item = (SubscriptionItem) this.myArrayList[index];
				return this.Remove(item);
			}

			public System.Collections.IEnumerator GetEnumerator()
			{
				return this.myArrayList.GetEnumerator();
			}

			public SubscriptionItem this[int index]
			{
				get { return (SubscriptionItem) this.myArrayList[index]; }
			}

			public void CopyTo(System.Array array, int index)
			{
				this.myArrayList.CopyTo(array, index);
			}

			public int Count
			{
				get { return this.myArrayList.Count; }
			}

			public bool IsSynchronized
			{
				get { return this.myArrayList.IsSynchronized; }
			}

			public object SyncRoot
			{
				get { return this.myArrayList.SyncRoot; }
			}
		}
	}
}
