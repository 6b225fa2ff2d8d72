/*
 * Builds the set of media categories that a connected device supports and exposes it as a
 * read-only, indexed collection. The constructor reads the device's kind flags once from the
 * library's media source, maps each set flag to a category type, and creates one MediaCategory per
 * type with a localized title. After construction nothing in this class changes the list; the
 * other members only read it or hand out its enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRELIN.Device;
using DORLAVIO.Localization;
namespace App.Media {
    internal class MediaCategoryList : IMediaCategoryList {
        private MediaLibrarySync library;
        private List<IMediaCategory> categories = new List<IMediaCategory>();

        public MediaCategoryList(MediaLibrarySync library) {
            this.library = library;
            // Each check below masks one flag, so several flags can be set at once and each adds
            // its own category; the order of these checks fixes the order of the list.
            List<MediaCategoryType> types = new List<MediaCategoryType>();
            AccessFlags kinds = library.Media.DetectDeviceKinds();
            if((kinds & AccessFlags.Read) == AccessFlags.Read) {
                types.Add(MediaCategoryType.Music);
            }
            if((kinds & AccessFlags.Write) == AccessFlags.Write) {
                types.Add(MediaCategoryType.Movie);
            }
            if((kinds & AccessFlags.Execute) == AccessFlags.Execute) {
                types.Add(MediaCategoryType.Podcast);
            }
            if((kinds & AccessFlags.Create) == AccessFlags.Create) {
                types.Add(MediaCategoryType.AudioBook);
            }
            if((kinds & AccessFlags.Share) == AccessFlags.Share) {
                types.Add(MediaCategoryType.Other);
            }
            if((kinds & AccessFlags.Modify) == AccessFlags.Modify) {
                types.Add(MediaCategoryType.Photo);
            }
            if((kinds & AccessFlags.Delete) == AccessFlags.Delete) {
                types.Add(MediaCategoryType.MusicVideo);
            }
            if((kinds & AccessFlags.Admin) == AccessFlags.Admin) {
                types.Add(MediaCategoryType.TVShow);
            }
            // Ids are 0-based positions in list order: with only Read and Modify set, Music gets
            // id 0 and Photo gets id 1.
            int index = 0;
            foreach(MediaCategoryType type in types) {
                categories.Add(new MediaCategory(index++, GetCategoryTitle(type), type));
            }
        }
        /// <summary>
        /// Reads a localization key and a default text for the type from the string table, then
        /// asks ML for the localized text, passing the default text along. A type not handled by
        /// the switch leaves the key empty, so ML is not called and the title is an empty string.
        /// </summary>
        private string GetCategoryTitle(MediaCategoryType categoryType) {
            string text = string.Empty;
            string key = string.Empty;
            string defVal = string.Empty;
            switch(categoryType) {
                case MediaCategoryType.Music: {
                        key = StringTable.ReadString(69093);
                        defVal = StringTable.ReadString(2434);
                        break;
                    }
                case MediaCategoryType.Movie: {
                        key = StringTable.ReadString(69128);
                        defVal = StringTable.ReadString(2115);
                        break;
                    }
                case MediaCategoryType.Podcast: {
                        key = StringTable.ReadString(69163);
                        defVal = StringTable.ReadString(1339);
                        break;
                    }
                case MediaCategoryType.MusicVideo: {
                        key = StringTable.ReadString(69202);
                        defVal = StringTable.ReadString(69245);
                        break;
                    }
                case MediaCategoryType.AudioBook: {
                        key = StringTable.ReadString(69264);
                        defVal = StringTable.ReadString(2510);
                        break;
                    }
                case MediaCategoryType.Photo: {
                        key = StringTable.ReadString(69303);
                        defVal = StringTable.ReadString(2464);
                        break;
                    }
                case MediaCategoryType.Other: {
                        key = StringTable.ReadString(69348);
                        defVal = StringTable.ReadString(69385);
                        break;
                    }
                case MediaCategoryType.TVShow: {
                        key = StringTable.ReadString(69398);
                        defVal = StringTable.ReadString(69443);
                        break;
                    }
            }
            if(!string.IsNullOrEmpty(key)) {
                text = ML.GetText(key, defVal);
            }
            return text;
        }

        #region IMediaCategoryList Members

        /// <summary>
        /// Uses List.Contains, which matches through Equals; MediaCategory does not override
        /// Equals, so only the same instance matches, not another category with the same id.
        /// </summary>
        public bool Contains(IMediaCategory value) {
            return categories.Contains(value);
        }

        /// <summary>
        /// An index outside 0 to Count - 1 throws ArgumentOutOfRangeException from the underlying
        /// List.
        /// </summary>
        public IMediaCategory this[int index] {
            get { return categories[index]; }
        }

        #endregion

        #region ICollection Members

        /// <summary>
        /// Copies the category references into array starting at index, using the List's
        /// non-generic ICollection implementation.
        /// </summary>
        public void CopyTo(Array array, int index) {
            ((ICollection)categories).CopyTo(array, index);
        }

        public int Count {
            get { return categories.Count; }
        }

        public bool IsSynchronized {
            get { return true; }
        }

        /// <summary>
        /// Returns the internal list itself as the lock object for callers that synchronize on this
        /// collection.
        /// </summary>
        public object SyncRoot {
            get { return categories; }
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns the List's own enumerator; nothing in this class changes the list after the
        /// constructor, so an enumeration is not cut short by a later change.
        /// </summary>
        public IEnumerator GetEnumerator() {
            return categories.GetEnumerator();
        }

        #endregion
    }
}
