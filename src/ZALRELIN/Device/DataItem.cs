/*
 * Tracks edits to one record in up to three snapshots (original, current and proposed) and works
 * out the item's state only from which of them are null and whether original and current are the
 * same reference. An owning list is attached, and the state-changing calls raise Changing and
 * Changed notifications through it. An edit goes BeginEdit, then a change to Record, then EndEdit
 * or CancelEdit. AcceptChanges makes current the new original and RejectChanges puts the original
 * back. Accepting a Deleted item, rejecting an Added one or deleting an Added one removes the item
 * from its list.
 */
#region Using directives

using System;

#endregion

namespace ZALRELIN.Device
{
	/// <summary>
	/// Record base whose Clone is a shallow member-wise copy, so a proposed edit copy shares any
	/// reference-type fields with the record it came from.
	/// </summary>
	public class DataRecord : ICloneable
	{
		public DataRecord() {}

		public virtual object Clone()
		{
			return this.MemberwiseClone();
		}
	}

	/// <summary>
	/// Summary description for DataItem.
	/// </summary>
	public abstract class DataItem<T> : IDataItem where T : class, ICloneable, new()
	{
		public DataItem()
			: this(default(T)) {}

		/// <summary>
		/// A null record becomes a fresh T, so current is never empty at the start; with no
		/// original, the item reads Added once attached.
		/// </summary>
		public DataItem(T record)
		{
			if (record == null)
				record = new T();

			this.currentValues = record;
		}

		#region Interface IDataItem members

		public void Attach(DataItemListInternal owner)
		{
			this.ownerList = owner;
		}

		/// <summary>
		/// Only current survives, so a later Attach finds no original and the item reads Added.
		/// </summary>
		public void Detach()
		{
			this.proposedValues = default(T);
			this.originalValues = default(T);
			this.ownerList = null;
		}

		#endregion

		#region Editing members

		// Edit Item

		public void BeginEdit()
		{
			// A pending proposal is kept rather than copied again. Added items get no copy, so
			// Record returns current and edits land in it directly.
			if (this.proposedValues == null)
				if (this.ItemState != DataItemState.Added)
					this.proposedValues = CloneItem(this.currentValues);
		}

		/// <summary>
		/// Does nothing while detached, without a proposal, or when Deleted. Swapping in the
		/// proposal makes current a new reference, which turns Unchanged into Modified.
		/// </summary>
		public void EndEdit()
		{
			if (this.ownerList != null)
				if (this.currentValues != null && this.proposedValues != null)
				{
					this.ownerList.NotifyItemChanging(this, DataItemAction.Change);
					this.currentValues = this.proposedValues;
					this.proposedValues = default(T);
					this.ownerList.NotifyItemChanged(this, DataItemAction.Change);
				}
		}

		public void CancelEdit()
		{
			this.proposedValues = default(T);
		}

		// AcceptChanges

		public virtual void AcceptChanges()
		{
			this.EndEdit();

			if (this.ownerList != null)
			{
				bool isAccepted = this.currentValues != this.originalValues;
				if (isAccepted)
				{
					// save original state

					DataItemState oldState = this.ItemState;

					this.ownerList.NotifyItemChanging(this, DataItemAction.Commit);

					// Current is null here, so the original data is parked in proposed and Record
					// still returns it after the item leaves the list.
					if (oldState == DataItemState.Deleted)
						this.proposedValues = this.currentValues == null ? this.originalValues : this.currentValues;
					// Now original and current are one reference, which reads Unchanged; for a
					// deleted item both are null, which reads Detached.
					this.originalValues = this.currentValues;
					this.ownerList.NotifyItemChanged(this, DataItemAction.Commit);
					this.ownerList.NotifyItemCommiting(this, oldState);

					// update internal state
					switch (oldState)
					{
						case DataItemState.Deleted:
							// move to the Detached state

							this.currentValues = default(T);
							this.ownerList.ListRemove(this);
							break;
					}

					this.ownerList.NotifyItemCommited(this, oldState);
				}
			}
		}

		//  RejectChanges

		public void RejectChanges()
		{
			this.CancelEdit();

			if (this.ownerList != null)
			{
				bool isRejected = this.currentValues != this.originalValues;
				if (isRejected)
				{
					// save original state

					DataItemState oldState = this.ItemState;

					this.ownerList.NotifyItemChanging(this, DataItemAction.Rollback);

					// restore original values

					if (this.originalValues != null)
						this.currentValues = this.originalValues;

					this.ownerList.NotifyItemChanged(this, DataItemAction.Rollback);

					// update internal state

					switch (oldState)
					{
						case DataItemState.Added:
							// move to the detached state

							this.currentValues = default(T);
							this.ownerList.ListRemove(this);
							break;
					}
				}
			}
		}

		// Delete/Undelete item

		public void Delete()
		{
			if (this.ownerList != null)
			{
				// no delete if item already deleted

				bool isExisting = this.currentValues != null;
				if (isExisting)
				{
					// save original state

					DataItemState oldState = this.ItemState;

					this.OnItemChanging(DataItemAction.Delete);
					this.ownerList.NotifyItemChanging(this, DataItemAction.Delete);

					// actually delete

					if (this.originalValues == null)
						this.originalValues = this.currentValues;
					// Unchanged and Modified items keep their original and read Deleted; an Added
					// item had none, so current was first moved into original.
					this.currentValues = default(T);

					this.ownerList.NotifyItemChanged(this, DataItemAction.Delete);
					this.OnItemChanged(DataItemAction.Delete);

					// update internal state

					switch (oldState)
					{
						// An Added item is dropped at once: its data moves to proposed so Record
						// still returns it, clearing original makes it Detached, and it leaves the
						// list.
						case DataItemState.Added:
							// move to the detached state

							this.proposedValues = this.originalValues;
							this.originalValues = default(T);
							this.ownerList.ListRemove(this);
							break;
					}
				}
			}
		}

		//SetAdded

		public void SetAdded()
		{
			// Detached items also throw here, so ownerList is non-null below; clearing original
			// turns the item Added.
			if (this.ItemState != DataItemState.Unchanged)
				throw new InvalidOperationException(Strings.NotUnchanged);

			this.OnItemChanging(DataItemAction.Add);
			this.ownerList.NotifyItemChanging(this, DataItemAction.Add);

			this.originalValues = default(T);

			this.ownerList.NotifyItemChanged(this, DataItemAction.Add);
			this.OnItemChanged(DataItemAction.Add);
		}

		//SetModified

		public void SetModified()
		{
			// Current becomes a clone of original, so the references differ and the item reads
			// Modified even though the values are equal; Added items are left as they are.
			if (this.ItemState != DataItemState.Added)
			{
				if (this.ItemState != DataItemState.Unchanged)
					throw new InvalidOperationException(Strings.NotUnchanged);

				this.OnItemChanging(DataItemAction.Change);
				this.ownerList.NotifyItemChanging(this, DataItemAction.Change);

				this.currentValues = this.CloneItem(this.originalValues);

				this.ownerList.NotifyItemChanged(this, DataItemAction.Change);
				this.OnItemChanged(DataItemAction.Change);
			}
		}

		/// <summary>
		/// Subclass hooks called by Delete, SetAdded and SetModified, but not by edits, commits or
		/// rollbacks.
		/// </summary>
		protected virtual void OnItemChanging(DataItemAction action)
		{
		}

		protected virtual void OnItemChanged(DataItemAction action)
		{
		}

		//Modified

		public bool Modified
		{
			get
			{
				const DataItemState states = DataItemState.Added | DataItemState.Deleted | DataItemState.Modified;
				return (this.ItemState & states) != 0;
			}
		}

		#endregion

		#region Members that returns true if item exists

		public virtual T Record
		{
			get
			{
				if (this.proposedValues != null)
					return this.proposedValues;
				else if (this.currentValues != null)
					return this.currentValues;
				else if (this.originalValues != null)
					return this.originalValues;
				else
					return null;
			}
			set
			{
				// Also replaces a pending proposal so that EndEdit can't overwrite the new value;
				// raises no notifications.
				if (proposedValues != null)
					this.proposedValues = value;
				this.currentValues = value;
			}
		}

		object IDataItem.Record
		{
			get
			{
				return this.Record;
			}
		}

		object IDataItem.OriginalRecord
		{
			get
			{
				return this.OriginalRecord;
			}
		}

		//orginal record

		public T OriginalRecord
		{
			get
			{
				if (this.originalValues == null)
					throw new InvalidOperationException("Item is not Modified or Deleted");

				return this.originalValues;
			}
		}

		public T CurrentRecord
		{
			get
			{
				if (this.currentValues == null)
					throw new InvalidOperationException("Item is Deleted or Detached");

				return this.currentValues;
			}
		}

		/// <summary>
		/// status
		/// </summary>
		public DataItemState ItemState
		{
			get
			{
				// E.g. original=A, current=A is Unchanged; A and B is Modified; null and B is
				// Added; A and null is Deleted; both null is Detached even while attached.
				if (this.ownerList == null)
					return DataItemState.Detached;
				else if (this.originalValues == this.currentValues)
					return (this.originalValues == null) ? DataItemState.Detached : DataItemState.Unchanged;
				else if (this.originalValues == null)
					return DataItemState.Added;
				else if (this.currentValues == null)
					return DataItemState.Deleted;
				else
					return DataItemState.Modified;
			}
		}

		//Exists

		public bool ItemExists
		{
			get
			{
				DataItemState state = this.ItemState;
				return state == DataItemState.Added || state == DataItemState.Modified || state == DataItemState.Unchanged;
			}
		}

		//HasChanges
		
		public bool HasChange
		{
			get { return this.originalValues != this.currentValues; }
		}

		#endregion

		#region memebers

		/// <summary>
		/// pointer
		/// </summary>
		protected DataItemListInternal ownerList;

		#endregion

		#region private methods

		/// <summary>
		/// clone items
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		private T CloneItem(T values)
		{
			if (values != null)
				return (T)values.Clone();
			else
				return null;
		}

		#endregion

		#region private members

		// private instance variables

		private T originalValues;	// original values
		private T currentValues;	// current values
		private T proposedValues;	// proposed values

		#endregion
	}
}
