/*
 * Read-only pairing of a numeric id and a title, exposed as an audio category. The id serves as
 * the long key for keyed data lookups.
 */
using System.Runtime;
using ZALRELIN.Device;

namespace App.Media
{
    class CategoryEntry: IAudioCategory, ILongIdKeyDataItem
    {
        long id;
        string title;

        public CategoryEntry(long id, string title)
        {
            this.id = id;
            this.title = title;
        }

        #region IAudioCategory Members

        public string Title
        {
            get
            {
                return title;
            }
        }

        #endregion

        #region ILongIdKeyDataItem Members

        public long Id
        {
            get
            {
                return id;
            }
        }

        #endregion
    }
}
