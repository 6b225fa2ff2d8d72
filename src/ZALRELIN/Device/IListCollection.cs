/*
 * Declares a non-generic list surface similar to IList, with a read-only indexer, a Remove that
 * returns nothing, and no Add or Insert.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IListCollection : System.Collections.ICollection
    {
        bool IsFixedSize { get; }
        bool IsReadOnly { get; }
        object this[int index] { get; }
        void Clear();
        bool Contains(object value);
        int IndexOf(object value);
        void Remove(object value);
        void RemoveAt(int index);
    }
}
