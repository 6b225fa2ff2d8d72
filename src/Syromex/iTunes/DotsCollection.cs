/*
 * Holds a container's child records in order, parses them from a bounded span of the stream and
 * writes them back in the same order. Add and Remove notify the owning container, which
 * ContentDotContainer uses to track its child count.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Syromex.iTunes
{
    public class DotsCollection:System.Collections.ICollection
    {
        List<IDot> dots;
        IDotContainer parent;
        
        internal DotsCollection(IDotContainer parent)
        {
            this.parent = parent;

            dots = new List<IDot>();
        }

        /// <summary>
        /// Counts each child's header plus data rather than the bytes actually consumed. A span of
        /// 100 holding children of 40 and 60 stops after two.
        /// </summary>
        internal bool Parse(BinaryReader reader, long bytesToRead, Endian endian)
        {
            int read = 0;

            while (read < bytesToRead)
            {
                IDot item = DotHelper.Parse(reader, endian);
                if (item != null)
                {
                    int itemLength = item.HeaderLength + item.DataLength;
                    // A non-positive size would never advance the count. A stored total of 0 still
                    // counts as the header size, 8 or 20.
                    if (itemLength <= 0)
                        throw new InvalidDataException(
                            $"Invalid chunk length [{itemLength}] at [0x{item.Offset:x6}]"
                        );

                    read += itemLength;
                    dots.Add(item);
                }
            }

            return true;
        }

        public bool Write(BinaryWriter writer)
        {
            // Stops at the first child whose Write returns false, leaving any earlier bytes in the
            // stream.
            foreach (IDot dot in dots)
            {
                if (!dot.Write(writer))
                    return (false);
            }

            return true;
        }

        public bool Add(IDot value)
        {
            dots.Add(value);

            // Notifies after adding, so the parent sees the new Count.
            parent.OnDotAdd(value);            

            return true;
        }

        public bool Contains(IDot value)
        {
            return dots.Contains(value);
        }

        /// <summary>
        /// Unlike Add and Remove, this does not notify the parent, so a count kept by the parent
        /// stays as it was.
        /// </summary>
        public void Clear()
        {
            dots.Clear();
        }

        public bool Remove(IDot value)
        {
            bool res = dots.Remove(value);
            // The parent is notified even when value was not in the list.
            parent.OnDotRemoved(value);            

            return res;
        }

        /// <summary>
        /// Returns the first child whose signature matches, ignoring case, or null.
        /// </summary>
        public IDot Find(String sign)
        {
            foreach (IDot item in dots)
            {
                if (String.Equals(item.Signature, sign, StringComparison.InvariantCultureIgnoreCase))
                    return item;
            }

            return null;
        }

        /// <summary>
        /// This also skips the parent notification.
        /// </summary>
        public void RemoveAt(int index)
        {
            dots.RemoveAt(index);
        }

        public IDot this[int index]
        {
            get
            {
                return dots[index];
            }
        }   

        #region ICollection Members

        public void CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)dots).CopyTo(array, index);
        }

        public int Count
        {
            get { return dots.Count; }
        }

        public bool IsSynchronized
        {
            get { return ((System.Collections.ICollection)dots).IsSynchronized; }
        }

        public object SyncRoot
        {
            get { return ((System.Collections.ICollection)dots).SyncRoot; }
        }

        #endregion

        #region IEnumerable Members

        public System.Collections.IEnumerator GetEnumerator()
        {
            return dots.GetEnumerator();
        }

        #endregion
    }
}
