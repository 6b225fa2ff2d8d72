/*
 * Declares a read-only device-information dictionary with string keys, object values and
 * non-generic enumeration.
 */
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    public interface IDeviceInfoDictionary : System.Collections.ICollection
    {
        System.Collections.ICollection Keys { get; }

        System.Collections.ICollection Values { get; }

        System.Collections.IDictionaryEnumerator GetEnumerator();

        bool ContainsKey(string key);

        bool ContainsValue(object value);

        /// <summary>
        /// TryGetValue signals a missing key through its bool result instead of relying on the
        /// indexer.
        /// </summary>
        bool TryGetValue(string key, out object value);

        object this[string key] { get; }
    }
}
