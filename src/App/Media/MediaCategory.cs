/*
 * Immutable record of one media category: the constructor stores its id, title and type, and the
 * read-only properties expose them to the category list and to lookups by integer id.
 */
using ZALRELIN.Device;
namespace App.Media {
    internal class MediaCategory : IMediaCategory, IIntIdKeyDataItem {
        private int id;
        private string title;
        private MediaCategoryType categoryType;

        public MediaCategory(int id, string title, MediaCategoryType categoryType) {
            this.id = id;
            this.title = title;
            this.categoryType = categoryType;
        }

        #region IMediaCategory Members

        public string Title {
            get { return title; }
        }

        public MediaCategoryType CategoryType {
            get { return categoryType; }
        }

        #endregion

        #region IIntIdKeyDataItem Members

        /// <summary>
        /// Holds whatever the creator passed in; MediaCategoryList uses the category's position in
        /// its list.
        /// </summary>
        public int Id {
            get { return id; }
        }

        #endregion
    }
}
