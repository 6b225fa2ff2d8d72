/*
 * Holds change-tracking items and attaches each one to itself, so the items report their state and
 * raise change and commit events through it. Add and Insert attach the item and notify. Remove,
 * RemoveAt and Clear call Delete instead of taking items out, so Added items leave at once while
 * others stay as Deleted until AcceptChanges removes them through ListRemove. The List-prefixed
 * methods change the underlying list directly without events. Items are stored as T and exposed as
 * TI.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
	public class DataItemList<T, TI> : DataItemListInternal, IDataItemList, IList<TI>, ICollection where T : IDataItem, TI
	{
		public DataItemList()
			: base()
		{
			list = new List<T>();
		}

		internal override void ListRemove(IDataItem item)
		{
			list.Remove((T)item);
		}

		public void ListSort(Comparison<T> comparison)
		{
			list.Sort(comparison);
		}

		public void ListSort(IComparer<T> comparer)
		{
			list.Sort(comparer);
		}

		public void AcceptChanges()
		{
			// Copies to an array first, because accepting a Deleted item removes it from list,
			// which would break a live enumeration.
			T[] items = list.ToArray();
			foreach (T item in items)
				item.AcceptChanges();
		}

		public void AcceptChanges(DataItemState states)
		{
			T[] items = list.ToArray();
			foreach (T item in items)
			{
				if ((item.ItemState & states) != 0)
					item.AcceptChanges();
			}
		}

		public void RejectChanges()
		{
			T[] items = list.ToArray();
			foreach (T item in items)
				item.RejectChanges();
		}

		/// <summary>
		/// Given a parent item's state, Added returns every item, Modified returns only the changed
		/// ones, and anything else returns an empty array.
		/// </summary>
		public T[] GetSubChanges(DataItemState mainItemState)
		{
			switch (mainItemState)
			{
				case DataItemState.Added:
					return this.list.ToArray();

				case DataItemState.Modified:
					return this.GetChanges(DataItemState.Added | DataItemState.Deleted | DataItemState.Modified);
			}

			return new T[] {};
		}

		public T[] GetChanges()
		{
			const DataItemState states = DataItemState.Added | DataItemState.Deleted | DataItemState.Modified;

			return this.GetChanges(states);
		}

		public void SetModified()
		{
			// Throws from the first item that is neither Added nor Unchanged, leaving the earlier
			// items already marked Modified.
			foreach (T item in this.list)
				item.SetModified();
		}

		public bool Modified	
		{
			get	
			{ 
				const DataItemState states = DataItemState.Added | DataItemState.Deleted | DataItemState.Modified;
				foreach (T item in this.list)
				{
					if ((item.ItemState & states) != 0)
						return true;
				}
				return false;
			}
		}

		public T[] GetChanges(DataItemState states)
		{
			List<T> changedItems = new List<T>(this.Count);
			foreach (T item in this.list)
			{
				if ((item.ItemState & states) != 0)
					changedItems.Add(item);
			}
			return changedItems.ToArray();
		}

		public void ListAdd(T item)
		{
			item.Attach(this);

			// add item to list

			list.Add(item);
		}

		public void ListRemove(T item)
		{
			list.Remove(item);
		}

		public void ListRemoveAt(int index)
		{
			list.RemoveAt(index);
		}

		/// <summary>
		/// Drops every item without events or Delete calls, bumping the version first.
		/// </summary>
		public void ListClear()
		{
			IncVersion();
			list.Clear();
		}

		/// <summary>
		/// Attaches before the events so handlers already see the item attached; a fresh item with
		/// no original reads Added.
		/// </summary>
		private void AddInternal(T item)
		{
			item.Attach(this);

			this.NotifyItemChanging(item, DataItemAction.Add);
			this.ListAdd(item);
			this.NotifyItemChanged(item, DataItemAction.Add);
		}

		private void RemoveInternal(T item)
		{
			item.Delete();
		}

		// IList<T> members


		public virtual void Add(T item)
		{
			AddInternal(item);
		}

		public void Add(TI item)
		{
			this.Add((T)item);
		}

		public void Insert(int index, T item)
		{
			item.Attach(this);

			this.NotifyItemChanging(item, DataItemAction.Add);
			this.list.Insert(index, item);
			this.NotifyItemChanged(item, DataItemAction.Add);
		}

		public void Insert(int index, TI item)
		{
			this.Insert(index, (T)item);
		}

		/// <summary>
		/// Returns true when found, even though a non-Added item stays in the list marked Deleted.
		/// </summary>
		public bool Remove(TI item)
		{
			int i = IndexOf(item);
			bool rc = (i >= 0);

			if (rc)
				this.RemoveInternal((T)item);

			return rc;
		}

		public void RemoveAt(int index)
		{
			this.RemoveInternal(list[index]);
		}

		public void Clear()
		{
			// Walks backwards because deleting an Added item removes it and shifts later indices;
			// exceptions from any single Delete are swallowed so the remaining items are still
			// processed.
			for (int i = list.Count - 1 ; i >= 0 ; --i)
			{
				try
				{
					this.RemoveInternal(list[i]);
				}
				catch
				{
				}
			}
		}

		public int IndexOf(TI item)
		{
			return list.IndexOf((T)item);
		}

		public bool Contains(TI item)
		{
			return list.Contains((T)item);
		}

		public T[] ToArray()
		{
			return list.ToArray();
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			list.CopyTo(array, arrayIndex);
		}

		public void CopyTo(TI[] array, int arrayIndex)
		{
			for (int i = 0 ; i < list.Count ; i++)
				array[i + arrayIndex] = list[i];
		}

		public void CopyTo(Array array, int arrayIndex)
		{
			((ICollection)list).CopyTo(array, arrayIndex);
		}

		public TI this[int index]
		{
			get	{ return list[index]; }

			// Replaces the slot without attaching the item or raising events.
			set	{ list[index] = (T)value; }
		}

		public R[] GetRecords<R>() where R : DataRecord
		{
			R[] a = new R[this.Count];
			int i = 0;
			// Deleted items still in the list contribute their original record; a record that
			// isn't an R throws InvalidCastException.
			foreach (IDataItem item in this)
				a[i++] = (R)item.Record;
			return a;
		}
		

		public int Count
		{
			get { return list.Count; }
		}

		public int ExitsCount
		{
			get
			{
				int count = 0;
				foreach (IDataItem item in this.list)
				{
					// Counts only Unchanged and Modified, so Added and Deleted items are left out.
					switch (item.ItemState)
					{
						case DataItemState.Unchanged:
						case DataItemState.Modified:
							count++;
							break;
					}
				}
				return count;
			}
		}

		public bool IsReadOnly
		{
			get { return ((IList)list).IsReadOnly; }
		}

		public bool IsSynchronized
		{
			get { return ((IList)list).IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return ((IList)list).SyncRoot; }
		}

		// member variables

		private List<T> list;


		// IEnumerable members

		System.Collections.Generic.IEnumerator<TI> IEnumerable<TI>.GetEnumerator()
		{
			// Wraps the list's enumerator so items come out typed as TI.
			return new TIEnumerator(this.list.GetEnumerator());
		}

		[Serializable()]
		public struct TIEnumerator : System.Collections.Generic.IEnumerator<TI>
		{
			internal TIEnumerator(IEnumerator<T> list)
			{
				this.list = list;
			}

			public void Dispose()
			{
			}

			public bool MoveNext()
			{
				return list.MoveNext();
			}

			public TI Current
			{
				get { return list.Current; }
			}

			object IEnumerator.Current
			{
				get { return list.Current; }
			}

			void IEnumerator.Reset()
			{
				list.Reset();
			}

			private IEnumerator<T> list;
		}

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return list.GetEnumerator();
		}

		#endregion
	}
}
