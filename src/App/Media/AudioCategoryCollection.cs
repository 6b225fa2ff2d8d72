/*
 * Keeps CategoryEntry objects in insertion order in a private List and exposes them through
 * IAudioCategoryList and the non-generic ICollection and IEnumerable. Title lookup and every
 * collection member forward to that one list, so ordering, counts, copying and synchronization
 * behave exactly as List<T> does.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ZALRELIN.Device;

namespace App.Media
{
    internal class AudioCategoryCollection : IAudioCategoryList, ICollection, IEnumerable
    {
        private List<CategoryEntry> m_categorys;

        public AudioCategoryCollection()
        {
            m_categorys = new List<CategoryEntry>();
        }

        /// <summary>
        /// Count is read before the append, so the returned value is the new entry's index: adding
        /// to an empty collection returns 0, and a second Add returns 1.
        /// </summary>
        public int Add(CategoryEntry category)
        {
            int index = m_categorys.Count;
            m_categorys.Add(category);
            return index;
        }

        #region IAudioCategoryList Members

        IAudioCategory IAudioCategoryList.Find(string title)
        {
            return FindByTitle(title);
        }

        /// <summary>
        /// Linear scan in insertion order that returns the first entry whose Title equals the
        /// argument under ordinal, case-sensitive string equality, or null when nothing matches. A
        /// null title matches an entry whose Title is null.
        /// </summary>
        public CategoryEntry FindByTitle(string title)
        {
            foreach (CategoryEntry category in this)
            {
                if (category.Title == title)
                {
                    return category;
                }
            }

            return null;
        }

        #region IAudioCategoryList Members

        public void Clear()
        {
            m_categorys.Clear();
        }

        /// <summary>
        /// The cast means any IAudioCategory that is not a CategoryEntry throws
        /// InvalidCastException. A null argument casts cleanly and is passed through to the list.
        /// </summary>
        public void Remove(IAudioCategory value)
        {
            m_categorys.Remove((CategoryEntry)value);
        }

        public void RemoveAt(int index)
        {
            m_categorys.RemoveAt(index);
        }

        /// <summary>
        /// Read-only; an index outside 0 to Count - 1 throws ArgumentOutOfRangeException from the
        /// list.
        /// </summary>
        public IAudioCategory this[int index]
        {
            get { return m_categorys[index]; }
        }

        #endregion

        #region ICollection Members

        public void CopyTo(Array array, int index)
        {
            ((ICollection)m_categorys).CopyTo(array, index);
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return m_categorys.GetEnumerator();
        }

        #endregion

        #endregion

        #region IAudioCategoryList Members


        public bool Contains(IAudioCategory value)
        {
            return m_categorys.Contains((CategoryEntry)value);
        }

        #endregion

        #region ICollection Members

        public int Count
        {
            get { return m_categorys.Count; }
        }


        public bool IsSynchronized
        {
            get { return ((ICollection)m_categorys).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return ((ICollection)m_categorys).SyncRoot; }
        }

        #endregion
    }
}
