/*
 * Event data for one page of a paged sync read: page index, page count, page size, total and that
 * page's items, all fixed at construction. No value is checked against the others.
 */
namespace ZALRELIN.Device
{
    using System;
    using System.Collections;

    /// <summary>
    /// 同步分页读取事件参数类。
    /// </summary>
    public class SyncPageReadEventArgs : EventArgs
    {
        private int _pageIndex;
        private int _pageCount;
        private int _pageSize;
        private int _total;
        private ICollection _items=null;

        public SyncPageReadEventArgs(int pageIndex, int pageCount, int pageSize, int total, ICollection items)
        {
            this._pageIndex = pageIndex;
            this._pageCount = pageCount;
            this._pageSize = pageSize;
            this._total = total;
            this._items = items;
        }

        public int PageCount
        {
            get { return _pageCount; }
        }

        public int PageIndex
        {
            get { return _pageIndex; }
        }

        public int PageSize
        {
            get { return _pageSize; }
        }

        public int Total
        {
            get { return _total; }
        }

        /// <summary>
        /// Page indexes are zero-based, so index 0 is the first page.
        /// </summary>
        public bool IsFirstPage
        {
            get { return _pageIndex == 0; }
        }

        /// <summary>
        /// True when there are no pages, or when the index is at or past the last page. For
        /// example, pageCount 3 gives true for index 2, and a single page is both first and last.
        /// </summary>
        public bool IsLastPage
        {
            get { return _pageCount == 0 || _pageIndex >= _pageCount - 1; }
        }

        public ICollection Items
        {
            get
            {
                return this._items;
            }
        }
    }
}
