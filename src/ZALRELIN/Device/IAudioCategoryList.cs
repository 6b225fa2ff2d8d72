/*
 * Declares a collection of audio categories that is searchable by title; unlike the attachment
 * list, its Remove returns no success flag.
 */
using System.Collections;

namespace ZALRELIN.Device
{
    public interface IAudioCategoryList : ICollection
    {
        bool Contains(IAudioCategory value);
        void Clear();
        void Remove(IAudioCategory value);
        void RemoveAt(int index);
        IAudioCategory Find(string title);

        IAudioCategory this[int index] { get; }
    }
}
