/*
 * Wraps the child nodes of a NodeContainer that carry one signature as a list of items, and keeps
 * a separate counter node's header in step with the list length. The constructor walks the
 * children once. It turns each matching child container into an item through the subclass's
 * NewItem and remembers the plain node whose signature matches the counter signature. Add and
 * Remove change the list and the container's children together, and each NodeAdded or NodeRemoved
 * on the container rewrites the count.
 */
using System.Collections;

namespace Syromex.iTunes {

	public abstract class NodeItemsCollection : ICollection {
		protected NodeContainer nodeContainer;
		protected Node elementsCounter = null;
		protected int headLength = 0;
		private ArrayList list = new ArrayList();
		private string serializeName;

		protected Endian endian = Endian.Big;
		
		public NodeItemsCollection(
			NodeContainer nodeContainer,
			string elementSignature,
			string counterSignature,
			string serializeName,
			Endian endian,
			int headLength
		) {
			this.endian = endian;
			this.headLength = headLength;
			this.nodeContainer = nodeContainer;
			// NewItem and ItemAdded are virtual calls made from this base constructor, so a
			// subclass override runs before the subclass's own constructor body.
			foreach ( INode node in nodeContainer.Children ) {
				if ( node is NodeContainer ) {
					NodeContainer childContainer = (NodeContainer)node;
					if ( childContainer.Signature == elementSignature ) {
						IItem newItem = NewItem(childContainer);
						list.Add( newItem );
						ItemAdded(newItem);
					}

				} else if ( node is Node ) {
					// If several children match the counter signature, the last one seen is kept.
					if ( ((Node)node).Signature == counterSignature )
						this.elementsCounter = (Node)node;
				}
			}
			this.serializeName = serializeName;
			nodeContainer.NodeAdded += new NodeEventHandler(this.TreeChanged);
			nodeContainer.NodeRemoved += new NodeEventHandler(this.TreeChanged);
		}

		private void TreeChanged(object sender, NodeEventArgs args) {
			// The count is written into the first four bytes of the counter node's header, so 3
			// items in big-endian become 00 00 00 03.
			EndianAwareBinaryWriter.WriteInt( elementsCounter.Header, 0, this.list.Count, this.endian );
		}

		protected virtual void ItemAdded(IItem newItem) {
		}

		protected virtual void ItemRemoved(IItem itemBeingRemoved) {
		}

		protected void Add(IItem newItem) {
			list.Add(newItem);
			nodeContainer.Children.Add(newItem.Data);
			ItemAdded(newItem);
		}

		public bool Remove(IItem item) {
			list.Remove(item);
			nodeContainer.Children.Remove(item.Data);
			ItemRemoved(item);
			// This returns true even when the item was not in the list.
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

		public string SerializeName {
			get { return serializeName; }
		}
		#endregion
	}
}
