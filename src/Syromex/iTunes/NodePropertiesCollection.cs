/*
 * Collects the child containers of a NodeContainer that carry the property signature as items, in
 * the same way as NodeItemsCollection but without a separate counter node. Here the item count is
 * written into the first four bytes of the owning container's own header whenever that container
 * raises NodeAdded or NodeRemoved. Items are created through the subclass's NewItem during
 * construction. Add and Remove keep the list and the container's children in step.
 */
using System.Collections;

namespace Syromex.iTunes {

	public abstract class NodePropertiesCollection : ICollection {
		protected NodeContainer nodeContainer;
		protected Endian endian;
		private ArrayList list = new ArrayList();

		public NodePropertiesCollection(
			NodeContainer nodeContainer,
			string propertySignature,
			Endian endian
		) {
			this.nodeContainer = nodeContainer;
			this.endian = endian;
			foreach ( INode node in nodeContainer.Children ) {
				// Only child containers are considered, and plain nodes among the children are
				// skipped.
				if ( node is NodeContainer ) {
					NodeContainer childContainer = (NodeContainer)node;
					if ( childContainer.Signature == propertySignature ) {
						IItem newItem = NewItem(childContainer);
						list.Add( newItem );
						ItemAdded(newItem);
					}
				}
			}
			nodeContainer.NodeAdded += new NodeEventHandler(this.TreeChanged);
			nodeContainer.NodeRemoved += new NodeEventHandler(this.TreeChanged);
		}

		private void TreeChanged(object sender, NodeEventArgs args) {
			EndianAwareBinaryWriter.WriteInt( nodeContainer.Header, 0, this.list.Count, this.endian );
		}

		protected virtual void ItemAdded(IItem newItem) {
		}

		protected virtual void ItemRemoved(IItem itemBeingRemoved) {
		}

		protected void Add(IItem newItem) {
			// The list is updated before the child node is added. If that addition raises
			// NodeAdded, the count written already includes the new item.
			list.Add(newItem);
			nodeContainer.Children.Add(newItem.Data);
			ItemAdded(newItem);
		}

		protected bool Remove(IItem item) {
			list.Remove(item);
			nodeContainer.Children.Remove(item.Data);
			ItemRemoved(item);
			return true;
		}

		public bool RemoveAt(int index) {
			IItem item = this[index];
			return Remove(item);
		}

		public IItem this[int index] {
			get { return (IItem) list[index]; }
		}

		#region ICollection Members

		public void CopyTo(System.Array array, int index) {
			((ICollection)list).CopyTo(array, index);
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator() {
			return list.GetEnumerator();
		}

		#endregion

		#region IItemList Members

		protected abstract IItem NewItem(NodeContainer containerData);

		public int Count { get { return list.Count; } }

		public bool IsSynchronized { get { return ((ICollection)list).IsSynchronized; } }

		public object SyncRoot { get { return ((ICollection)list).SyncRoot; } }
		#endregion
	}
}
