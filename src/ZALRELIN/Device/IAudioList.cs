/*
 * Declares the audio file collection: Add takes a destination file name and optionally a category,
 * and Find looks up by path or by object id.
 */
using System.Collections;

namespace ZALRELIN.Device
{
    public interface IAudioList : ICollection
    {
        IAudio Add(string destFileName);
        IAudio Add(string destFileName, MediaCategoryType category);
        IAudio Find(string path);
        /// <summary>
        /// A string argument binds to the path overload, so an id held as a string must be cast to
        /// object to reach this one.
        /// </summary>
        IAudio Find(object id);
        bool Contains(IAudio value);
        void Clear();
        bool Remove(IAudio value);
        void RemoveAt(int index);
        IAudio this[int index] { get; }
    }
}
