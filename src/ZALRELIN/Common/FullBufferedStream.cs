/*
 * Copies a source stream lazily into a FileMappingStream, page by page, and serves reads from that
 * copy. Before each read, CheckBuffered works out which pages of UnitCount bytes the read covers
 * and copies only the ones not yet marked in m_bufferedPages from the source. Writes go to the
 * source first and then to the mapping at the same offset, so both keep the same bytes.
 * BufferedProgressChanged reports how many pages have been copied as a percentage, raised at most
 * once every 50 milliseconds.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace ZALRELIN.Common
{
    public class FullBufferedStream : Stream, Syromex.COM.IMemoryAccessStream, IBufferedStream
    {
        /// <summary>
        /// Holds the copy of the source. Reads and writes share its position, so every seek
        /// followed by a read or write on it must stay together under m_lock.
        /// </summary>
        private FileMappingStream m_mappingStream;
        private bool m_owned;
        private Stream m_sourceStream;
        private long m_position = 0;
        private long m_sourceLength = 0;
        /// <summary>
        /// Counts pages stored. When the source cannot seek, pages are filled strictly in order, so
        /// this is also the index of the next page to copy.
        /// </summary>
        private int m_bufferedCount = 0;
        private int m_progressPercentage = 0;
        private int m_lastTickCount = 0;
        /// <summary>
        /// One bit per page of UnitCount bytes, true once the page has been copied. Its SyncRoot
        /// guards the bits separately from m_lock.
        /// </summary>
        private BitArray m_bufferedPages;
        private static readonly int UnitCount = FileMappingStream.MinPageSize;
        private object m_lock = new object();

        public FullBufferedStream(Stream sourceStream) : this(sourceStream, true)
        {

        }

        public FullBufferedStream(Stream sourceStream, bool owned)
        {
            m_sourceStream = sourceStream;
            m_owned = owned;
            m_sourceLength = sourceStream.Length;
            m_mappingStream = new FileMappingStream(sourceStream.Length);
            // Page count rounds up, so a partial last page still gets a bit: 2.5 pages of data
            // give 3 bits.
            m_bufferedPages = new BitArray((int)((m_sourceLength + UnitCount - 1) / UnitCount));
        }

        #region BufferedStream...
        /// <summary>
        /// Returns the source unchanged when it already reports Full or Mapping buffering.
        /// Otherwise it wraps the source, and the wrapper closes the source on dispose when owned
        /// is true.
        /// </summary>
        public static Stream Buffered(Stream source, bool owned)
        {
            var level = BufferedStreamHelper.GetBufferedLevel(source);
            if (level == StreamBufferedLevel.Full || level == StreamBufferedLevel.Mapping) return source;

            var bufferedStream = source as FullBufferedStream;
            if (bufferedStream == null)
            {
                bufferedStream = new FullBufferedStream(source, owned);
            }
            return bufferedStream;
        }

        public static Stream Buffered(Stream source)
        {
            return Buffered(source, true);
        }

        public static Stream Buffered(Stream source, FileOptions options)
        {
            // Wraps only when no options are set, or when RandomAccess is set without
            // WriteThrough. Any other combination returns the source as is.
            if (options == FileOptions.None
                || ((options & FileOptions.RandomAccess) == FileOptions.RandomAccess
                    && (options & FileOptions.WriteThrough) == 0))
            {
                return Buffered(source);
            }
            else
				return source;
		}
        #endregion BufferedStream...

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                var sourceStream = m_sourceStream;
                // A source that is not owned is left open. The mapping copy is disposed in either
                // case.
                if (sourceStream != null && m_owned)
                {
                    try
                    {
                        if (sourceStream.CanWrite)
                            this.Flush();
                    }
                    finally
                    {
                        sourceStream.Close();
                    }
                }

                m_mappingStream.Dispose();
            }

            base.Dispose(disposing);
        }

        internal static void ThrowStreamDisposed()
        {
            throw new ObjectDisposedException(null, FileHelper.StreamClosedError);
        }

        private void CheckDisposed()
        {
            if (m_sourceStream == null) ThrowStreamDisposed();
        }

        public StreamBufferedLevel BufferedLevel
        {
            get { return StreamBufferedLevel.Full; }
        }   

        private bool IsPageBuffered(int index)
        {
            lock (m_bufferedPages.SyncRoot)
			{
				return m_bufferedPages[index];
			}
		}

		/// <summary>
		/// Reads up to count pages starting at page index and stores them at the same byte offset
		/// in the mapping. Returns the number of pages actually read, rounded up, or -1 when the
		/// source yields nothing. A source that cannot seek is read from its current position, so
		/// callers must request pages in order.
		/// </summary>
		private int StoreAndSetBufferedPage(int index, int count)
		{
			var retCount = count;
			long pos = (long)index * UnitCount;
			if (m_sourceStream.CanSeek) m_sourceStream.Position = pos;

			byte[] buf = new byte[UnitCount * count];
			int value = m_sourceStream.FixSizeRead(buf, 0, UnitCount * count);
            
			// A short read near the end still counts its partial page, so 1.5 pages of bytes mark
			// 2 pages.
			if (value > 0)
				retCount = (value + UnitCount - 1) / UnitCount;
			else 
				return -1;

			lock (m_lock)
			{
				m_mappingStream.Position = pos;
				m_mappingStream.Write(buf, 0, value);
			}

			lock (m_bufferedPages.SyncRoot)
			{
				int i;
				for (i = index; i < index + retCount; i++)
				{
					m_bufferedPages[i] = true;
				}

				// Stops counting once every page is accounted for, which keeps the percentage from
				// going above 100.
				if (m_bufferedCount < m_bufferedPages.Count)
					m_bufferedCount += retCount;
			}

            // BigMul keeps the multiplication by 100 in 64 bits, so a large page count cannot
            // overflow int.
            int percentage = (int)(Math.BigMul(m_bufferedCount, 100) / m_bufferedPages.Count);
			int tickCount = Environment.TickCount;
			if (percentage > m_progressPercentage && tickCount - m_lastTickCount > 50)
			{
				m_lastTickCount = tickCount;
				this.OnBufferedProgressChanged(new ProgressChangedEventArgs(percentage, null));
			}

			return retCount;
		}

        /// <summary>
        /// Splits a run into blocks of at most 256 pages, so each read buffer holds at most 256
        /// pages. Stops early when a block returns nothing, and returns the total number of pages
        /// stored.
        /// </summary>
        private int StoreAndSetBufferedPages(int index, int count)
		{
			int t = 0;

			if (index < 0 || count <= 0) return t;

			int page = 256;
			int j = 0;
			while (j < count)
			{
				int blockCount = page;
				if (j + page > count) 
				    blockCount = count - j;

				int length = StoreAndSetBufferedPage(index + j, blockCount);
				if(length <= 0)
					break;

				j += length;
				t += length;
			}

			return t;
		}

		/// <summary>
		/// Walks pages index through end, clamped to the last page. Each unbroken run of unbuffered
		/// pages becomes one StoreAndSetBufferedPages call, and buffered pages end the current run.
		/// The run still open at the end is stored after the loop.
		/// </summary>
		private void SetPagesBuffered(int index, int count, int setPageCount)
		{
			int i = -1;
			int end = Math.Min(count + index - 1, setPageCount - 1);
			for (int j = index; j <= end; j++)
			{
				CheckDisposed();
				if (IsPageBuffered(j))
				{
					if (i >= 0) 
					{
						int k = j - i;
						StoreAndSetBufferedPages(i, k);
					}
					i = -1;
				}
				else if (i < 0)
					i = j;
			}
			
			if (i >= 0)
			{
				StoreAndSetBufferedPages(i, end - i + 1);
			}
		}

		/// <summary>
		/// With UnitCount U, a read of U bytes at offset 1.5U gives index 1 and a span of 1.5U,
		/// which rounds up to 2 pages: pages 1 and 2. The end is clamped to the source length
		/// first.
		/// </summary>
		private void SetByteBuffered(long value, int count)
        {
			long pos = value + count;
			if (pos > m_sourceLength) pos = m_sourceLength;
			int index = (int)(value / UnitCount);
			long start = ((long)index) * UnitCount;
			int setPageCount = (int)((pos - start + UnitCount - 1) / UnitCount);

			int allPageCount = m_bufferedPages.Count;
			SetPagesBuffered(index, setPageCount, allPageCount);
		}

		/// <summary>
		/// Starts at m_bufferedCount, the next page in order. If it is 3 and the read ends in page
		/// 5, the count is 5-3+1 = 3, which covers pages 3 to 5.
		/// </summary>
		private void CheckAndSetNotBufferedPages(int count)
		{
			int allPageCount = m_bufferedPages.Count;
			int setPageCount = Math.Min(count - m_bufferedCount + 1, allPageCount);
			SetPagesBuffered(m_bufferedCount, setPageCount, allPageCount);
		}

		private void CheckBuffered(int count)
		{
			CheckDisposed();
			if (m_sourceStream.CanSeek)
			{
				SetByteBuffered(m_position, count);
			}
			else
			{
				long pos = m_position + count;
				if (pos > m_sourceLength) pos = m_sourceLength;
				// This is the index of the page holding the read's end, not a page count.
				// CheckAndSetNotBufferedPages adds one to make the range inclusive.
				int setPageCount = (int)(pos / UnitCount);
				CheckAndSetNotBufferedPages(setPageCount);
			}
		}

		public int Read(IntPtr buf, int count)
        {
			if (count <= 0) return 0;

            // m_lock is held from the time the pages are copied until the read finishes, so
            // another thread cannot move the mapping's position in between.
            lock (m_lock)
            {
                CheckBuffered(count);
                m_mappingStream.Seek(m_position, SeekOrigin.Begin);
                int bufferCount = m_mappingStream.Read(buf, count);
                if (bufferCount > 0) m_position += bufferCount;
                return bufferCount;
            }
		}

        /// <summary>
        /// Marshal.Copy makes a managed array for the source stream, while the mapping writes
        /// straight from the pointer.
        /// </summary>
        public int Write(IntPtr buf, int count)
        {
            var writeLen = count;
            if (count > 0)
            {
                byte[] bytes = new byte[count];
                Marshal.Copy(buf, bytes, 0, count);

                m_sourceStream.Seek(m_position, SeekOrigin.Begin);
                m_sourceStream.Write(bytes, 0, count);

                m_mappingStream.Seek(m_position, SeekOrigin.Begin);
                m_mappingStream.Write(buf, count);
                m_position += writeLen;
            }
            return writeLen;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (offset < 0 || offset >= buffer.Length) return -1;
		    
		    lock (m_lock)
            {
                CheckBuffered(count);
                m_mappingStream.Seek(m_position, SeekOrigin.Begin);
                int bufferCount = m_mappingStream.Read(buffer, offset, count);
                if (bufferCount > 0) m_position += bufferCount;
                return bufferCount;
            }
		}

        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckDisposed();

            if (count <= 0) return;

            var cachedOffset = m_position;

            // Write the data down...
            m_sourceStream.Seek(cachedOffset, SeekOrigin.Begin);
			m_sourceStream.Write (buffer, offset, count);

            // The bit array grows with the data. The new bits start false, so a later read of
            // those pages copies them again from the source, which already holds the written
            // bytes.
            var newEnd = cachedOffset + count;
            if (newEnd > m_sourceLength)
            {
                m_mappingStream.SetLength(newEnd);
                m_sourceLength = newEnd;
                lock (m_bufferedPages.SyncRoot)
                {
                    m_bufferedPages.Length = (int)((m_sourceLength + UnitCount - 1) / UnitCount);
                }
            }

            m_mappingStream.Seek(cachedOffset, SeekOrigin.Begin);
			m_mappingStream.Write (buffer, offset, count);

            m_position += count;
        }

        /// <summary>
        /// Positions beyond the end are accepted. Only a negative result throws. End is measured
        /// from m_sourceLength.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (!this.CanSeek) 
				throw new NotSupportedException (FileHelper.CannotSeekError);

            var originpos = this.m_position;
            var newpos = originpos;
			switch (origin)
			{
			case SeekOrigin.Begin:
				newpos = offset;
				break;
			case SeekOrigin.Current:
				newpos += offset;
				break;
			case SeekOrigin.End:
				newpos = this.m_sourceLength + offset;
				break;
			}

			if (newpos < 0L)
			{
				throw new IOException (FileHelper.NegativeSeekError);
			}
			this.m_position = newpos;

			return newpos;
        }

        public override void SetLength(long value)
        {
            this.m_sourceLength = value;
            this.m_sourceStream.SetLength(value);
            this.m_mappingStream.SetLength(value);
            // The new bit array starts with every page unmarked, so all data is copied from the
            // source again when next read.
            this.m_bufferedPages = new BitArray((int)((m_sourceLength + UnitCount - 1) / UnitCount));
        }

        /// <summary>
        /// Occurs when the buffered progress percentage has changed.
        /// </summary>
        public event ProgressChangedEventHandler BufferedProgressChanged;

        /// <summary>
        /// Raises the <see cref="BufferedProgressChanged"/> event.
        /// </summary>
        /// <param name="e">Event data.</param>
        protected void OnBufferedProgressChanged(ProgressChangedEventArgs e)
        {
            // Stores the reported percentage so that StoreAndSetBufferedPage raises the event only
            // when a higher value comes along.
            m_progressPercentage = e.ProgressPercentage;

            var handler = BufferedProgressChanged;
            if (handler != null) handler(this, e);
        }

        #region Stream Properties...

        public override bool CanRead
        {
            get 
            {
                CheckDisposed();
                return m_sourceStream.CanRead;
			}
        }

        /// <summary>
        /// Seeking is served by the mapping copy, so it depends only on whether the source can be
        /// read.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                return CanRead;
            }
        }

        public override bool CanWrite
        {
             get
            {
                CheckDisposed();
                return m_sourceStream.CanWrite;
            }
        }

        public override void Flush()
        {
            CheckDisposed();
            m_sourceStream.Flush();
        }

        public override long Length
        {
            get 
            {
                CheckDisposed();
                // Comes from the source, while Seek from End uses m_sourceLength.
                return m_sourceStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                return m_position;
            }
            set
            {
                Seek(value, SeekOrigin.Begin);
            }
        }
        #endregion Stream Properties...
    }
}
